using System.Net;
using Rebex.Net;
using Rebex.Security.Certificates;

namespace Mimerex.Service.Utils
{
    /// <summary>
    /// Connection settings the mail clients share: the system proxy and the certificate
    /// revocation check.
    /// </summary>
    public static class RebexHelper
    {
        /// <summary>
        /// Routes the client through the system's proxy for this server, unless the setting turns
        /// that off or the system sends the server direct.
        /// </summary>
        public static void UseSystemProxy(this NetworkSession client, string serverName, bool dontUseSystemProxy)
        {
            if (dontUseSystemProxy || string.IsNullOrEmpty(serverName))
                return;

            var target = new Uri("https://" + serverName);
            var systemProxy = WebRequest.DefaultWebProxy;
            if (systemProxy == null || systemProxy.IsBypassed(target))
                return;

            var proxyUri = systemProxy.GetProxy(target);
            if (proxyUri == null || proxyUri == target)
                return;

            client.Proxy = new Proxy(ProxyType.HttpConnect, proxyUri.Host, proxyUri.Port)
            {
                Credentials = systemProxy.Credentials?.GetCredential(proxyUri, "Basic")
            };
        }

        public static void SetupServerCertificateRevocation(this SessionSettings settings, bool skipCertRevocationCheck)
        {
            if (skipCertRevocationCheck)
                settings.SslServerValidationOptions |= ValidationOptions.SkipRevocationCheck;
        }
    }
}
