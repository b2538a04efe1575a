// Replacement for ServiceStack v3, written from the product's callers.
namespace ServiceStack.ServiceInterface
{
    /// <summary>Base of a service answering one request DTO type.</summary>
    public abstract class ServiceBase<TRequest> : IRequestRunner
    {
        protected abstract object Run(TRequest request);

        object IRequestRunner.Execute(object request)
        {
            return Run((TRequest)request);
        }
    }

    internal interface IRequestRunner
    {
        object Execute(object request);
    }
}
