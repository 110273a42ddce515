/*
 * Accepts Jira webhook POSTs keyed by issue key and finds the Mimerex ticket linked through
 * tHdTicketCust.ExtAppTicketId. It then loads the Jira settings of that ticket's service and
 * either copies a new Jira comment into the ticket as an act or moves the ticket to the state
 * mapped from a Jira status transition. While copying a comment it calls back into Jira's REST API
 * v2 to identify the integration account, resolve account mentions and download referenced
 * attachments. Every such request is authenticated by AddAuth, which looks the token up in
 * tProperty by its number. A non-empty result string from processing becomes a logged 200
 * response; an empty one becomes 204.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Global;
using Person = Mimerex.API.Common.Person;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Connectors;
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.OData.UriParser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Controllers.Connectors
{
    /// <summary>
    /// Anonymous so Jira can call it without a Mimerex login; the module activation check in Post
    /// is the only gate shown here.
    /// </summary>
    [AllowAnonymous]
    public class JiraCallbackController : ControllerBase
    {
        /// <summary>
        /// Used only to announce a newly created comment act.
        /// </summary>
        private readonly API.SD.Service.Interfaces.INotificationService apiNotificationService;

        /// <summary>
        /// Every outgoing Jira request creates its client from this factory.
        /// </summary>
        private readonly IHttpClientFactory httpClientFactory;

        public JiraCallbackController(
            API.SD.Service.Interfaces.INotificationService apiNotificationService,
            IHttpClientFactory httpClientFactory)
        {
            this.apiNotificationService = apiNotificationService;
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// The Jira issue key comes from the route, so each Jira webhook must be configured with
        /// the issue key in its URL.
        /// </summary>
        [Route("Connectors/JiraCallback/{jiraIssueKey}")]
        [HttpPost]
        public async Task<IActionResult> Post(string jiraIssueKey)
        {
            // Runs before the body is read, so a deactivated module rejects every callback with a
            // forbidden error.
            if (!API.Common.Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.DevOpsConnectors))
            {
                throw new ForbiddenException("DevOps Connectors module is not activated.");
            }

            var log = NLog.LogManager.GetCurrentClassLogger();

            // Buffering and rewinding to position 0 let the raw body be read here even if
            // something earlier in the pipeline already consumed the stream.
            Request.EnableBuffering();
            Request.Body.Position = 0;
            var sr = new System.IO.StreamReader(Request.Body);
            string content = await sr.ReadToEndAsync();

            // An empty result means the event was handled or deliberately ignored; any other text
            // is a reason or error to report.
            string returnResponse = await ProcessWebhookData(jiraIssueKey, content);

            // Reported outcomes are logged to both NLog and the tenant diagnostics log and
            // returned to Jira as the 200 body.
            if (!string.IsNullOrEmpty(returnResponse))
            {
                string logMessage = $"Jira webhook callback: {returnResponse}";
                log.Info(logMessage);
                API.Internal.TenantDiagnosticsLog.Get().Warn(logMessage);
                
                return Ok(returnResponse);
            }

            return NoContent();
        }

        /// <summary>
        /// Returns an empty string when there is nothing to report, otherwise a human-readable
        /// reason that Post logs and returns.
        /// </summary>
        private async Task<string> ProcessWebhookData(string jiraIssueKey, string content)
        {
            JObject obj = JObject.Parse(content);
            if (obj == null)
            {
                return "Invalid webhook data. No action";
            }



            // The ticket lookup and every later step that needs it run inside this connection
            // scope.
            using (var scope = MimerexContext.GetConnectionScope())
            {
                // When no row matches, QueryFirstOrDefaultAsync<int> yields 0, and the null check
                // on the ticket lookup below decides the outcome.
                int ticketId = await scope.Connection.QueryFirstOrDefaultAsync<int>("SELECT liHdTicketId FROM tHdTicketCust WHERE ExtAppTicketId = @jiraIssueKey", new { jiraIssueKey = jiraIssueKey }, scope.Transaction);

                var ticket = API.SD.Ticket.GetById(ticketId);
                if (ticket == null)
                {
                    return $"No Mimerex ticket found for issue {jiraIssueKey}. No action.";
                }

                // Settings are read per service, so tickets in different services can point to
                // different Jira instances and status maps.
                var settings = await GetServiceSettings(ticket);
                if (settings == null)
                {
                    return $"No settings found for service {ticket.liHdTicketHdSectionId}.";
                }

                // Comment events are checked first; any payload that is neither a comment_created
                // event nor carries a transition falls through and returns an empty string.
                if (obj["webhookEvent"]?.ToString() == "comment_created")
                {

                    var commentCreatedEvent = JsonConvert.DeserializeObject<JiraCommentCreatedEvent>(content);
                    if (commentCreatedEvent != null)
                    {
                        // Comments restricted by Jira visibility are silently ignored with an
                        // empty result (204).
                        if (commentCreatedEvent.Comment?.Visibility != null)
                        {
                            //we don't handle comment with visibility
                            return string.Empty;
                        }
                    }
                    string body = commentCreatedEvent?.Comment?.Body;
                    // The author's Name is preferred over DisplayName here, the reverse of the
                    // order used in GetJiraUserDisplayName.
                    string displayName = commentCreatedEvent?.Comment?.Author?.Name ?? commentCreatedEvent?.Comment?.Author?.DisplayName;

                    if (string.IsNullOrEmpty(body) || string.IsNullOrEmpty(displayName))
                    {
                        return "Missing comment or author";
                    }
                    else
                    {
                        try
                        {
                            // The account key is cached per token number for 10 minutes; a missing
                            // access token or a failed lookup throws, and the catch turns it into
                            // the returned error text.
                            string userKey = GetIntegrationAccountKey(ticket.liHdTicketHdSectionId, settings.AccessToken ?? throw new Exception("Access token is not set."), settings.Url);
                            // Comments written by the integration's own Jira account are skipped,
                            // so comments the integration itself posts to Jira are not copied back
                            // into the ticket.
                            if ((commentCreatedEvent?.Comment?.Author?.Key ?? commentCreatedEvent?.Comment?.Author?.AccountId) == userKey)
                            {
                                return string.Empty;
                            }
                        }
                        catch (Exception ex)
                        {
                            return "Webhook cannot be processed. Error: " + ex.Message;
                        }

                        // Mentions are resolved before attachment notation is replaced, and both
                        // before HTML encoding, so the Jira markup is still intact when these
                        // regexes run.
                        body = await ResolveUserMentions(body, settings);

                        // Exceptions from attachment listing are not inside the try above, so a
                        // failed attachment lookup propagates out of Post.
                        var (attachments, newCommentBody) = await GetAttachmentsFromComment(body, jiraIssueKey, settings);
                        body = newCommentBody;

                        // Example: author "Anna" and body "Done" give "Anna added a comment:"
                        // followed by a blank line and "Done".
                        string message = $"{displayName} added a comment:\r\n\r\n{body}";


                        // Encoding runs before the img tags are inserted, so the tags themselves
                        // stay unencoded; this relies on the [$cid:...$] placeholders surviving
                        // HtmlEncode2 unchanged.
                        var encoded = InsertIntextImages(StringLib.HtmlEncode2(message, true), attachments);
                        // The act is created as the system person with rights ignored and custom
                        // apps not called, carrying the downloaded attachments so the cid
                        // placeholders can refer to them.
                        var act = Act.Create(ticketId, "Comment from Jira", new API.Common.Model.HtmlTextModel(encoded, attachments), Person.GetSystem().iPersonId, null, API.Common.Model.Database.tActKind.ActKind.ActKind2, new API.SD.Model.ActCreateSettings
                        {
                            CallCustomApps = false,
                            IgnoreRights = true
                        });
                        // Notification is sent only after the act exists, because it needs the new
                        // act id.
                        apiNotificationService.NotifyOnMessageSent(act.iActId, 0);
                        displayName = null;
                    }
                }
                else if (obj["transition"] != null)
                {
                    // The transition payload must carry a to_status value, which is the key looked
                    // up in the service's StatusMap.
                    JiraTransitionEvent transitionEvent = JsonConvert.DeserializeObject<JiraTransitionEvent>(content);
                    if (transitionEvent == null || (transitionEvent.Transition?.To_status == null))
                    {
                        return $"Invalid transition, to_status field is not available.";
                    }

                    var id = transitionEvent.Transition.To_status;

                    if (settings?.StatusMap == null)
                    {
                        return "Skipping transition. No transitions set in StatusMap.";
                    }

                    if (!settings.StatusMap.ContainsKey(id))
                    {
                        return $"No transition found in StatusMap for '{id}'";
                    }
                    // Example: with StatusMap {"Done": "Resolved"}, a transition to "Done" looks
                    // up the ticket state named "Resolved" for this ticket.
                    string status = settings.StatusMap[id];

                    // The state name is resolved in the context of this ticket, so a name that is
                    // not valid for the ticket yields null and is reported.
                    int? stateId = API.SD.TicketState.GetByName(status, ticketId)?.id;
                    if (stateId == null)
                    {
                        return $"Status '{status}' not found.";
                    }

                    // The state change runs as the system person, ignoring required columns and
                    // rights; a transition comment, if any, is HTML-encoded into the state change
                    // message.
                    Ticket.ChangeState(ticketId, stateId.Value, Person.GetSystem().iPersonId, new API.SD.Model.ChangeTicketStateSettingsModel
                    {
                        IgnoreRequiredColumns = true,
                        IgnoreRights = true,
                        Message = new API.Common.Model.HtmlTextModel(transitionEvent.Comment == null ? null : StringLib.HtmlEncode2(transitionEvent.Comment, true), null)
                    });
                }

                // Reached after a comment act is created, after a state change, or for an
                // unhandled event type.
                return string.Empty;
            }
        }

        /// <summary>
        /// Replaces each [~accountid:X] token with @ and the Jira display name; tokens whose lookup
        /// fails are left as they are.
        /// </summary>
        private async Task<string> ResolveUserMentions(string comment, JiraServiceSettings settings)
        {
            // Group 1 captures the account id, which is everything up to the closing bracket.
            var regex = new Regex(@"\[~accountid:([^\]]+)\]");
            var matches = regex.Matches(comment);
            foreach (Match match in matches)
            {
                var accountId = match.Groups[1].Value;
                var displayName = await GetJiraUserDisplayName(accountId, settings);
                if (displayName != null)
                {
                    // Replace swaps every occurrence of the token, so a repeated mention is
                    // already replaced after its first match, though each match still triggers a
                    // lookup.
                    comment = comment.Replace(match.Value, $"@{displayName}");
                }
            }

            return comment;
        }




        /// <summary>
        /// Returns null on any non-success response, which makes ResolveUserMentions keep the
        /// original token.
        /// </summary>
        private async Task<string> GetJiraUserDisplayName(string accountId, JiraServiceSettings settings)
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, $"{settings.Url}/rest/api/2/user?accountId={accountId}");

            httpRequest = AddAuth(httpRequest, settings.AccessToken);

            using (var client = httpClientFactory.CreateClient())
            {
                var response = await client.SendAsync(httpRequest);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var jiraUser = JsonConvert.DeserializeObject<JiraUser>(responseContent);
                    // DisplayName is preferred over Name here.
                    return jiraUser?.DisplayName ?? jiraUser?.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Turns each [$cid:GUID$] placeholder left by ReplaceAttInComment into an img tag whose
        /// src is that same placeholder.
        /// </summary>
        private string InsertIntextImages(string encoded, IEnumerable<API.Common.Model.IAttachment> attachments)
        {
            
            foreach (var item in attachments)
            {
                encoded = encoded.Replace($"[$cid:{item.UniqueName}$]", $"<img src=\"[$cid:{item.UniqueName}$]\">");
            }
            return encoded;
        }




        /// <summary>
        /// Embedded images become cid placeholders for InsertIntextImages; other files become their
        /// name in square brackets.
        /// </summary>
        private string ReplaceAttInComment(string comment, API.Common.Model.IAttachment mimerexAtt, JiraAttachment jiraAtt)
        {
            // Without notation there is nothing in the comment to replace.
            if (string.IsNullOrEmpty(jiraAtt.Notation))
            {
                return comment;
            }

            if (jiraAtt.IsEmbeddedImage)
            {
                comment = comment.Replace(jiraAtt.Notation, $"[$cid:{mimerexAtt.UniqueName}$]");
            }
            else
            {
                comment = comment.Replace(jiraAtt.Notation, $"[{mimerexAtt.Name}]");
            }

            return comment;
        }

        /// <summary>
        /// Returns the downloaded attachments with the comment rewritten to refer to them; with no
        /// attachment notation found, Jira is not called and the comment is returned unchanged.
        /// </summary>
        private async Task<(IEnumerable<API.Common.Model.IAttachment> Attachments, string Comment)> GetAttachmentsFromComment(string comment, string jiraIssueKey, JiraServiceSettings settings)
        {

            if (string.IsNullOrEmpty(comment))
            {
                return (new List<API.Common.Model.IAttachment>(), comment);
            }

            List<API.Common.Model.IAttachment> mimerexAtts = new();

            List<JiraAttachment> attsFromComment = new List<JiraAttachment>();

            // Matches embedded image notation such as !photo.png|width=200!, with group 1
            // capturing photo.png and the optional |... part discarded.
            ExtractAttachmets(comment, attsFromComment, new Regex(@"!(.*?)(\|.*?)?!"), true);

            // Matches attachment links such as [^report.pdf], with group 1 capturing report.pdf.
            ExtractAttachmets(comment, attsFromComment, new Regex(@"\[\^(.*?)\]"), false);

            if (!attsFromComment.Any())
            {
                return (new List<API.Common.Model.IAttachment>(), comment);
            }

            // All attachments of the issue are fetched once and matched by file name, so
            // references to files not on the issue are skipped.
            var allIssueAtts = await GetAllIssueAttachments(jiraIssueKey, settings);

            foreach (var jiraAtt in attsFromComment)
            {
                // The first attachment with an equal file name is used; a file referenced twice is
                // downloaded and attached once per reference.
                var jiraAttMatch = allIssueAtts.FirstOrDefault(a => a.Filename == jiraAtt.Filename);
                if (jiraAttMatch != null)
                {
                    // A failed download returns null, leaving that reference in the comment
                    // unchanged.
                    var mimerexAtt = await LoadAttFromJira(jiraAttMatch, settings);
                    if (mimerexAtt != null)
                    {
                        mimerexAtts.Add(mimerexAtt);
                        comment = ReplaceAttInComment(comment, mimerexAtt, jiraAtt);
                    }
                }
            }

            return (mimerexAtts, comment);
        }

        /// <summary>
        /// Adds one JiraAttachment per regex match, recording the file name, the full matched
        /// notation and whether it is an in-text image.
        /// </summary>
        private static void ExtractAttachmets(string comment, List<JiraAttachment> attachments, Regex regex, bool intextImage)
        {
            var matches = regex.Matches(comment);

            foreach (Match m in matches)
            {
                string fileName = m.Groups[1].Value;
                string notation = m.Groups[0].Value;
                attachments.Add(new JiraAttachment(fileName, notation, intextImage));
            }
        }

        /// <summary>
        /// Returns null when the service has no ExtAppSettings JSON, which ProcessWebhookData
        /// reports as missing settings.
        /// </summary>
        private static async Task<JiraServiceSettings> GetServiceSettings(tHdTicket ticket)
        {
            using (var scope = MimerexContext.GetConnectionScope())
            {
                // Opens its own connection scope, nested inside the caller's scope.
                string settingsString = await scope.Connection.QueryFirstOrDefaultAsync<string>("select ExtAppSettings from tHdSectionCust sc where sc.liHdSectionId = @serviceId", new { serviceId = ticket.liHdTicketHdSectionId }, scope.Transaction);

                if (string.IsNullOrEmpty(settingsString))
                {
                    return null;
                }
                var settings = JsonConvert.DeserializeObject<JiraServiceSettings>(settingsString);
                return settings;
            }
        }

        /// <summary>
        /// The serviceId argument is not used; the cache key is the token number alone.
        /// </summary>
        private string GetIntegrationAccountKey(int serviceId, string tokenId, string jiraApiUrl)
        {
            // On a cache miss the fetch is awaited synchronously through .Result; any exception it
            // throws surfaces to the caller.
            return CacheUtil.GetOrCreateCachedDictionaryItem("JiraIntegrationKeys", tokenId, a => GetIntegrationAccountKeyFetch(a, jiraApiUrl).Result, TimeSpan.FromMinutes(10));
        }

        /// <summary>
        /// Asks Jira who the authenticated account is via /rest/api/2/myself.
        /// </summary>
        private async Task<string> GetIntegrationAccountKeyFetch(string token, string jiraApiUrl)
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, $"{jiraApiUrl}/rest/api/2/myself");

            httpRequest = AddAuth(httpRequest, token);

            using (var client = httpClientFactory.CreateClient())
            {

                var response = await client.SendAsync(httpRequest);
                var content = await response.Content.ReadAsStringAsync();
                string accountKey = null;
                if (response.IsSuccessStatusCode)
                {

                    var responseObject = JsonConvert.DeserializeObject<JiraUser>(content);
                    // Key is preferred and AccountId is the fallback, matching the order used to
                    // compare comment authors.
                    accountKey = responseObject?.Key ?? responseObject?.AccountId;
                }

                // Any failure, including a success response with neither field, throws with the
                // response body in the message.
                return accountKey ?? throw new Exception($"Could not get Jira user. Webhook cannot be processed. Error: {content}");
            }
        }

        /// <summary>
        /// Requests only the attachment field of the issue.
        /// </summary>
        private async Task<IEnumerable<JiraAttachment>> GetAllIssueAttachments(string jiraIssueKey, JiraServiceSettings settings)
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, $"{settings.Url}/rest/api/2/issue/{jiraIssueKey}?fields=attachment");

            httpRequest = AddAuth(httpRequest, settings.AccessToken);

            using (var client = httpClientFactory.CreateClient())
            {
                var response = await client.SendAsync(httpRequest);
                var content = await response.Content.ReadAsStringAsync();

                IEnumerable<JiraAttachment> att = null;
                if (response.IsSuccessStatusCode)
                {
                    var responseObject = JsonConvert.DeserializeObject<JiraAttachmentResponse>(content);
                    att = responseObject?.Fields?.Attachment;
                }

                // Throws, rather than returning an empty list, when the request fails or the
                // payload has no attachment list.
                return att ?? throw new Exception($"Could not get Jira attachments. Webhook cannot be processed. Error: {content}");
            }
        }

        /// <summary>
        /// Downloads from the attachment's Content value, which is used directly as the request
        /// URL.
        /// </summary>
        private async Task<Attachment> LoadAttFromJira(JiraAttachment att, JiraServiceSettings settings)
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, att.Content);
            httpRequest = AddAuth(httpRequest, settings.AccessToken);
            using (var client = httpClientFactory.CreateClient())
            {

                var response = await client.SendAsync(httpRequest);
                if (response.IsSuccessStatusCode)
                {
                    byte[] content = await response.Content.ReadAsByteArrayAsync();
                    // The new GUID becomes UniqueName, which links the cid placeholder in the
                    // comment to this attachment.
                    return new Attachment
                    {
                        ContentBytes = Convert.ToBase64String(content),
                        Name = att.Filename,
                        ContentType = att.MimeType,
                        UniqueName = Guid.NewGuid()
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a token number from the settings into the stored token value.
        /// </summary>
        private string GetToken(string tokenNumber)
        {
            using (var scope = MimerexContext.GetConnectionScope())

            {
                var sql = "SELECT TOP 1 sPropertyValue FROM tProperty WHERE sProperty = @propertyName";
                // Example: token number "2" reads the property JiraIntegrationToken2; a missing
                // property yields an empty string.
                object queryParams = new { propertyName = "JiraIntegrationToken" + tokenNumber };

                var token = scope.Connection.ExecuteScalar<string>(sql, queryParams, scope.Transaction);
                return token ?? string.Empty;

            }
        }

        /// <summary>
        /// Jira cloud uses email:token as a bearer token. 
        /// I think emails will never be the key for accessToken and it seems to be the safest way to determine Jira cloud vs Jira server
        /// </summary>
        private static bool IsTokenForJiraCloud(string token)
        {
            string emailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+:.+$";
            return Regex.IsMatch(token, emailPattern);
        }

        /// <summary>
        /// Every outgoing Jira request passes through here, so the token is read from the database
        /// on each call.
        /// </summary>
        private HttpRequestMessage AddAuth(HttpRequestMessage httpRequest, string tokenNumber)
        {
            string token = GetToken(tokenNumber);
            if (IsTokenForJiraCloud(token))
            {
                // Basic authentication is the Base64 of the whole email:token string.
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(token)));
            }
            else
            {
                // Any token not shaped like email:token, including an empty one, is sent as a
                // Bearer token.
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            return httpRequest;
        }
    }
}
