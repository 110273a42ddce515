// A replacement for the Rebex Graph mail client, written for this project: GraphClient and its
// id, folder, message and search types as the Mimerex mail reader and sender use them, working
// through Microsoft Graph's REST interface (v1.0) over HttpClient. Graph answers with an error
// become a GraphException carrying the HTTP status and Graph's error code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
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

    /// <summary>A condition on the messages listed (an OData filter).</summary>
    public class GraphMessageSearchParameter
    {
        private GraphMessageSearchParameter(string filter) { Filter = filter; }
        internal string Filter { get; }
        public static GraphMessageSearchParameter IsRead(bool read) => new("isRead eq " + (read ? "true" : "false"));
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

    /// <summary>
    /// A Microsoft Graph mail client over Graph's REST interface (v1.0): the mailbox of the
    /// impersonated user (or of the signed-in one), messages read as MIME, moved, deleted and sent.
    /// </summary>
    public class GraphClient : NetworkSession
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(100) };
        private Uri baseUri;
        private string accessToken;

        public GraphSettings Settings { get; } = new();

        /// <summary>Takes the service address ("graph.microsoft.com" or a URL); port 80 means plain HTTP.</summary>
        public Task ConnectAsync(string serverName, int serverPort = 443)
        {
            if (string.IsNullOrWhiteSpace(serverName))
                throw new ArgumentNullException(nameof(serverName));
            var uri = serverName.Contains("://", StringComparison.Ordinal)
                ? new Uri(serverName)
                : new UriBuilder(serverPort == 80 ? "http" : "https", serverName, serverPort).Uri;
            // No request is sent here, unlike Rebex's GraphClient, which connects to the server in
            // Connect; only the address is recorded, so an unreachable service first shows up as a
            // GraphException from the first mailbox call.
            baseUri = new Uri(uri.GetLeftPart(UriPartial.Authority) + "/v1.0/");
            Log(LogLevel.Info, $"Graph service at {baseUri}.");
            return Task.CompletedTask;
        }

        /// <summary>Uses the access token for every request (the service checks it on each one).</summary>
        public Task LoginAsync(string accessToken)
        {
            this.accessToken = accessToken ?? throw new ArgumentNullException(nameof(accessToken));
            return Task.CompletedTask;
        }

        private string Mailbox => Settings.Impersonation != null
            ? "users/" + Uri.EscapeDataString(Settings.Impersonation.UserPrincipalName) + "/"
            : "me/";

        private static string Id(string id) => Uri.EscapeDataString(id);

        private async Task<JsonDocument> SendAsync(HttpMethod method, string relative, HttpContent content = null, bool readJson = true)
        {
            if (baseUri == null)
                throw new GraphException("Not connected.");
            if (accessToken == null)
                throw new GraphException("Not logged in.");
            using var request = new HttpRequestMessage(method, new Uri(baseUri, relative)) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            HttpResponseMessage response;
            try
            {
                response = await Http.SendAsync(request).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                Log(LogLevel.Error, ex.Message);
                throw new GraphException($"Microsoft Graph at {baseUri} cannot be reached: {ex.Message}");
            }
            using (response)
            {
                string body = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    string code = "", message = body;
                    try
                    {
                        using var error = JsonDocument.Parse(body);
                        var e = error.RootElement.GetProperty("error");
                        code = e.GetProperty("code").GetString();
                        message = e.GetProperty("message").GetString();
                    }
                    catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
                    {
                    }
                    Log(LogLevel.Error, $"{(int)response.StatusCode} {code} {message}");
                    throw new GraphException($"{code}: {message}", ((int)response.StatusCode).ToString());
                }
                return readJson && body.Length > 0 ? JsonDocument.Parse(body) : null;
            }
        }

        private byte[] GetBytes(string relative) => GetBytesAsync(relative).GetAwaiter().GetResult();

        private async Task<byte[]> GetBytesAsync(string relative)
        {
            if (baseUri == null || accessToken == null)
                throw new GraphException("Not connected.");
            using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(baseUri, relative));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            try
            {
                using var response = await Http.SendAsync(request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new GraphException((body.Contains("ErrorItemNotFound", StringComparison.Ordinal) ? "ErrorItemNotFound: " : "") + body, ((int)response.StatusCode).ToString());
                }
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                throw new GraphException($"Microsoft Graph at {baseUri} cannot be reached: {ex.Message}");
            }
        }

        private JsonDocument Send(HttpMethod method, string relative, HttpContent content = null)
            => SendAsync(method, relative, content).GetAwaiter().GetResult();

        /// <summary>Messages of a folder (one page), optionally only unread ones.</summary>
        public GraphMessageCollection Search(GraphFolderId folderId, GraphPageView pageView, params GraphMessageSearchParameter[] parameters)
        {
            string query = $"mailFolders/{Id(folderId.Value)}/messages?$select=id,subject&$top={pageView?.PageSize ?? 100}&$skip={pageView?.Offset ?? 0}";
            var filters = (parameters ?? Array.Empty<GraphMessageSearchParameter>()).Where(p => p != null).Select(p => p.Filter).ToList();
            if (filters.Count > 0)
                query += "&$filter=" + Uri.EscapeDataString(string.Join(" and ", filters));
            using var json = Send(HttpMethod.Get, Mailbox + query);
            var result = new GraphMessageCollection();
            foreach (var item in json.RootElement.GetProperty("value").EnumerateArray())
                result.Add(new GraphMessageInfo
                {
                    Id = new GraphMessageId(item.GetProperty("id").GetString()),
                    Subject = item.TryGetProperty("subject", out var subject) ? subject.GetString() : null,
                });
            return result;
        }

        /// <summary>A message as MIME; marked read when the settings say so.</summary>
        public MailMessage GetMailMessage(GraphMessageId id) => GetMailMessageAsync(id).GetAwaiter().GetResult();

        public async Task<MailMessage> GetMailMessageAsync(GraphMessageId id)
        {
            var mime = await GetBytesAsync(Mailbox + "messages/" + Id(id.Value) + "/$value").ConfigureAwait(false);
            var mail = new MailMessage();
            mail.Load(mime);
            if (Settings.MarkDownloadedMessageAsRead)
                (await SendAsync(HttpMethod.Patch, Mailbox + "messages/" + Id(id.Value), Json(new { isRead = true })).ConfigureAwait(false))?.Dispose();
            return mail;
        }

        private static GraphFolderInfo Folder(JsonElement e) => new()
        {
            Id = new GraphFolderId(e.GetProperty("id").GetString()),
            Name = e.TryGetProperty("displayName", out var name) ? name.GetString() : null,
            ChildFolderCount = e.TryGetProperty("childFolderCount", out var count) ? count.GetInt32() : 0,
        };

        public GraphFolderInfo GetFolderInfo(GraphFolderId id)
        {
            using var json = Send(HttpMethod.Get, Mailbox + "mailFolders/" + Id(id.Value));
            return Folder(json.RootElement);
        }

        /// <summary>The top folders of the mailbox (folderId null) or the child folders of a folder.</summary>
        public GraphFolderCollection GetFolderList(GraphFolderId folderId) => GetFolderList(folderId, null);

        public GraphFolderCollection GetFolderList(GraphFolderId folderId, GraphPageView pageView)
        {
            string path = folderId == null ? "mailFolders" : "mailFolders/" + Id(folderId.Value) + "/childFolders";
            path += $"?$top={pageView?.PageSize ?? 250}&$skip={pageView?.Offset ?? 0}";
            using var json = Send(HttpMethod.Get, Mailbox + path);
            var result = new GraphFolderCollection();
            foreach (var item in json.RootElement.GetProperty("value").EnumerateArray())
                result.Add(Folder(item));
            return result;
        }

        public void DeleteMessage(GraphMessageId id) => Send(HttpMethod.Delete, Mailbox + "messages/" + Id(id.Value))?.Dispose();

        /// <summary>Moves a message; returns its id in the target folder.</summary>
        public GraphMessageId MoveMessage(GraphMessageId id, GraphFolderId targetFolderId)
        {
            if (targetFolderId == null)
                throw new ArgumentNullException(nameof(targetFolderId));
            using var json = Send(HttpMethod.Post, Mailbox + "messages/" + Id(id.Value) + "/move", Json(new { destinationId = targetFolderId.Value }));
            return new GraphMessageId(json.RootElement.GetProperty("id").GetString());
        }

        /// <summary>Sends a message as MIME (base64) from the mailbox.</summary>
        public async Task SendMessageAsync(MailMessage message)
        {
            var content = new StringContent(Convert.ToBase64String(message.ToByteArray()), Encoding.ASCII, "text/plain");
            (await SendAsync(HttpMethod.Post, Mailbox + "sendMail", content, readJson: false).ConfigureAwait(false))?.Dispose();
        }

        private static StringContent Json(object value)
            => new(JsonSerializer.Serialize(value), Encoding.UTF8, "application/json");

        public override void Disconnect()
        {
            accessToken = null;
            baseUri = null;
        }
    }
}
