// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Linq;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints.Support;

namespace ServiceStack.WebHost.Endpoints
{
    /// <summary>Answers a request whose path matches a [RestService] template of a request DTO.</summary>
    public class RestHandler : EndpointHandlerBase
    {
        IRestPath restPath;

        public RestHandler()
        {
            HandlerAttributes = EndpointAttributes.SyncReply;
        }

        /// <summary>The best matching route of the host's request DTOs, or null.</summary>
        public static IRestPath FindMatchingRestPath(string httpMethod, string pathInfo)
        {
            RestPath best = null;
            int bestScore = -1;
            foreach (RestPath path in EndpointHost.RestPaths)
            {
                int score = path.Match(httpMethod, pathInfo);
                if (score > bestScore)
                {
                    best = path;
                    bestScore = score;
                }
            }
            return best;
        }

        /// <summary>The route this handler serves; found on the first call and kept.</summary>
        public IRestPath GetRestPath(string httpMethod, string pathInfo)
        {
            if (restPath == null)
                restPath = FindMatchingRestPath(httpMethod, pathInfo);
            return restPath;
        }

        protected override object CreateRequest(IHttpRequest httpReq, string operationName)
        {
            var path = GetRestPath(httpReq.HttpMethod, httpReq.PathInfo) as RestPath;
            if (path == null)
                throw new NotImplementedException("No route for " + httpReq.HttpMethod + " " + httpReq.PathInfo);
            object request = ReadRequest(httpReq, path.RequestType);
            Populate(request, httpReq.QueryString.AllKeys.Select(k => new System.Collections.Generic.KeyValuePair<string, string>(k, httpReq.QueryString[k])));
            Populate(request, path.GetVariables(httpReq.PathInfo));
            return request;
        }
    }
}
