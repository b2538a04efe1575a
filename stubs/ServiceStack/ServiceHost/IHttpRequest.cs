// Replacement for ServiceStack v3, written from the product's callers.
using System.Collections.Specialized;
using System.IO;

namespace ServiceStack.ServiceHost
{
    public interface IHttpRequest
    {
        string OperationName { get; set; }
        string HttpMethod { get; }
        /// <summary>The request path below the host's base URL, starting with '/'.</summary>
        string PathInfo { get; }
        string ContentType { get; }
        string ResponseContentType { get; }
        NameValueCollection QueryString { get; }
        Stream InputStream { get; }
        /// <summary>The caller's IP address.</summary>
        string RemoteIp { get; }
        bool IsSecureConnection { get; }
    }
}
