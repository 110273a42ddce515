// A replacement for the Rebex mail libraries, written for this project: Rebex.Mime.MimeMessage,
// a whole MIME message as read from a server (Imap.GetMimeMessage), held as a MimeKit message.
using System.IO;
using System.Linq;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Mime
{
    public class MimeMessage
    {
        private MimeKit.MimeMessage message = new();

        public MimeMessage()
        {
        }

        internal MimeMessage(MimeKit.MimeMessage message)
        {
            this.message = message;
        }

        public MimeOptions Options { get; set; }

        public string Subject { get => message.Subject; set => message.Subject = value; }

        public MailDateTime Date => message.Headers.Contains(MimeKit.HeaderId.Date) ? new MailDateTime(message.Date) : null;

        public MessageId MessageId => string.IsNullOrEmpty(message.MessageId) ? null : new MessageId(message.MessageId);

        public MimeHeaderCollection Headers => MimeHeaderCollection.From(message.Headers);

        /// <summary>
        /// Each of these getters builds a new copy, so adding to it leaves the message unchanged;
        /// in Rebex they are the message's own lists.
        /// </summary>
        public MailAddressCollection From => new(message.From);
        public MailAddressCollection To => new(message.To);
        public MailAddressCollection CC => new(message.Cc);

        public void Load(Stream input) => message = MimeKit.MimeMessage.Load(input);

        public void Load(string path) => message = MimeKit.MimeMessage.Load(path);

        public void Save(Stream output) => message.WriteTo(Rebex.Mail.MailMessage.Crlf, output);

        public void Save(string path) => message.WriteTo(Rebex.Mail.MailMessage.Crlf, path);
    }
}
