// A replacement for the Rebex network libraries, written for this project: the parts of Rebex.Net
// shared by its clients (SslMode, settings, proxy, base session) as the Mimerex mail code uses them.
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
    /// <summary>How a connection is secured.</summary>
    public enum SslMode
    {
        /// <summary>Plain connection.</summary>
        None = 0,
        /// <summary>TLS from the first byte (e.g. IMAP on 993).</summary>
        Implicit = 1,
        /// <summary>Plain connection upgraded with STARTTLS.</summary>
        Explicit = 2,
    }

    public enum ProxyType
    {
        None = 0,
        HttpConnect = 1,
        Socks4 = 2,
        Socks5 = 3,
    }

    /// <summary>The proxy a client connects through.</summary>
    public class Proxy
    {
        public Proxy()
        {
        }

        public Proxy(ProxyType proxyType, string host, int port)
        {
            ProxyType = proxyType;
            Host = host;
            Port = port;
        }

        public ProxyType ProxyType { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public NetworkCredential Credentials { get; set; }

        internal MailKit.Net.Proxy.IProxyClient ToProxyClient() => ProxyType switch
        {
            ProxyType.HttpConnect => new MailKit.Net.Proxy.HttpProxyClient(Host, Port, Credentials),
            ProxyType.Socks4 => new MailKit.Net.Proxy.Socks4Client(Host, Port, Credentials),
            ProxyType.Socks5 => new MailKit.Net.Proxy.Socks5Client(Host, Port, Credentials),
            _ => null,
        };
    }

    /// <summary>Settings every client has: TLS certificate checks.</summary>
    public class SessionSettings
    {
        /// <summary>How the server's certificate is checked (e.g. without the revocation check).</summary>
        public ValidationOptions SslServerValidationOptions { get; set; }

        /// <summary>Accept the server's certificate whatever its state.</summary>
        public bool SslAcceptAllCertificates { get; set; }
    }

    /// <summary>Thrown when a connection, login or command fails.</summary>
    public class NetworkSessionException : Exception
    {
        public NetworkSessionException(string message) : base(message) { }
        public NetworkSessionException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>What the mail clients have in common, on top of a MailKit service.</summary>
    public abstract class NetworkSession : IDisposable
    {
        public ILogWriter LogWriter { get; set; }
        public Proxy Proxy { get; set; } = new();
        public int Timeout { get; set; } = 60000;

        protected void Log(LogLevel level, string message)
        {
            var writer = LogWriter;
            if (writer != null && level >= writer.Level)
                writer.Write(level, GetType(), GetHashCode(), GetType().Name, message);
        }

        internal static MailKit.Security.SecureSocketOptions ToSocketOptions(SslMode mode) => mode switch
        {
            SslMode.Implicit => MailKit.Security.SecureSocketOptions.SslOnConnect,
            SslMode.Explicit => MailKit.Security.SecureSocketOptions.StartTls,
            _ => MailKit.Security.SecureSocketOptions.None,
        };

        /// <summary>Applies the proxy, time-out and certificate rules to a MailKit client.</summary>
        internal void Prepare(MailKit.MailService service, SessionSettings settings)
        {
            service.Timeout = Timeout;
            service.ProxyClient = Proxy?.ToProxyClient();
            service.CheckCertificateRevocation = (settings.SslServerValidationOptions & ValidationOptions.SkipRevocationCheck) == 0;
            service.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            {
                if (settings.SslAcceptAllCertificates)
                    return true;
                var callback = ServicePointManager.ServerCertificateValidationCallback;
                if (callback != null)
                    return callback(sender, certificate, chain, errors);
                return errors == SslPolicyErrors.None;
            };
        }

        public abstract void Disconnect();

        public virtual void Dispose()
        {
        }
    }
}

namespace Rebex.Security.Certificates
{
    /// <summary>Which checks of a server certificate are left out.</summary>
    [Flags]
    public enum ValidationOptions
    {
        None = 0,
        SkipRevocationCheck = 1,
        AllowUnknownCa = 2,
        IgnoreTimeNotValid = 4,
        IgnoreWrongUsage = 8,
    }
}
