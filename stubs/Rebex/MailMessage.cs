// A replacement for the Rebex mail libraries, written for this project: Rebex.Mail.MailMessage as
// the Mimerex code uses it (addresses, subject, bodies, headers, attachments, linked resources,
// S/MIME checks). Load reads MIME through MimeKit into these fields; Save writes them back as MIME
// through MimeKit.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit.Cryptography;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
    public class MailMessage
    {
        // Header names the properties below hold; Save writes them from the properties.
        private static readonly string[] PropertyHeaders =
        {
            "From", "To", "Cc", "Bcc", "Reply-To", "Sender", "Subject", "Date", "Message-ID", "In-Reply-To",
            "References", "MIME-Version", "Content-Type", "Content-Transfer-Encoding", "Content-Disposition",
            "Content-ID", "X-Priority",
        };

        private MimeKit.MimeMessage source; // the message as last loaded (for the S/MIME checks)

        public MailMessage()
        {
            MessageId = new MessageId();
            Date = new MailDateTime(DateTime.Now);
        }

        public MailAddressCollection From { get; set; } = new();
        public MailAddressCollection To { get; set; } = new();
        public MailAddressCollection CC { get; set; } = new();
        public MailAddressCollection Bcc { get; set; } = new();
        public MailAddressCollection ReplyTo { get; set; } = new();
        public MailAddress Sender { get; set; }
        public string Subject { get; set; } = "";

        private string bodyText;
        private string bodyHtml;

        public string BodyText { get => bodyText ?? ""; set => bodyText = value; }
        public string BodyHtml { get => bodyHtml ?? ""; set => bodyHtml = value; }
        public bool HasBodyText => !string.IsNullOrEmpty(bodyText);
        public bool HasBodyHtml => !string.IsNullOrEmpty(bodyHtml);

        public MimeHeaderCollection Headers { get; private set; } = new();
        public MessageId MessageId { get; set; }
        public MessageIdCollection InReplyTo { get; } = new();
        public MessageIdCollection References { get; } = new();
        public MailDateTime Date { get; set; }

        /// <summary>When the receiving server took the message (from its first Received header), or null.</summary>
        public MailDateTime ReceivedDate { get; private set; }

        public MailPriority Priority { get; set; }
        public AttachmentCollection Attachments { get; } = new();
        public LinkedResourceCollection Resources { get; } = new();
        public AlternateViewCollection AlternateViews { get; } = new();
        public Encoding DefaultCharset { get; set; } = Encoding.UTF8;
        public MimeOptions Options { get; set; }

        // ---- S/MIME ----

        private MimeKit.MimeEntity SourceBody => source?.Body;

        public bool IsSigned => SourceBody is MultipartSigned
            || SourceBody is ApplicationPkcs7Mime p && p.SecureMimeType == SecureMimeType.SignedData;

        public bool IsEncrypted => SourceBody is ApplicationPkcs7Mime p && p.SecureMimeType == SecureMimeType.EnvelopedData;

        /// <summary>
        /// Whether a certificate with a private key for this message's recipients is at hand. This
        /// machine keeps none, so an encrypted message cannot be decrypted here.
        /// </summary>
        public bool CanDecrypt => false;

        public void Decrypt()
        {
            if (!IsEncrypted)
                throw new InvalidOperationException("The message is not encrypted.");
            // In this stub Decrypt always throws, even for an encrypted message, whereas Rebex
            // decrypts it with a matching certificate that has a private key.
            throw new InvalidOperationException("No certificate with a private key is available to decrypt this message.");
        }

        /// <summary>
        /// Checks every signature of a signed message against its content. An opaque (signed-data)
        /// message is unwrapped, so its content becomes this message's body and attachments.
        /// </summary>
        public MailSignatureValidity ValidateSignature()
        {
            if (!IsSigned)
                throw new InvalidOperationException("The message is not signed.");
            try
            {
                using var ctx = new TemporarySecureMimeContext();
                DigitalSignatureCollection signatures;
                if (SourceBody is MultipartSigned signed)
                {
                    signatures = signed.Verify(ctx);
                }
                else
                {
                    var pkcs7 = (ApplicationPkcs7Mime)SourceBody;
                    signatures = pkcs7.Verify(ctx, out MimeKit.MimeEntity content);
                    source.Body = content;
                    FillBody(source);
                }
                if (signatures.Count == 0)
                    return new MailSignatureValidity(false, "The message has no signature.");
                // Verify(true) checks only each signature, not the signer's certificate chain, so
                // Valid here says nothing about certificate trust; Rebex's signature validity also
                // reports whether the signer's certificate is valid.
                foreach (var signature in signatures)
                    signature.Verify(true);
                return new MailSignatureValidity(true, "The signature is valid.");
            }
            catch (Exception ex) when (ex is DigitalSignatureVerifyException or FormatException or NotSupportedException)
            {
                return new MailSignatureValidity(false, ex.Message);
            }
        }

        // ---- Load ----

        public void Load(string path)
        {
            using var fs = File.OpenRead(path);
            Load(fs);
        }

        public void Load(byte[] data) => Load(new MemoryStream(data));

        public void Load(Stream input)
        {
            var message = MimeKit.MimeMessage.Load(input);
            FillFrom(message);
        }

        internal void FillFrom(MimeKit.MimeMessage message)
        {
            source = message;
            Headers = MimeHeaderCollection.From(message.Headers);
            From = new MailAddressCollection(message.From);
            To = new MailAddressCollection(message.To);
            CC = new MailAddressCollection(message.Cc);
            Bcc = new MailAddressCollection(message.Bcc);
            ReplyTo = new MailAddressCollection(message.ReplyTo);
            Sender = message.Sender != null ? new MailAddress(message.Sender.Address, message.Sender.Name) : null;
            Subject = message.Subject ?? "";
            Date = message.Headers.Contains(MimeKit.HeaderId.Date) ? new MailDateTime(message.Date) : null;
            ReceivedDate = ReadReceivedDate(message);
            MessageId = string.IsNullOrEmpty(message.MessageId) ? null : new MessageId(message.MessageId);
            InReplyTo.Clear();
            if (!string.IsNullOrEmpty(message.InReplyTo))
                InReplyTo.Add(new MessageId(message.InReplyTo));
            References.Clear();
            References.AddRange(message.References.Select(r => new MessageId(r)));
            Priority = message.Priority switch
            {
                MimeKit.MessagePriority.Urgent => MailPriority.High,
                MimeKit.MessagePriority.NonUrgent => MailPriority.Low,
                _ => MailPriority.Normal,
            };
            FillBody(message);
        }

        private static MailDateTime ReadReceivedDate(MimeKit.MimeMessage message)
        {
            var received = message.Headers.FirstOrDefault(h => h.Id == MimeKit.HeaderId.Received);
            if (received == null)
                return null;
            int semicolon = received.Value.LastIndexOf(';');
            if (semicolon >= 0 && MimeKit.Utils.DateUtils.TryParse(received.Value[(semicolon + 1)..].Trim(), out DateTimeOffset date))
                return new MailDateTime(date);
            return null;
        }

        private void FillBody(MimeKit.MimeMessage message)
        {
            bodyText = message.TextBody;
            bodyHtml = message.HtmlBody;
            Attachments.Clear();
            Resources.Clear();
            AlternateViews.Clear();

            var textPart = message.BodyParts.OfType<MimeKit.TextPart>().FirstOrDefault(t => t.IsPlain && !t.IsAttachment);
            var htmlPart = message.BodyParts.OfType<MimeKit.TextPart>().FirstOrDefault(t => t.IsHtml && !t.IsAttachment);
            if (textPart != null)
                AlternateViews.Add(new AlternateView(textPart.Text, "text/plain"));
            if (htmlPart != null)
                AlternateViews.Add(new AlternateView(htmlPart.Text, "text/html"));

            foreach (var entity in message.BodyParts)
            {
                if (entity == textPart || entity == htmlPart)
                    continue;
                if (entity is MimeKit.MessagePart embedded)
                {
                    using var ms = new MemoryStream();
                    embedded.Message?.WriteTo(ms);
                    var attachment = new Attachment();
                    attachment.SetContent(ms.ToArray(), embedded.ContentDisposition?.FileName ?? "message.eml", "message/rfc822");
                    Attachments.Add(attachment);
                    continue;
                }
                if (entity is not MimeKit.MimePart part)
                    continue;
                if (part is ApplicationPkcs7Signature)
                    continue; // the signature of a signed message: read by ValidateSignature
                if (part is MimeKit.Tnef.TnefPart tnef && (Options & MimeOptions.DisableTnefSupport) == 0)
                {
                    foreach (var inner in tnef.ExtractAttachments().OfType<MimeKit.MimePart>())
                    {
                        var fromTnef = new Attachment();
                        fromTnef.FillFrom(inner);
                        Attachments.Add(fromTnef);
                    }
                    continue;
                }
                if (!part.IsAttachment && (!string.IsNullOrEmpty(part.ContentId) || part.ContentDisposition?.Disposition == MimeKit.ContentDisposition.Inline))
                {
                    var resource = new LinkedResource();
                    resource.FillFrom(part);
                    Resources.Add(resource);
                }
                else
                {
                    var attachment = new Attachment();
                    attachment.FillFrom(part);
                    Attachments.Add(attachment);
                }
            }
        }

        // ---- Save ----

        public void Save(string path)
        {
            using var fs = File.Create(path);
            Save(fs);
        }

        /// <summary>Writes the message as MIME, lines ending in CRLF.</summary>
        public void Save(Stream output) => ToMimeKit().WriteTo(Crlf, output);

        internal static readonly MimeKit.FormatOptions Crlf = CreateCrlf();

        private static MimeKit.FormatOptions CreateCrlf()
        {
            var options = MimeKit.FormatOptions.Default.Clone();
            options.NewLineFormat = MimeKit.NewLineFormat.Dos;
            return options;
        }

        /// <summary>
        /// The format argument is ignored and the message is always written as MIME; Rebex also
        /// honours its non-MIME format here.
        /// </summary>
        public void Save(Stream output, MailFormat format) => Save(output);

        public void Save(string path, MailFormat format) => Save(path);

        public byte[] ToByteArray()
        {
            using var ms = new MemoryStream();
            Save(ms);
            return ms.ToArray();
        }

        /// <summary>This message as a MimeKit message (for writing and for sending through MailKit).</summary>
        internal MimeKit.MimeMessage ToMimeKit()
        {
            var message = new MimeKit.MimeMessage();
            foreach (var header in Headers)
            {
                if (PropertyHeaders.Any(n => string.Equals(n, header.Name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                message.Headers.Add(header.Name, DefaultCharset ?? Encoding.UTF8, header.Value?.ToString() ?? "");
            }
            From.CopyTo(message.From);
            To.CopyTo(message.To);
            CC.CopyTo(message.Cc);
            Bcc.CopyTo(message.Bcc);
            ReplyTo.CopyTo(message.ReplyTo);
            if (Sender != null)
                message.Sender = Sender.ToMailbox();
            message.Subject = Subject ?? "";
            message.Date = Date?.OriginalTime ?? DateTimeOffset.Now;
            if (MessageId != null && !string.IsNullOrEmpty(MessageId.Id))
                message.MessageId = MessageId.Id;
            if (InReplyTo.Count > 0)
                message.InReplyTo = InReplyTo[0].Id;
            foreach (var reference in References)
                message.References.Add(reference.Id);
            if (Priority != MailPriority.Normal)
                message.Priority = Priority == MailPriority.High ? MimeKit.MessagePriority.Urgent : MimeKit.MessagePriority.NonUrgent;

            string text = bodyText, html = bodyHtml;
            if (text == null && html == null)
            {
                text = AlternateViews.FirstOrDefault(v => v.ContentType?.MediaType == "text/plain")?.ContentString;
                html = AlternateViews.FirstOrDefault(v => v.ContentType?.MediaType == "text/html")?.ContentString;
            }

            var builder = new MimeKit.BodyBuilder();
            if (text != null)
                builder.TextBody = text;
            if (html != null)
                builder.HtmlBody = html;
            foreach (var resource in Resources)
                builder.LinkedResources.Add(resource.ToMimePart(inline: true));
            foreach (var attachment in Attachments)
                builder.Attachments.Add(attachment.ToMimePart(inline: false));
            message.Body = builder.ToMessageBody();
            return message;
        }
    }
}
