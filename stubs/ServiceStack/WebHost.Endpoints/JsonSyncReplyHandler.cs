// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints.Support;

namespace ServiceStack.WebHost.Endpoints
{
    /// <summary>Answers "/json/syncreply/{RequestName}": the request DTO comes as the JSON body (or query string).</summary>
    public class JsonSyncReplyHandler : EndpointHandlerBase
    {
        public JsonSyncReplyHandler()
        {
            HandlerAttributes = EndpointAttributes.SyncReply | EndpointAttributes.Json;
        }

        protected override object CreateRequest(IHttpRequest httpReq, string operationName)
        {
            string name = RequestName ?? operationName;
            Type type = EndpointHost.FindRequestType(name);
            if (type == null)
                throw new NotImplementedException("No service for request " + name);
            object request = ReadRequest(httpReq, type);
            Populate(request, httpReq.QueryString.AllKeys.Select(k => new KeyValuePair<string, string>(k, httpReq.QueryString[k])));
            return request;
        }
    }
}
