// Replacement for ServiceStack v3, written from the product's callers.
using System;

namespace ServiceStack.ServiceHost
{
    public interface IRestPath
    {
        Type RequestType { get; }
    }
}
