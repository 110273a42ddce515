/*
 * Turns Azure DevOps webhook payloads into changes on linked Mimerex tickets, matched through the
 * ExtAppTicketId custom column. ProcessWebhookData parses the JSON and accepts only
 * workitem.updated and workitem.commented events. It then finds the ticket and loads connector
 * settings, preferring the ticket column over the section column, before dispatching to
 * ProcessStatusChange or ProcessNewComment. A state change is mapped through StatusMap to a
 * Mimerex state; a comment becomes a ticket activity, with mention anchors flattened and
 * DevOps-hosted images downloaded with the personal access token and re-linked as cid attachments.
 * Comments whose ChangedBy contains the integration account email, fetched from connectionData and
 * cached, are skipped so synced comments are not imported back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Models.Connectors.AzureDevOps;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.API.AI;
using Mimerex.Context;
using Mimerex.Context.DB;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mimerex.RestApi.Services.SD;

public class AzureDevOpsService : BaseService, IAzureDevOpsService
{
    /// <summary>
    /// Receives a notification call for each activity created from a DevOps comment.
    /// </summary>
    private readonly Mimerex.API.SD.Service.Interfaces.INotificationService notificationService;
    /// <summary>
    /// Resolves the token id stored in the settings JSON into the actual personal access token.
    /// </summary>
    private readonly IPropertyRepository propertyRepository;
    /// <summary>
    /// Supplies HTTP clients for image downloads and the connectionData profile call.
    /// </summary>
    private readonly IHttpClientFactory httpClientFactory;

    // DB column names used to store DevOps settings (JSON)
    // Order of precedence: ticket-level first, then section-level
    private const string SettingsColumnNameOnTicket = "ExtAppSettingsPerTicket";
    private const string SettingsColumnNameOnSection  = "ExtAppSettings";

    public AzureDevOpsService(
        Mimerex.API.SD.Service.Interfaces.INotificationService notificationService, 
        IPropertyRepository propertyRepository, 
        IHttpClientFactory httpClientFactory)
    {
        this.notificationService = notificationService;
        this.propertyRepository = propertyRepository;
        this.httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Returns a text outcome instead of throwing for bad JSON, a missing id, an unsupported event
    /// or missing settings; an empty string means a state change or comment was applied.
    /// ProcessNewComment can still throw when the token or URL in the settings is blank.
    /// </summary>
    public async Task<string> ProcessWebhookData(string content)
    {
        JObject? jsonInput;
        try
        {
            jsonInput = JObject.Parse(content);
        }
        catch
        {
            return $"Invalid webhook data. No action";
        }

        if (jsonInput == null)
        {
            return $"Invalid webhook data. No action";
        }

        // Extract eventType
        string? eventType = jsonInput["eventType"]?.ToString();
        if (string.IsNullOrWhiteSpace(eventType))
        {
            return "Missing eventType. No action.";
        }

        // Process only 2 types of events:
        // - workitem.updated (workitem updated, usually new comment or change in status)
        // - workitem.commented (workitem received new comment)
        // Other events are ignored.
        if (!string.Equals(eventType, "workitem.updated", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(eventType, "workitem.commented", StringComparison.OrdinalIgnoreCase))
        {
            return $"Unsupported eventType '{eventType}'. No action.";
        }

        // Extract basic identifiers
        int? workItemId = jsonInput["resource"]?["workItemId"]?.ToObject<int?>() ?? jsonInput["resource"]?["id"]?.ToObject<int?>();

        // resource.workItemId is preferred and resource.id is the fallback; an id that is absent,
        // not an integer or below 1 stops processing here.
        if (!workItemId.HasValue || workItemId.Value < 1)
        {
            return $"No work item id. No action.";
        }

        // The scope is disposed when the method returns, and the lookup query runs inside its
        // transaction.
        using var connectionScope = MimerexContext.GetConnectionScope();
        
        // Load ticket
        var query = @"SELECT liHdTicketId FROM tHdTicketCust WHERE ExtAppTicketId = @workItemId";
        // ExtAppTicketId is compared as text, so the id is passed as a string; when no row
        // matches, QueryFirstOrDefaultAsync<int> yields 0, and that value goes to Ticket.GetById.
        int ticketId = await connectionScope.Connection.QueryFirstOrDefaultAsync<int>(query, new { workItemId = workItemId.ToString() }, connectionScope.Transaction);

        tHdTicket ticket = Mimerex.API.SD.Ticket.GetById(ticketId);
        if (ticket == null)
        {
            return $"No Mimerex ticket found for work item {workItemId}. No action.";
        }

        // Resolve settings (ticket overrides section)
        string settingsJson = LoadSettingsJson(ticketId, ticket.liHdTicketHdSectionId);
        // Both the ticket column and the section column were empty or missing.
        if (string.IsNullOrWhiteSpace(settingsJson))
        {
            return "DevOps connector settings not found. No action.";
        }

        // ConnectorType must equal AzureDevOps, ignoring case; settings text that is not valid
        // JSON also ends here.
        if (!IsDevOpsConnector(settingsJson))
        {
            return "Settings are not for AzureDevOps connector. No action.";
        }

        // Parse settings
        var settings = JsonConvert.DeserializeObject<DevOpsSettingsModel>(settingsJson) ?? new DevOpsSettingsModel();

        // Handle state change or new comment
        if (string.Equals(eventType, "workitem.updated", StringComparison.OrdinalIgnoreCase))
        {
            // The state change needs only the payload and settings, so it runs synchronously.
            return ProcessStatusChange(jsonInput, ticketId, settings);
        }
        else if (string.Equals(eventType, "workitem.commented", StringComparison.OrdinalIgnoreCase))
        {
            return await ProcessNewComment(jsonInput, ticketId, ticket, settings);
        }

        // Both accepted event types are dispatched above, so this return is only a fallback.
        return "Unhandled event after processing. No action.";
    }

    private async Task<string> ProcessNewComment(JObject jsonInput, int ticketId, tHdTicket ticket, DevOpsSettingsModel settings)
    {
        // These two checks throw rather than return a message, so the exception reaches the caller
        // of ProcessWebhookData.
        if (string.IsNullOrWhiteSpace(settings.AccessToken))
        {
            throw new Exception("Access token is not set.");
        }
        if (string.IsNullOrWhiteSpace(settings.Url))
        {
            throw new Exception("Azure DevOps URL is not set.");
        }

        // New comment text (HTML)
        string? commentText = jsonInput["detailedMessage"]?["html"]?.ToString();

        // If activity was created by the DevOps service, don't create new comment (Avoid endless loop)
        string? activityChangedByValue = jsonInput["resource"]?["fields"]?["System.ChangedBy"]?.ToString();
        try
        {
            // The email lookup is cached per token id. The match is a case-insensitive substring
            // test, so a ChangedBy value that wraps the email in a display name still counts as
            // the integration account.
            string integrationAccountEmail = GetIntegrationAccountEmail(ticket.liHdTicketHdSectionId, settings.AccessToken, settings.Url);
            if (activityChangedByValue?.Contains(integrationAccountEmail, StringComparison.OrdinalIgnoreCase) == true)
            {
                // An empty result is also what success returns, so an echoed comment reads the
                // same as a handled one.
                return "";
            }
        }
        catch (Exception ex)
        {
            // Any failure while resolving the email, such as no PAT, an HTTP error or a profile
            // without an email, stops the import and reports the message.
            return "Webhook cannot be processed. Error: " + ex.Message;
        }

        // Create Mimerex comment
        if (string.IsNullOrWhiteSpace(commentText))
        {
            return "No comment text found. No action.";
        }

        // Mentions are flattened before image handling, so the image regex sees the simplified
        // HTML.
        commentText = StripUserMentions(commentText);

        // process img (process only img with valid url that starts with http:// or https://, skip base64 and avoid duplicity)
        var (attachments, commentTextWithCid) = await GetAttachmentsFromComment(commentText, settings);
        // From here the HTML points to the downloaded attachments through cid placeholders instead
        // of DevOps URLs.
        commentText = commentTextWithCid;

        // Create
        var act = Mimerex.API.SD.Act.Create(ticketId, "Comment from Azure DevOps", new HtmlTextModel(commentText, attachments), Person.GetSystem().iPersonId, null, API.Common.Model.Database.tActKind.ActKind.InfoMessageAdd, new API.SD.Model.ActCreateSettings { CallCustomApps = false, IgnoreRights = true });

        // The activity above is created as the system person, with rights ignored and
        // CallCustomApps switched off; the notification is sent for its new id.
        notificationService.NotifyOnMessageSent(act.iActId, 0);

        return string.Empty;
    }

    /// <summary>
    /// Reads resource.fields.System.State.newValue and maps it through StatusMap. For example, with
    /// StatusMap {"Done": "Resolved"} and a new value of Done, the Mimerex state named Resolved is
    /// looked up for this ticket and applied as the system person, ignoring rights and required
    /// columns.
    /// </summary>
    private static string ProcessStatusChange(JObject jsonInput, int ticketId, DevOpsSettingsModel settings)
    {
        string? newStateValue = jsonInput["resource"]?["fields"]?["System.State"]?["newValue"]?.ToString();

        if (string.IsNullOrWhiteSpace(newStateValue))
        {
            return "No System.State change detected. No action.";
        }

        // A settings object without StatusMap means no DevOps state is synced.
        if (settings?.StatusMap == null)
        {
            return "Skipping transition. No transitions set in StatusMap.";
        }

        if (!settings.StatusMap.ContainsKey(newStateValue))
        {
            return $"No transition found in StatusMap for '{newStateValue}'";
        }

        var newStateFromMap = settings.StatusMap[newStateValue];

        // The ticket id is passed to the name lookup, so the state is resolved in that ticket's
        // context; an unknown name gives null.
        int? mimerexNewStateId = API.SD.TicketState.GetByName(newStateFromMap, ticketId)?.id;

        if (mimerexNewStateId == null)
        {
            return $"Status '{newStateFromMap}' not found.";
        }

        API.SD.Ticket.ChangeState(ticketId, mimerexNewStateId.Value, Person.GetSystem().iPersonId, new API.SD.Model.ChangeTicketStateSettingsModel() { IgnoreRights = true, IgnoreRequiredColumns = true });

        return string.Empty;
    }

    private static string StripUserMentions(string html)
    {
        // Replaces <a ... data-vss-mention ...>@<span>Name</span></a> with @ Name
        var mentionAnchorRegex = new Regex("<a[^>]+data-vss-mention=[^>]*>@?(?<name>[^<]*)</a>", RegexOptions.IgnoreCase);
        return mentionAnchorRegex.Replace(html, m => "@" + m.Groups["name"].Value.Trim());
    }

    /// <summary>
    /// Any parse error counts as not a DevOps connector rather than an error.
    /// </summary>
    private static bool IsDevOpsConnector(string json)
    {
        try
        {
            JObject obj = JObject.Parse(json);
            string? connectorType = obj["ConnectorType"]?.ToString();
            return string.Equals(connectorType, "AzureDevOps", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The section value is returned as is, possibly null or empty, and the caller treats that as
    /// not configured.
    /// </summary>
    private static string LoadSettingsJson(int ticketId, int serviceId)
    {
        CultureInfo culture = CultureInfo.GetCultureInfo(1029); // cs-CZ
        string timeZone = DbProperty.DefaultTimeZone;

        // Ticket-level settings are preferred
        string? ticketValue = CustomColumn.GetValue("tHdTicketCust", SettingsColumnNameOnTicket, ticketId, culture, timeZone, false, true, false, true);
        if (!string.IsNullOrWhiteSpace(ticketValue))
        {
            return ticketValue!;
        }

        // Fall back to service/section-level settings
        string? serviceValue = CustomColumn.GetValue("tHdSectionCust", SettingsColumnNameOnSection, serviceId, culture, timeZone, false, true, false, true);
        return serviceValue!;
    }

    /// <summary>
    /// Returns the attachment list and the rewritten HTML. The unchanged HTML with no attachments
    /// comes back when the comment is blank, no token id is set, the PAT cannot be resolved, or no
    /// img tag is found.
    /// </summary>
    private async Task<(IEnumerable<IAttachment>, string)> GetAttachmentsFromComment(string comment, DevOpsSettingsModel settings)
    {
        if (string.IsNullOrWhiteSpace(comment))
        {
            return (Array.Empty<IAttachment>(), comment);
        }

        // Get DevOps PAT (Personal Access Token)
        var token = settings.AccessToken;
        if (string.IsNullOrWhiteSpace(token))
        {
            return (Array.Empty<IAttachment>(), comment);
        }

        // settings.AccessToken is a token id, not the secret itself; the PAT is read through the
        // repository.
        string pat = propertyRepository.GetDevOpsIntegrationToken(token);
        if (string.IsNullOrWhiteSpace(pat))
        {
            return (Array.Empty<IAttachment>(), comment);
        }

        // Captures the src value of each img tag, whether it is in single or double quotes.
        var imgRegex = new Regex("<img\\s+[^>]*?src=[\"'](?<src>[^\"'>]+)[\"'][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        var collection = imgRegex.Matches(comment!);
        if (collection.Count == 0)
        {
            return (Array.Empty<IAttachment>(), comment);
        }

        // All three collections compare URLs ignoring case, so two src values that differ only in
        // case are downloaded once.
        var uniqueUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var attachments = new List<IAttachment>();
        var urlToCid = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);

        // A src is downloaded only if it is not a data URI, is an absolute http or https URL, has
        // the same scheme, host and port as settings.Url, and is its first occurrence.
        foreach (Match match in collection)
        {
            var url = match.Groups["src"].Value.Trim();

            // Skip empty or data-uri
            if (string.IsNullOrWhiteSpace(url) || url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // We only support absolute http/https URLs
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Only download images hosted on the configured Azure DevOps instance
            if (!IsDevOpsHost(url, settings.Url))
            {
                continue;
            }

            // Deduplicate
            if (!uniqueUrls.Add(url))
            {
                continue;
            }

            // A failed download leaves that img pointing at its original URL.
            try
            {
                var attachment = await DownloadImageAsAttachment(url, pat);
                if (attachment is not null)
                {
                    attachments.Add(attachment);
                    // The attachment's UniqueName is the cid written back into the HTML.
                    urlToCid[url] = attachment.UniqueName;
                }
            }
            catch
            {
                // ignore
            }
        }

        // rewrite the note to use images from attachments
        if (urlToCid.Count > 0)
        {
            // The second pass uses the same regex and map, so every img with a downloaded URL is
            // rewritten, including repeats of the same URL.
            comment = imgRegex.Replace(comment!, (match) =>
            {
                var url = match.Groups["src"].Value.Trim();
                if (!urlToCid.TryGetValue(url, out var cid))
                {
                    return match.Value;
                }

                return ReplaceSrcValue(match.Value, cid);
            });
        }

        return (attachments, comment);
    }

    /// <summary>
    /// For example, an https image on the same host as an https settings URL, both on the default
    /// port 443, matches. The same host over http fails, because scheme and port both differ.
    /// </summary>
    private static bool IsDevOpsHost(string url, string? devOpsUrl)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var target) ||
            !Uri.TryCreate(devOpsUrl, UriKind.Absolute, out var devOps))
        {
            return false;
        }

        return string.Equals(target.Scheme, devOps.Scheme, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(target.Host, devOps.Host, StringComparison.OrdinalIgnoreCase) &&
               target.Port == devOps.Port;
    }

    /// <summary>
    /// Only the first src= in the tag is replaced, because the count is 1. For example, &lt;img
    /// src="a.png" alt="x"&gt; becomes &lt;img src="[$cid:GUID$]" alt="x"&gt;, and the quote style
    /// is kept.
    /// </summary>
    private static string ReplaceSrcValue(string imgTag, Guid cid)
    {
        var regexSrc = new Regex("(src=)([\"'])([^\"']+?)([\"'])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        return regexSrc.Replace(imgTag, m =>
        {
            // 1 -> 'src='
            // 2 -> opening quote ' or "
            // 3 -> old URL (does not need to be, we completely rewrite)
            // 4 -> closing quote
            return $"{m.Groups[1].Value}{m.Groups[2].Value}[$cid:{cid}$]{m.Groups[4].Value}";
        }, 1);
    }

    private async Task<IAttachment?> DownloadImageAsAttachment(string url, string personalAccessToken)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, url);

        try
        {
            if (!string.IsNullOrEmpty(personalAccessToken))
            {
                // Basic auth with an empty user name and the PAT as password, encoded as base64 of
                // ":" followed by the PAT.
                var raw = Convert.ToBase64String(Encoding.ASCII.GetBytes($":{personalAccessToken}"));
                req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", raw);
            }

            using var client = httpClientFactory.CreateClient();

            HttpResponseMessage? response;
            try
            {
                response = await client.SendAsync(req);
            }
            catch
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            // Get content type: image/png, image/jpeg, image/gif, image/svg+xml
            string? mediaType = response.Content.Headers.ContentType?.MediaType;
            // Checking the content type keeps HTML error or sign-in pages that return 200 from
            // being stored as images.
            if (string.IsNullOrWhiteSpace(mediaType) || !mediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            byte[] data;
            try
            {
                data = await response.Content.ReadAsByteArrayAsync();
            }
            catch
            {
                return null;
            }

            if (data.Length == 0)
            {
                return null;
            }

            // The original URL only names the file; the content comes from the response.
            string fileName = BuildFileName(url, mediaType);

            return new Models.Common.Attachment
            {
                ContentBytes = Convert.ToBase64String(data),
                Name = fileName,
                ContentType = mediaType,
                UniqueName = Guid.NewGuid()
            };
        }
        finally
        {
            req?.Dispose();
        }
    }

    /// <summary>
    /// Takes the last path segment and adds an extension from the content type when the segment has
    /// none. For example, a path ending in /abc with image/png gives abc.png, and with
    /// image/svg+xml the letters and digits of svg+xml give abc.svgxml. Any exception yields image.
    /// </summary>
    private static string BuildFileName(string url, string? contentType)
    {
        try
        {
            var uri = new Uri(url);
            
            var file = uri.Segments.LastOrDefault() ?? "image";
            file = file.TrimEnd('/');

            // A URL whose path is just / gives the segment /, which trims to empty and becomes
            // image.
            if (string.IsNullOrWhiteSpace(file))
            {
                file = "image";
            }

            // remove query
            var questionIndex = file.IndexOf('?');
            if (questionIndex >= 0)
            {
                file = file.Substring(0, questionIndex);
            }

            // if no extension, derive it from content type
            if (!file.Contains('.') && !string.IsNullOrWhiteSpace(contentType) && contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                string ext = contentType.Substring("image/".Length).Trim();
                ext = new string(ext.Where(char.IsLetterOrDigit).ToArray());
                if (!string.IsNullOrWhiteSpace(ext))
                {
                    file = file + "." + ext;
                }
            }

            return file;
        }
        catch
        {
            return "image";
        }
    }

    /// <summary>
    /// Keyed by token id in the DevOpsIntegrationKeys dictionary for 10 minutes, so different
    /// settings sharing a token id share one cached email. The factory waits synchronously on the
    /// fetch, and its exceptions propagate to ProcessNewComment.
    /// </summary>
    private string GetIntegrationAccountEmail(int serviceId, string tokenId, string projectUrl)
    {
        // cache for 10 minutes per token ID
        return CacheUtil.GetOrCreateCachedDictionaryItem<string, string>("DevOpsIntegrationKeys", tokenId, tId =>
        {
            string baseUrl = GetOrganizationBaseUrl(projectUrl);
            return GetIntegrationAccountEmailFetch(tId, baseUrl).Result;
        }, TimeSpan.FromMinutes(10));
    }

    private static string GetOrganizationBaseUrl(string projectUrl)
    {
        var uri = new Uri(projectUrl);

        // Segments: "/{organization}/{project}/_apis/projects"
        // First non-empty segment is usually the org
        string? org = uri.Segments
            .Select(s => s.Trim('/'))
            .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));

        if (string.IsNullOrWhiteSpace(org))
        {
            throw new Exception($"Could not determine Azure DevOps organization from URL '{projectUrl}'.");
        }

        return $"{uri.Scheme}://{uri.Host}/{org}";
    }

    /// <summary>
    /// Calls the organization's connectionData endpoint with the PAT and returns the authenticated
    /// user's Account property. A missing token, a transport error, a non-success status or a
    /// missing email all throw.
    /// </summary>
    private async Task<string> GetIntegrationAccountEmailFetch(string tokenId, string baseUrl)
    {
        var personalAccessToken = propertyRepository.GetDevOpsIntegrationToken(tokenId);

        if (string.IsNullOrWhiteSpace(personalAccessToken))
        {
            throw new Exception("Azure DevOps integration token not configured.");
        }

        var raw = Convert.ToBase64String(Encoding.ASCII.GetBytes($":{personalAccessToken}"));
        using var req = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}/_apis/connectionData?api-version=7.1-preview.1");
        req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", raw);

        using var client = httpClientFactory.CreateClient();

        string bodyText;
        HttpResponseMessage? response;
        try
        {
            response = await client.SendAsync(req);
            bodyText = await response.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            throw new Exception($"Could not call Azure DevOps profile API. Error: {ex.Message}");
        }

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"Could not get Azure DevOps profile. HTTP {(int)response.StatusCode}. Body: {bodyText}");
        }

        try
        {
            var jObject = JsonConvert.DeserializeObject<JObject>(bodyText);
            // Bracket notation is needed because the property name starts with '$'.
            var emailToken = jObject?.SelectToken("authenticatedUser.properties.Account['$value']");
            string email = emailToken?.Value<string>() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(email))
            {
                // This exception is caught just below and rewrapped, so the caller sees "Failed to
                // parse Azure DevOps profile response. Error: Profile email field missing in
                // response."
                throw new Exception("Profile email field missing in response.");
            }

            return email;
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to parse Azure DevOps profile response. Error: {ex.Message}");
        }
    }
}
