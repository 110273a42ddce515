// A replacement for the Rebex IMAP client, written for this project: Rebex.Net.Imap and its info,
// flag and search types as the Mimerex mail reader uses them, working through MailKit's ImapClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Search;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Net
{
    [Flags]
    public enum ImapMessageFlags
    {
        None = 0,
        Seen = 1,
        Answered = 2,
        Flagged = 4,
        Deleted = 8,
        Draft = 16,
        Recent = 32,
    }

    public enum ImapFlagAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
    }

    /// <summary>Which facts about a message GetMessageInfo fetches.</summary>
    [Flags]
    public enum ImapListFields
    {
        UniqueId = 0,
        Envelope = 1,
        FullHeaders = 2,
        MessageStructure = 4,
        Flags = 8,
        Size = 16,
    }

    public enum ImapMessagePartKind
    {
        Other = 0,
        Text = 1,
        Attachment = 2,
        LinkedResource = 3,
    }

    public class ImapSettings : SessionSettings
    {
        /// <summary>Whether downloading a message leaves it unseen (BODY.PEEK).</summary>
        public bool UsePeekForGetMessage { get; set; } = true;
    }

    /// <summary>A search condition, handed to MailKit as a SearchQuery.</summary>
    public class ImapSearchParameter
    {
        internal ImapSearchParameter(SearchQuery query)
        {
            Query = query;
        }

        internal SearchQuery Query { get; }

        internal static MessageFlags ToMailKit(ImapMessageFlags flags)
        {
            MessageFlags result = MessageFlags.None;
            if (flags.HasFlag(ImapMessageFlags.Seen)) result |= MessageFlags.Seen;
            if (flags.HasFlag(ImapMessageFlags.Answered)) result |= MessageFlags.Answered;
            if (flags.HasFlag(ImapMessageFlags.Flagged)) result |= MessageFlags.Flagged;
            if (flags.HasFlag(ImapMessageFlags.Deleted)) result |= MessageFlags.Deleted;
            if (flags.HasFlag(ImapMessageFlags.Draft)) result |= MessageFlags.Draft;
            if (flags.HasFlag(ImapMessageFlags.Recent)) result |= MessageFlags.Recent;
            return result;
        }

        /// <summary>Messages with none of the flags (every message when no flag is given).</summary>
        public static ImapSearchParameter HasFlagsNoneOf(ImapMessageFlags flags)
            => new(flags == ImapMessageFlags.None ? SearchQuery.All : SearchQuery.NotFlags(ToMailKit(flags)));

    }

    /// <summary>One part of a message as its structure lists it.</summary>
    public class ImapMessagePart
    {
        internal ImapMessagePart(BodyPartBasic part, ImapMessagePartKind kind)
        {
            Id = part.PartSpecifier;
            Kind = kind;
            FileName = part.FileName;
            ContentType = new ContentType(part.ContentType.MimeType);
            ContentId = part.ContentId;
            Length = part.Octets;
        }

        public string Id { get; }
        public ImapMessagePartKind Kind { get; }
        public string FileName { get; }
        public ContentType ContentType { get; }
        public string ContentId { get; }
        public long Length { get; }
    }

    /// <summary>What GetMessageInfo or Search tells about a message.</summary>
    public class ImapMessageInfo
    {
        private readonly List<ImapMessagePart> parts = new();

        internal ImapMessageInfo(IMessageSummary summary)
        {
            UniqueId = summary.UniqueId.ToString();
            if (summary.Envelope != null)
            {
                Subject = summary.Envelope.Subject ?? "";
                From = new MailAddressCollection(summary.Envelope.From);
                To = new MailAddressCollection(summary.Envelope.To);
                CC = new MailAddressCollection(summary.Envelope.Cc);
                if (summary.Envelope.Date.HasValue)
                    Date = new MailDateTime(summary.Envelope.Date.Value);
                if (!string.IsNullOrEmpty(summary.Envelope.MessageId))
                    MessageId = new MessageId(summary.Envelope.MessageId);
            }
            if (summary.Headers != null)
                Headers = MimeHeaderCollection.From(summary.Headers);
            if (summary.Flags.HasValue)
                Flags = FromMailKit(summary.Flags.Value);
            Size = summary.Size ?? 0;
            if (summary.Body != null)
            {
                string mediaType = summary.Body.ContentType.MimeType.ToLowerInvariant();
                IsSignedOrEncrypted = mediaType is "multipart/signed" or "application/pkcs7-mime" or "application/x-pkcs7-mime";
                Collect(summary.Body, summary.HtmlBody, summary.TextBody);
            }
        }

        private void Collect(BodyPart part, BodyPartText html, BodyPartText text)
        {
            if (part is BodyPartMultipart multipart)
            {
                foreach (var child in multipart.BodyParts)
                    Collect(child, html, text);
                return;
            }
            if (part is not BodyPartBasic basic)
                return;
            ImapMessagePartKind kind;
            if (basic == html || basic == text)
                kind = ImapMessagePartKind.Text;
            else if (basic.IsAttachment)
                kind = ImapMessagePartKind.Attachment;
            else if (!string.IsNullOrEmpty(basic.ContentId))
                kind = ImapMessagePartKind.LinkedResource;
            else if (basic is BodyPartText)
                kind = ImapMessagePartKind.Text;
            else
                kind = ImapMessagePartKind.Attachment;
            if (basic.ContentType.IsMimeType("application", "pkcs7-signature") || basic.ContentType.IsMimeType("application", "x-pkcs7-signature"))
                kind = ImapMessagePartKind.Other;
            parts.Add(new ImapMessagePart(basic, kind));
        }

        private static ImapMessageFlags FromMailKit(MessageFlags flags)
        {
            ImapMessageFlags result = ImapMessageFlags.None;
            if (flags.HasFlag(MessageFlags.Seen)) result |= ImapMessageFlags.Seen;
            if (flags.HasFlag(MessageFlags.Answered)) result |= ImapMessageFlags.Answered;
            if (flags.HasFlag(MessageFlags.Flagged)) result |= ImapMessageFlags.Flagged;
            if (flags.HasFlag(MessageFlags.Deleted)) result |= ImapMessageFlags.Deleted;
            if (flags.HasFlag(MessageFlags.Draft)) result |= ImapMessageFlags.Draft;
            if (flags.HasFlag(MessageFlags.Recent)) result |= ImapMessageFlags.Recent;
            return result;
        }

        public string UniqueId { get; }
        public string Subject { get; } = "";
        public MailAddressCollection From { get; } = new();
        public MailAddressCollection To { get; } = new();
        public MailAddressCollection CC { get; } = new();
        public MailDateTime Date { get; }
        public MessageId MessageId { get; }
        public MimeHeaderCollection Headers { get; } = new();
        public ImapMessageFlags Flags { get; }
        public long Size { get; }
        public bool IsSignedOrEncrypted { get; }
        public bool HasAttachment => parts.Any(p => p.Kind == ImapMessagePartKind.Attachment);
        public bool HasResources => parts.Any(p => p.Kind == ImapMessagePartKind.LinkedResource);

        /// <summary>The message's parts (fetched with ImapListFields.MessageStructure).</summary>
        public ImapMessagePart[] GetParts() => parts.ToArray();
    }

    public class ImapMessageCollection : List<ImapMessageInfo>
    {
    }

    /// <summary>An IMAP client on MailKit: one selected folder at a time, messages named by unique id.</summary>
    public class Imap : NetworkSession
    {
        private readonly MailKit.Net.Imap.ImapClient client = new();
        private IMailFolder folder;

        public ImapSettings Settings { get; } = new();

        public bool IsConnected => client.IsConnected;
        public bool IsAuthenticated => client.IsAuthenticated;

        public void Connect(string serverName, int serverPort, SslMode security)
        {
            Prepare(client, Settings);
            Log(LogLevel.Info, $"Connecting to {serverName}:{serverPort} ({security}).");
            Wrap(() => client.Connect(serverName, serverPort, ToSocketOptions(security)));
        }

        public void Connect(string serverName, int serverPort) => Connect(serverName, serverPort, SslMode.None);

        public void Connect(string serverName) => Connect(serverName, 143, SslMode.None);

        public void Login(string userName, string password)
        {
            Log(LogLevel.Info, $"Logging in as {userName}.");
            Wrap(() => client.Authenticate(userName, password));
        }

        public void SelectFolder(string folderName)
        {
            Wrap(() =>
            {
                folder = string.Equals(folderName, "Inbox", StringComparison.OrdinalIgnoreCase)
                    ? client.Inbox
                    : client.GetFolder(folderName);
                folder.Open(FolderAccess.ReadWrite);
            });
        }

        private IMailFolder Folder => folder ?? throw new ImapException("No folder is selected.");

        private static MailKit.UniqueId Uid(string uniqueId) => MailKit.UniqueId.Parse(uniqueId);

        public ImapMessageCollection Search(ImapSearchParameter parameter)
        {
            return Wrap(() =>
            {
                var result = new ImapMessageCollection();
                var uids = Folder.Search(parameter.Query);
                if (uids.Count == 0)
                    return result;
                foreach (var summary in Folder.Fetch(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.Flags | MessageSummaryItems.Size))
                    result.Add(new ImapMessageInfo(summary));
                return result;
            });
        }

        public ImapMessageInfo GetMessageInfo(string uniqueId, ImapListFields fields)
        {
            var items = MessageSummaryItems.UniqueId | MessageSummaryItems.Flags | MessageSummaryItems.Size;
            if (fields.HasFlag(ImapListFields.Envelope)) items |= MessageSummaryItems.Envelope;
            if (fields.HasFlag(ImapListFields.FullHeaders)) items |= MessageSummaryItems.Headers;
            if (fields.HasFlag(ImapListFields.MessageStructure)) items |= MessageSummaryItems.BodyStructure | MessageSummaryItems.Envelope;
            return Wrap(() =>
            {
                var summary = Folder.Fetch(new[] { Uid(uniqueId) }, items).FirstOrDefault()
                    ?? throw new ImapException($"Message {uniqueId} not found.");
                return new ImapMessageInfo(summary);
            });
        }

        /// <summary>The decoded content of one part of a message.</summary>
        public byte[] GetMessagePart(string uniqueId, string partId)
        {
            return Wrap(() =>
            {
                var summary = Folder.Fetch(new[] { Uid(uniqueId) }, MessageSummaryItems.UniqueId | MessageSummaryItems.BodyStructure).FirstOrDefault()
                    ?? throw new ImapException($"Message {uniqueId} not found.");
                var part = summary.BodyParts.FirstOrDefault(p => p.PartSpecifier == partId)
                    ?? throw new ImapException($"Message {uniqueId} has no part {partId}.");
                var entity = Folder.GetBodyPart(Uid(uniqueId), part);
                using var ms = new MemoryStream();
                if (entity is MimeKit.MimePart mimePart)
                    mimePart.Content?.DecodeTo(ms);
                else
                    entity.WriteTo(ms);
                MarkSeenUnlessPeek(uniqueId);
                return ms.ToArray();
            });
        }

        private MimeKit.MimeMessage Download(string uniqueId)
        {
            var message = Folder.GetMessage(Uid(uniqueId));
            MarkSeenUnlessPeek(uniqueId);
            return message;
        }

        // MailKit always reads with BODY.PEEK; a plain read marks the message seen.
        private void MarkSeenUnlessPeek(string uniqueId)
        {
            if (!Settings.UsePeekForGetMessage)
                Folder.AddFlags(Uid(uniqueId), MessageFlags.Seen, true);
        }

        public MailMessage GetMailMessage(string uniqueId)
        {
            return Wrap(() =>
            {
                var mail = new MailMessage();
                mail.FillFrom(Download(uniqueId));
                return mail;
            });
        }

        public Rebex.Mime.MimeMessage GetMimeMessage(string uniqueId)
            => Wrap(() => new Rebex.Mime.MimeMessage(Download(uniqueId)));

        public void SetMessageFlags(string uniqueId, ImapFlagAction action, ImapMessageFlags flags)
        {
            var uid = Uid(uniqueId);
            var mk = ImapSearchParameter.ToMailKit(flags);
            Wrap(() =>
            {
                switch (action)
                {
                    case ImapFlagAction.Add: Folder.AddFlags(uid, mk, true); break;
                    case ImapFlagAction.Remove: Folder.RemoveFlags(uid, mk, true); break;
                    default: Folder.SetFlags(uid, mk, true); break;
                }
            });
        }

        /// <summary>Marks a message deleted; Purge removes it.</summary>
        public void DeleteMessage(string uniqueId) => SetMessageFlags(uniqueId, ImapFlagAction.Add, ImapMessageFlags.Deleted);

        public void Purge() => Wrap(() => Folder.Expunge());

        public override void Disconnect()
        {
            if (client.IsConnected)
                Wrap(() => client.Disconnect(true));
        }

        public override void Dispose()
        {
            client.Dispose();
        }

        private void Wrap(Action action) => Wrap<object>(() => { action(); return null; });

        private T Wrap<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex) when (ex is MailKit.ServiceNotConnectedException or MailKit.ServiceNotAuthenticatedException
                                           or MailKit.Net.Imap.ImapCommandException or MailKit.Net.Imap.ImapProtocolException
                                           or MailKit.Security.AuthenticationException or MailKit.Security.SslHandshakeException
                                           or MailKit.FolderNotFoundException or MailKit.MessageNotFoundException
                                           or System.Net.Sockets.SocketException or IOException)
            {
                Log(LogLevel.Error, ex.Message);
                throw new ImapException(ex.Message, ex);
            }
        }
    }

    public class ImapException : NetworkSessionException
    {
        public ImapException(string message) : base(message) { }
        public ImapException(string message, Exception inner) : base(message, inner) { }
    }
}
