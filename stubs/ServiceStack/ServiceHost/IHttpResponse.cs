// Replacement for ServiceStack v3, written from the product's callers.
using System.IO;

namespace ServiceStack.ServiceHost
{
    public interface IHttpResponse
    {
        int StatusCode { get; set; }
        string ContentType { get; set; }
        Stream OutputStream { get; }
        bool IsClosed { get; }
        void Close();
    }
}
