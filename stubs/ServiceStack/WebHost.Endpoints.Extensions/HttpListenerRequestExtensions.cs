// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Linq;
using System.Net;

namespace ServiceStack.WebHost.Endpoints.Extensions
{
    public static class HttpListenerRequestExtensions
    {
        /// <summary>The last segment of the request path (the request DTO name in "/json/syncreply/{Name}").</summary>
        public static string GetOperationName(this HttpListenerRequest request)
        {
            string last = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
            return last == null ? "" : Uri.UnescapeDataString(last);
        }
    }
}
