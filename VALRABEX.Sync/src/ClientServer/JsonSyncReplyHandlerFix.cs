/*
 * Executes JSON sync-reply requests like the stock ServiceStack handler, but ORs the extra
 * attributes from EndpointHandlerBaseFix.GetEndpointAttributesNew into the handler's own
 * attributes before running the service. MonitorHost.ProcessRequest swaps it in for
 * JsonSyncReplyHandler.
 */
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints.Support;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.Common.Web;

namespace VALRABEX.Sync.ClientServer
{
    public class JsonSyncReplyHandlerFix : ServiceStack.WebHost.Endpoints.JsonSyncReplyHandler
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public override object GetResponse(IHttpRequest httpReq, IHttpResponse httpRes, object request)
        {
            var additional = EndpointHandlerBaseFix.GetEndpointAttributesNew(httpReq);
            return EndpointHandlerBase.ExecuteService(request, this.HandlerAttributes | additional, httpReq, httpRes);
        }
    }
}
