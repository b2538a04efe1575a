// Replacement for ServiceStack v3, written from the product's callers.
using System.IO;
using System.Net;
using ServiceStack.ServiceHost;

namespace ServiceStack.WebHost.Endpoints.Extensions
{
    public class HttpListenerResponseWrapper : IHttpResponse
    {
        readonly HttpListenerResponse response;

        public HttpListenerResponseWrapper(HttpListenerResponse response)
        {
            this.response = response;
        }

        public int StatusCode
        {
            get => response.StatusCode;
            set => response.StatusCode = value;
        }

        public string ContentType
        {
            get => response.ContentType;
            set => response.ContentType = value;
        }

        public Stream OutputStream => response.OutputStream;

        public bool IsClosed { get; private set; }

        public void Close()
        {
            if (IsClosed)
                return;
            IsClosed = true;
            response.Close();
        }
    }
}
