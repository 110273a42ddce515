// A replacement for the Rebex Graph mail client, written for this project: a plain stand-in.
// Microsoft Graph cannot be reached from here, so connecting fails with a clear GraphException and
// nothing else runs; the types carry the members the Mimerex mail reader and sender name.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rebex.Mail;

namespace Rebex.Net
{
    public class GraphException : NetworkSessionException
    {
        public GraphException(string message, string protocolCode = null) : base(message) { ProtocolCode = protocolCode; }

        /// <summary>The HTTP status the service answered with, e.g. "404".</summary>
        public string ProtocolCode { get; }
    }

    public class GraphMessageId
    {
        public GraphMessageId(string value) { Value = value; }
        public string Value { get; }
        public override string ToString() => Value;
        public static implicit operator GraphMessageId(string value) => value == null ? null : new GraphMessageId(value);
        public static implicit operator string(GraphMessageId id) => id?.Value;
    }

    public class GraphFolderId
    {
        public GraphFolderId(string value) { Value = value; }
        public string Value { get; }
        public static GraphFolderId Inbox => new("inbox");
        public override string ToString() => Value;
    }

    public class GraphFolderInfo
    {
        public GraphFolderId Id { get; set; }
        public string Name { get; set; }
        public int ChildFolderCount { get; set; }
    }

    public class GraphMessageInfo
    {
        public GraphMessageId Id { get; set; }
        public string Subject { get; set; }
    }

    public class GraphMessageCollection : List<GraphMessageInfo> { }

    public class GraphFolderCollection : List<GraphFolderInfo> { }

    /// <summary>A page of a listing: where it starts and how many items it holds.</summary>
    public class GraphPageView
    {
        public GraphPageView(int offset, int pageSize) { Offset = offset; PageSize = pageSize; }
        public int Offset { get; }
        public int PageSize { get; }
    }

    public class GraphMessageSearchParameter
    {
        private GraphMessageSearchParameter() { }
        public static GraphMessageSearchParameter IsRead(bool read) => new();
    }

    public class GraphImpersonation
    {
        public GraphImpersonation(string userPrincipalName) { UserPrincipalName = userPrincipalName; }
        public string UserPrincipalName { get; }
    }

    public class GraphSettings : SessionSettings
    {
        public bool MarkDownloadedMessageAsRead { get; set; } = true;
        public GraphImpersonation Impersonation { get; set; }
    }

    /// <summary>Microsoft Graph mail client: a stand-in whose connect fails (the service is not reachable here).</summary>
    public class GraphClient : NetworkSession
    {
        private const string Unreachable = "Microsoft Graph cannot be reached from this installation.";

        public GraphSettings Settings { get; } = new();

        private static GraphException Fail() => new(Unreachable);

        public Task ConnectAsync(string serverName) => Task.FromException(Fail());
        public Task ConnectAsync(string serverName, int serverPort) => Task.FromException(Fail());
        public Task ConnectAsync(string serverName, int serverPort, SslMode security) => Task.FromException(Fail());
        public Task LoginAsync(string accessToken) => Task.FromException(Fail());
        public GraphMessageCollection Search(GraphFolderId folderId, GraphPageView pageView, params GraphMessageSearchParameter[] parameters) => throw Fail();
        public MailMessage GetMailMessage(GraphMessageId id) => throw Fail();
        public Task<MailMessage> GetMailMessageAsync(GraphMessageId id) => Task.FromException<MailMessage>(Fail());
        public GraphFolderInfo GetFolderInfo(GraphFolderId id) => throw Fail();
        public GraphFolderCollection GetFolderList(GraphFolderId folderId) => throw Fail();
        public GraphFolderCollection GetFolderList(GraphFolderId folderId, GraphPageView pageView) => throw Fail();
        public void DeleteMessage(GraphMessageId id) => throw Fail();
        public GraphMessageId MoveMessage(GraphMessageId id, GraphFolderId targetFolderId) => throw Fail();
        public Task SendMessageAsync(MailMessage message) => Task.FromException(Fail());

        public override void Disconnect()
        {
        }
    }
}
