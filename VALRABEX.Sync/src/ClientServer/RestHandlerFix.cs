/*
 * Executes REST-routed requests like the stock RestHandler, but runs the service with three
 * attribute sets ORed together: the handler's own, those derived from the response content type,
 * and the extra ones from EndpointHandlerBaseFix.GetEndpointAttributesNew.
 * MonitorHost.ProcessRequest uses it for every request matching a REST route.
 */
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints.Support;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.Common.Web;

namespace VALRABEX.Sync.ClientServer
{
    public class RestHandlerFix : ServiceStack.WebHost.Endpoints.RestHandler
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public override object GetResponse(IHttpRequest httpReq, IHttpResponse httpRes, object request)
        {
            var requestAttributes = ContentType.GetEndpointAttributes(httpReq.ResponseContentType);

            var additional = EndpointHandlerBaseFix.GetEndpointAttributesNew(httpReq);

            return EndpointHandlerBase.ExecuteService(request, this.HandlerAttributes | requestAttributes | additional, httpReq, httpRes);
        }
    }
}
