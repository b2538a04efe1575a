// Replacement for ServiceStack v3, written from the product's callers.
using ServiceStack.ServiceHost;

namespace ServiceStack.Common.Web
{
    public static class ContentType
    {
        public const string Json = "application/json";

        /// <summary>
        /// Only JSON is recognised here and any other type gives None, while ServiceStack also maps
        /// formats such as XML and JSV to their own flags.
        /// </summary>
        public static EndpointAttributes GetEndpointAttributes(string contentType)
        {
            if (contentType != null && contentType.IndexOf("json", System.StringComparison.OrdinalIgnoreCase) >= 0)
                return EndpointAttributes.Json;
            return EndpointAttributes.None;
        }
    }
}
