// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Web;
using ServiceStack.ServiceHost;

namespace ServiceStack.WebHost.Endpoints
{
    public static class ServiceStackHttpHandlerFactory
    {
        /// <summary>A RestHandler for a routed path, a JsonSyncReplyHandler for "/json/syncreply/{Name}", else null.</summary>
        public static IHttpHandler GetHandler(IHttpRequest httpReq)
        {
            IRestPath restPath = RestHandler.FindMatchingRestPath(httpReq.HttpMethod, httpReq.PathInfo);
            if (restPath != null)
                return new RestHandler { RequestName = restPath.RequestType.Name };

            string[] parts = (httpReq.PathInfo ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 3 && string.Equals(parts[0], "json", StringComparison.OrdinalIgnoreCase)
                && string.Equals(parts[1], "syncreply", StringComparison.OrdinalIgnoreCase))
                return new JsonSyncReplyHandler { RequestName = Uri.UnescapeDataString(parts[2]) };
            return null;
        }
    }
}
