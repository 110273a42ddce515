// A replacement for the Rebex EWS client, written for this project: a plain stand-in. No Exchange
// server can be had here, so connecting fails with a clear EwsException and nothing else runs;
// the types carry the members the Mimerex mail reader names.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rebex.Mail;

namespace Rebex.Net
{
    public enum EwsSpecialFolder { Inbox, Root, DeletedItems, SentItems, Drafts }
    public enum EwsTraversalScope { Shallow, Deep }
    public enum EwsDeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }
    public enum EwsAuthentication { Auto, Basic, Ntlm, OAuth20 }

    [Flags]
    public enum EwsItemFields { Id = 0, Info = 1, Envelope = 2, Body = 4 }

    public class EwsException : NetworkSessionException
    {
        public EwsException(string message) : base(message) { }
    }

    public class EwsItemId
    {
        public EwsItemId(string value) { Value = value; }
        public string Value { get; }
        public override string ToString() => Value;
    }

    public class EwsFolderId
    {
        public EwsFolderId(EwsSpecialFolder folder, string mailbox = null) { SpecialFolder = folder; Mailbox = mailbox; }
        public EwsFolderId(string id) { Value = id; }
        public EwsSpecialFolder? SpecialFolder { get; }
        public string Mailbox { get; }
        public string Value { get; }
        public static EwsFolderId Inbox => new(EwsSpecialFolder.Inbox);
        public static EwsFolderId Root => new(EwsSpecialFolder.Root);
        public override string ToString() => Value ?? SpecialFolder?.ToString();
    }

    public class EwsFolderInfo
    {
        public EwsFolderId Id { get; set; }
        public string Name { get; set; }
    }

    public class EwsItemInfo
    {
        public EwsItemId Id { get; set; }
    }

    public class EwsMessageInfo : EwsItemInfo
    {
        public string Subject { get; set; }
    }

    public class EwsItemCollection : List<EwsItemInfo> { }

    public class EwsFolderCollection : List<EwsFolderInfo> { }

    /// <summary>Changes to a message's metadata (UpdateItem).</summary>
    public class EwsMessageMetadata
    {
        public bool? IsRead { get; set; }
    }

    public class EwsSearchParameter
    {
        private EwsSearchParameter() { }
        /// <summary>
        /// Both factories ignore their arguments and return an empty parameter, unlike Rebex, where
        /// they build a search condition.
        /// </summary>
        public static EwsSearchParameter IsRead(bool read) => new();
        public static EwsSearchParameter Or(params EwsSearchParameter[] parameters) => new();
    }

    public class EwsImpersonation
    {
        public string SmtpAddress { get; set; }
    }

    public class EwsSettings : SessionSettings
    {
        public EwsImpersonation Impersonation { get; set; }
    }

    /// <summary>Exchange Web Services client: a stand-in whose connect fails (no Exchange server here).</summary>
    public class Ews : NetworkSession
    {
        private const string Unreachable = "Exchange Web Services cannot be reached from this installation (no Exchange server is available).";

        public EwsSettings Settings { get; } = new();

        private static EwsException Fail() => new(Unreachable);

        /// <summary>
        /// Every connect, login and mailbox call throws an EwsException at once, unlike Rebex's
        /// Ews, which connects to an Exchange server and carries out the request.
        /// </summary>
        public void Connect(string serverName, SslMode security = SslMode.Implicit) => throw Fail();
        public Task ConnectAsync(string serverName) => Task.FromException(Fail());
        public Task ConnectAsync(string serverName, SslMode security, object state = null) => Task.FromException(Fail());
        public Task ConnectAsync(string serverName, int serverPort, SslMode security) => Task.FromException(Fail());
        public Task LoginAsync(string userName, string password) => Task.FromException(Fail());
        public Task LoginAsync(string token, EwsAuthentication method, object state = null) => Task.FromException(Fail());
        public void Login(string userName, string password) => throw Fail();
        public EwsItemCollection SearchItems(EwsFolderId folderId, EwsItemFields fields, params EwsSearchParameter[] parameters) => throw Fail();
        public EwsFolderCollection GetFolderList(EwsFolderId folderId, EwsTraversalScope scope) => throw Fail();
        public MailMessage GetMailMessage(EwsItemId id) => throw Fail();
        public void DeleteItem(EwsItemId id, EwsDeleteMode mode) => throw Fail();
        public EwsItemId MoveItem(EwsItemId id, EwsFolderId targetFolderId) => throw Fail();
        public EwsItemId UpdateItem(EwsItemId id, EwsMessageMetadata metadata) => throw Fail();

        public override void Disconnect()
        {
        }
    }
}
