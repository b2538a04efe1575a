// Replacement for ServiceStack v3, written from the product's callers.
using System;

namespace ServiceStack.ServiceHost
{
    /// <summary>Describes how a request reached the host (network, security, verb, call style, format).</summary>
    [Flags]
    public enum EndpointAttributes
    {
        None = 0,
        Localhost = 1 << 0,
        LocalSubnet = 1 << 1,
        External = 1 << 2,
        Secure = 1 << 3,
        InSecure = 1 << 4,
        HttpGet = 1 << 5,
        HttpPost = 1 << 6,
        HttpPut = 1 << 7,
        HttpDelete = 1 << 8,
        HttpOther = 1 << 9,
        SyncReply = 1 << 10,
        Json = 1 << 11,
    }
}
