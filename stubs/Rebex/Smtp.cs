// A replacement for the Rebex SMTP client, written for this project: Rebex.Net.Smtp, SmtpException
// and the enums the Mimerex mail sender uses, sending through MailKit's SmtpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Rebex.Mail;

namespace Rebex.Net
{
    public enum SmtpAuthentication
    {
        /// <summary>The best method the server offers; with no credentials, those of the current user.</summary>
        Auto = 0,
        Plain = 1,
        Login = 2,
        Ntlm = 3,
        OAuth20 = 4,
        /// <summary>Same as OAuth20.</summary>
        OAuth = 4,
    }

    /// <summary>SMTP extensions the client may use.</summary>
    [Flags]
    public enum SmtpExtensions
    {
        None = 0,
        StartTLS = 1,
        EnhancedStatusCodes = 2,
        Pipelining = 4,
        EightBitMime = 8,
        Chunking = 16,
        All = StartTLS | EnhancedStatusCodes | Pipelining | EightBitMime | Chunking,
    }

    public class SmtpSettings : SessionSettings
    {
    }

    /// <summary>Thrown when sending fails; names the recipients the server refused.</summary>
    public class SmtpException : NetworkSessionException
    {
        private readonly string[] rejectedRecipients;

        public SmtpException(string message, Exception inner, IEnumerable<string> rejected = null)
            : base(message, inner)
        {
            rejectedRecipients = rejected?.ToArray() ?? Array.Empty<string>();
        }

        /// <summary>The addresses the server refused (empty when the failure was something else).</summary>
        public Rebex.Mime.Headers.MailAddress[] GetRejectedRecipients() => rejectedRecipients.Select(a => new Rebex.Mime.Headers.MailAddress(a)).ToArray();
    }

    /// <summary>An SMTP client on MailKit.</summary>
    public class Smtp : NetworkSession
    {
        private readonly RecipientCheckingClient client = new();

        public SmtpSettings Settings { get; } = new();

        /// <summary>
        /// The extensions the client may use. Without StartTLS a connection made with SslMode.None
        /// stays plain; MailKit needs no switch for the others.
        /// </summary>
        public SmtpExtensions EnabledExtensions { get; set; } = SmtpExtensions.All;

        public bool IsConnected => client.IsConnected;

        public void Connect(string serverName, int serverPort, SslMode security)
        {
            Prepare(client, Settings);
            Log(LogLevel.Info, $"Connecting to {serverName}:{serverPort} ({security}).");
            Wrap(() => client.Connect(serverName, serverPort, ToSocketOptions(security)));
        }

        public void Connect(string serverName, int serverPort) => Connect(serverName, serverPort, SslMode.None);

        public void Connect(string serverName) => Connect(serverName, 25, SslMode.None);

        public Task ConnectAsync(string serverName, int serverPort, SslMode security)
        {
            Prepare(client, Settings);
            return WrapAsync(() => client.ConnectAsync(serverName, serverPort, ToSocketOptions(security)));
        }

        /// <summary>Logs in as the current user (when the server asks for a login at all).</summary>
        public void Login(SmtpAuthentication method)
        {
            // The method argument is ignored in this stub: MailKit picks the mechanism from those
            // the server offers, using the current user's credentials, and nothing is sent unless
            // the server advertises authentication at all; Rebex logs in with the method it is
            // given.
            if (client.Capabilities.HasFlag(MailKit.Net.Smtp.SmtpCapabilities.Authentication))
                Wrap(() => client.Authenticate(CredentialCache.DefaultNetworkCredentials));
        }

        public void Login(string userName, string password) => Login(userName, password, SmtpAuthentication.Auto);

        public void Login(string userName, string password, SmtpAuthentication method)
        {
            Log(LogLevel.Info, $"Logging in as {userName} ({method}).");
            // Only OAuth20 is honoured in this stub; Plain, Login, Ntlm and Auto all leave the
            // choice to MailKit among the server's mechanisms, unlike Rebex, which uses the method
            // named.
            if (method == SmtpAuthentication.OAuth20)
                Wrap(() => client.Authenticate(new MailKit.Security.SaslMechanismOAuth2(userName, password)));
            else
                Wrap(() => client.Authenticate(userName, password));
        }

        /// <summary>Logs in; with OAuth20 the password is the access token.</summary>
        public Task LoginAsync(string userName, string password, SmtpAuthentication method = SmtpAuthentication.Auto, object state = null)
        {
            Log(LogLevel.Info, $"Logging in as {userName} ({method}).");
            return method == SmtpAuthentication.OAuth20
                ? WrapAsync(() => client.AuthenticateAsync(new MailKit.Security.SaslMechanismOAuth2(userName, password)))
                : WrapAsync(() => client.AuthenticateAsync(userName, password));
        }

