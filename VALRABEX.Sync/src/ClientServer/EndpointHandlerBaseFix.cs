/*
 * Sorts an incoming ServiceStack request into EndpointAttributes flags by network origin,
 * transport security, HTTP verb and content type. GetEndpointAttributesNew builds the flags in
 * that order. It calls IsInLocalSubnet only for a parsed remote address that is not loopback.
 * IsInLocalSubnet checks that address against the IPv4 address and mask of each interface on this
 * machine.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;

namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// Works out from the request itself how a call reached the host, for the handlers of
    /// MonitorHost.
    /// </summary>
    public static class EndpointHandlerBaseFix
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Network (Localhost, LocalSubnet: a subnet of this machine's interfaces, else External),
        /// Secure or InSecure, the HTTP verb, SyncReply, and Json when the request or the response
        /// is JSON.
        /// </summary>
        public static EndpointAttributes GetEndpointAttributesNew(IHttpRequest request)
        {
            EndpointAttributes attributes = EndpointAttributes.SyncReply;

            IPAddress remote;
            // An empty or unparsable RemoteIp counts as External, so a request without a readable
            // address never gets Localhost or LocalSubnet.
            if (!IPAddress.TryParse(request.RemoteIp ?? "", out remote))
                attributes |= EndpointAttributes.External;
            else if (IPAddress.IsLoopback(remote))
                attributes |= EndpointAttributes.Localhost;
            else if (IsInLocalSubnet(remote))
                attributes |= EndpointAttributes.LocalSubnet;
            else
                attributes |= EndpointAttributes.External;

            attributes |= request.IsSecureConnection ? EndpointAttributes.Secure : EndpointAttributes.InSecure;

            // A null verb becomes "" and falls to HttpOther; case is ignored, so "get" still sets
            // HttpGet.
            switch ((request.HttpMethod ?? "").ToUpperInvariant())
            {
                case "GET": attributes |= EndpointAttributes.HttpGet; break;
                case "POST": attributes |= EndpointAttributes.HttpPost; break;
                case "PUT": attributes |= EndpointAttributes.HttpPut; break;
                case "DELETE": attributes |= EndpointAttributes.HttpDelete; break;
                default: attributes |= EndpointAttributes.HttpOther; break;
            }

            // The flags of both content types are ORed, so either a JSON request or a JSON
            // response adds Json.
            attributes |= ContentType.GetEndpointAttributes(request.ContentType) | ContentType.GetEndpointAttributes(request.ResponseContentType);
            return attributes;
        }

        static bool IsInLocalSubnet(IPAddress remote)
        {
            // An IPv6 link-local address counts as local without checking interfaces; any other
            // IPv6 address ends up External.
            if (remote.IsIPv6LinkLocal)
                return true;
            if (remote.AddressFamily != AddressFamily.InterNetwork)
                return false;
            try
            {
                byte[] r = remote.GetAddressBytes();
                foreach (UnicastIPAddressInformation local in NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses))
                {
                    if (local.Address.AddressFamily != AddressFamily.InterNetwork || local.IPv4Mask == null)
                        continue;
                    byte[] l = local.Address.GetAddressBytes();
                    byte[] m = local.IPv4Mask.GetAddressBytes();
                    if (Enumerable.Range(0, 4).All(i => (r[i] & m[i]) == (l[i] & m[i])))
                        return true;
                }
            }
            catch (Exception ex)
            {
                // When the interfaces cannot be read, the method returns false and the caller
                // marks the request External.
                log.Debug("Cannot read the local subnets: " + ex.Message);
            }
            return false;
        }
    }
}
