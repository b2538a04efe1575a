// Replacement for ServiceStack v3, written from the product's callers.
namespace ServiceStack.ServiceHost
{
    public interface IServiceStackHttpHandler
    {
        void ProcessRequest(IHttpRequest httpReq, IHttpResponse httpRes, string operationName);
    }
}