        public void Send(MailMessage message)
        {
            var (mime, sender, recipients) = Prepare(message);
            Wrap(() => client.SendChecked(mime, sender, recipients));
        }

        public Task SendAsync(MailMessage message, object state = null)
        {
            var (mime, sender, recipients) = Prepare(message);
            return WrapAsync(() => client.SendCheckedAsync(mime, sender, recipients));
        }

        private static (MimeKit.MimeMessage, MimeKit.MailboxAddress, List<MimeKit.MailboxAddress>) Prepare(MailMessage message)
        {
            var mime = message.ToMimeKit();
            var sender = mime.Sender ?? mime.From.Mailboxes.FirstOrDefault()
                ?? throw new SmtpException("The message has no sender.", null);
            var recipients = mime.To.Mailboxes.Concat(mime.Cc.Mailboxes).Concat(mime.Bcc.Mailboxes)
                .GroupBy(m => m.Address, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();
            if (recipients.Count == 0)
                throw new SmtpException("The message has no recipients.", null);
            return (mime, sender, recipients);
        }

        public override void Disconnect()
        {
            if (client.IsConnected)
                Wrap(() => client.Disconnect(true));
        }

        public override void Dispose()
        {
            client.Dispose();
        }

        private void Wrap(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (ex is not SmtpException && IsMailFailure(ex))
            {
                Log(LogLevel.Error, ex.Message);
                throw ToSmtpException(ex);
            }
        }

        private async Task WrapAsync(Func<Task> action)
        {
            try
            {
                await action().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not SmtpException && IsMailFailure(ex))
            {
                Log(LogLevel.Error, ex.Message);
                throw ToSmtpException(ex);
            }
        }

        private SmtpException ToSmtpException(Exception ex)
            => ex is MailKit.Net.Smtp.SmtpCommandException { ErrorCode: MailKit.Net.Smtp.SmtpErrorCode.RecipientNotAccepted } && client.Rejected.Count > 0
                ? new SmtpException(ex.Message, ex, client.Rejected)
                : new SmtpException(ex.Message, ex);

        private static bool IsMailFailure(Exception ex)
            => ex is MailKit.Net.Smtp.SmtpCommandException or MailKit.Net.Smtp.SmtpProtocolException
                or MailKit.ServiceNotConnectedException or MailKit.ServiceNotAuthenticatedException
                or MailKit.Security.AuthenticationException or MailKit.Security.SslHandshakeException
                or System.Net.Sockets.SocketException or IOException or NotSupportedException;

        /// <summary>
        /// Collects every refused recipient; when the last one has been answered and any was refused,
        /// the send stops before the message data (as one SmtpException naming them all).
        /// </summary>
        private sealed class RecipientCheckingClient : MailKit.Net.Smtp.SmtpClient
        {
            private readonly List<string> rejected = new();
            private int answered;
            private int expected;

            private void Start(int recipients)
            {
                rejected.Clear();
                answered = 0;
                expected = recipients;
            }

            public void SendChecked(MimeKit.MimeMessage message, MimeKit.MailboxAddress sender, IEnumerable<MimeKit.MailboxAddress> recipients)
            {
                var list = recipients.ToList();
                Start(list.Count);
                base.Send(message, sender, list);
            }

            public Task SendCheckedAsync(MimeKit.MimeMessage message, MimeKit.MailboxAddress sender, IEnumerable<MimeKit.MailboxAddress> recipients)
            {
                var list = recipients.ToList();
                Start(list.Count);
                return base.SendAsync(message, sender, list);
            }

            protected override void OnRecipientAccepted(MimeKit.MimeMessage message, MimeKit.MailboxAddress mailbox, MailKit.Net.Smtp.SmtpResponse response)
            {
                answered++;
                ThrowIfDone(mailbox, response);
            }

            protected override void OnRecipientNotAccepted(MimeKit.MimeMessage message, MimeKit.MailboxAddress mailbox, MailKit.Net.Smtp.SmtpResponse response)
            {
                answered++;
                rejected.Add(mailbox.Address);
                ThrowIfDone(mailbox, response);
            }

            /// <summary>The recipients refused by the send in progress (or the last one).</summary>
            public IReadOnlyList<string> Rejected => rejected;

            // Thrown as MailKit's own refusal, so MailKit resets the session for the next send.
            private void ThrowIfDone(MimeKit.MailboxAddress mailbox, MailKit.Net.Smtp.SmtpResponse response)
            {
                if (answered >= expected && rejected.Count > 0)
                    throw new MailKit.Net.Smtp.SmtpCommandException(MailKit.Net.Smtp.SmtpErrorCode.RecipientNotAccepted, response.StatusCode, mailbox,
                        $"Recipient(s) rejected: {string.Join(", ", rejected)} ({(int)response.StatusCode} {response.Response}).");
            }
        }
    }
}
