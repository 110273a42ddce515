// A stand-in for a Jira server (not reachable here), written for this project: an HTTP server on
// 127.0.0.1 (HttpListener) answering the REST calls 019's Jira callback makes — /rest/api/2/myself,
// /rest/api/2/user?accountId=, /rest/api/2/issue/{key}?fields=attachment and an attachment's content —
// from the users (each with the API token it signs in with), issues and attachments stored in it.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Jira
{
    public sealed class JiraServer : IDisposable
    {
        sealed record User(string AccountId, string Key, string Name, string DisplayName, string Token);

        sealed record Attachment(int Id, string Filename, string MimeType, byte[] Content);

        readonly HttpListener listener = new();
        readonly List<User> users = new();
        readonly Dictionary<string, List<Attachment>> issues = new(StringComparer.OrdinalIgnoreCase);
        readonly Task serving;
        int nextAttachmentId = 10000;

        /// <summary>Starts answering at http://127.0.0.1:{port}.</summary>
        public JiraServer(int port)
        {
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            serving = Task.Run(Serve);
        }

        /// <summary>The server's base address, as a service's Jira URL setting names it.</summary>
        public string Url { get; }

        /// <summary>A user; with a token, requests signed with it (Bearer token, or Basic email:token) act as them.</summary>
        public void AddUser(string accountId, string displayName, string token = null, string key = null, string name = null)
        {
            lock (users) users.Add(new User(accountId, key, name, displayName, token));
        }

        public void AddIssue(string key)
        {
            lock (issues) issues.TryAdd(key, new List<Attachment>());
        }

        /// <summary>Attaches a file to an issue; returns the attachment's id.</summary>
        public int AddAttachment(string issueKey, string filename, string mimeType, byte[] content)
        {
            lock (issues)
            {
                var attachment = new Attachment(++nextAttachmentId, filename, mimeType, content);
                issues[issueKey].Add(attachment);
                return attachment.Id;
            }
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Write(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var caller = Caller(request.Headers["Authorization"]);
            if (caller == null)
            {
                Json(response, 401, new { errorMessages = new[] { "You are not authenticated. Authentication required to perform this operation." } });
                return;
            }

            var path = request.Url!.AbsolutePath;
            Match m;
            if (request.HttpMethod == "GET" && path == "/rest/api/2/myself")
            {
                Json(response, 200, UserJson(caller));
            }
            else if (request.HttpMethod == "GET" && path == "/rest/api/2/user")
            {
                User user;
                lock (users) user = users.FirstOrDefault(u => u.AccountId == request.QueryString["accountId"]);
                if (user == null)
                    Json(response, 404, new { errorMessages = new[] { "The user does not exist." } });
                else
                    Json(response, 200, UserJson(user));
            }
            else if (request.HttpMethod == "GET" && (m = Regex.Match(path, "^/rest/api/2/issue/([^/]+)$")).Success)
            {
                List<Attachment> attachments;
                lock (issues) issues.TryGetValue(m.Groups[1].Value, out attachments);
                if (attachments == null)
                {
                    Json(response, 404, new { errorMessages = new[] { "Issue does not exist or you do not have permission to see it." } });
                    return;
                }
                // The fields query is ignored: the answer always holds just the key and the
                // attachment list, without the id, self and other fields that real Jira returns
                // for an issue.
                Json(response, 200, new
                {
                    key = m.Groups[1].Value,
                    fields = new
                    {
                        attachment = attachments.Select(a => new
                        {
                            id = a.Id.ToString(),
                            filename = a.Filename,
                            mimeType = a.MimeType,
                            size = a.Content.Length,
                            content = $"{Url}/secure/attachment/{a.Id}/{Uri.EscapeDataString(a.Filename)}",
                        }),
                    },
                });
            }
            else if (request.HttpMethod == "GET" && (m = Regex.Match(path, "^/secure/attachment/([0-9]+)/")).Success)
            {
                Attachment attachment;
                lock (issues) attachment = issues.Values.SelectMany(a => a).FirstOrDefault(a => a.Id == int.Parse(m.Groups[1].Value));
                if (attachment == null)
                    Json(response, 404, new { errorMessages = new[] { "The attachment does not exist." } });
                else
                    Write(response, 200, attachment.MimeType, attachment.Content);
            }
            else
            {
                Json(response, 404, new { errorMessages = new[] { "Not found." } });
            }
        }

        /// <summary>The user whose token signs the request: Bearer token, or Basic base64(email:token).</summary>
        User Caller(string authorization)
        {
            if (string.IsNullOrEmpty(authorization))
                return null;
            string token = null;
            if (authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                token = authorization.Substring(7).Trim();
            else if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                // Only the text after the first colon is compared, so any email, or none, passes
                // with a user's token; real Jira also requires the email to belong to the token's
                // owner.
                token = pair.Substring(pair.IndexOf(':') + 1);
            }
            lock (users) return users.FirstOrDefault(u => u.Token != null && u.Token == token);
        }

        /// <summary>
        /// active is always true here, whereas Jira reports whether the account is actually active.
        /// </summary>
        static object UserJson(User user) => new
        {
            accountId = user.AccountId,
            key = user.Key,
            name = user.Name,
            displayName = user.DisplayName,
            active = true,
        };

        static void Json(HttpListenerResponse response, int status, object body) =>
            Write(response, status, "application/json;charset=UTF-8", JsonSerializer.SerializeToUtf8Bytes(body));

        static void Write(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body);
            response.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
            try { serving.Wait(5000); } catch (AggregateException) { }
        }
    }
}
