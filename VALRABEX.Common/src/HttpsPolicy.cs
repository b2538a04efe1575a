using System.Net;
using System.Net.Security;

namespace VALRABEX.Common
{
    public static class HttpsPolicy
    {
        /// <summary>
        /// Accepts only certificates without policy errors and allows TLS 1.0 to 1.2, as the
        /// Exchange connection does.
        /// </summary>
        public static void ApplyPolicy()
        {
            ServicePointManager.ServerCertificateValidationCallback = (obj, certificate, chain, errors) => errors == SslPolicyErrors.None;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }
}
