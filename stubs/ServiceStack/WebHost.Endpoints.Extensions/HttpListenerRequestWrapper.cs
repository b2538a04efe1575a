// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using ServiceStack.ServiceHost;

namespace ServiceStack.WebHost.Endpoints.Extensions
{
    public class HttpListenerRequestWrapper : IHttpRequest
    {
        readonly HttpListenerRequest request;

        public HttpListenerRequestWrapper(string operationName, HttpListenerRequest request)
        {
            OperationName = operationName;
            this.request = request;
            string path = request.Url.AbsolutePath;
            string basePath = EndpointHost.BasePath;
            if (basePath.Length > 0 && path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(basePath.Length);
            PathInfo = path.StartsWith("/") ? path : "/" + path;
        }

        public string OperationName { get; set; }

        public string HttpMethod => request.HttpMethod;

        public string PathInfo { get; private set; }

        public string ContentType => request.ContentType;

        /// <summary>Responses are always written as JSON.</summary>
        public string ResponseContentType => global::ServiceStack.Common.Web.ContentType.Json;

        public NameValueCollection QueryString => request.QueryString;

        public Stream InputStream => request.InputStream;

        public string RemoteIp => request.RemoteEndPoint?.Address.ToString();

        public bool IsSecureConnection => request.IsSecureConnection;
    }
}
