/*
 * Handles Azure DevOps service-hook webhooks and applies them to the matching Mimerex ticket.
 * ProcessWebhookData parses the payload, accepts only workitem.updated and workitem.commented, and
 * finds the ticket whose ExtAppTicketId equals the work item id. It loads connector settings JSON
 * from the ticket's custom column, falling back to the section's, and requires ConnectorType
 * AzureDevOps. Updates map the new DevOps state through StatusMap to a ticket state change.
 * Comments become a system comment act, with DevOps-hosted images downloaded as attachments. Every
 * path returns a string: empty when an action was taken, otherwise a message saying why nothing
 * happened.
 */
using Mimerex.API;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.HD;
using Mimerex.API.Common.Model.IAM;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Service;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Context.DB;
using Dapper;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Models.Connectors;
using Mimerex.RestApi.Models.Connectors.AzureDevOps;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.IAM;
using Mimerex.RestApi.Repositories.SD;
using Mimerex.RestApi.Services.Common.Implementation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace Mimerex.RestApi.Services.SD.Implementation;

public class AzureDevOpsService : BaseService, IAzureDevOpsService
{
    private readonly INotificationService notificationService;
    private readonly IPropertyRepository propertyRepository;

    /// <summary>
    /// One HttpClient is shared by every instance for image downloads and profile lookups.
    /// Authorization is set on each HttpRequestMessage rather than on the client, so requests made
    /// with different tokens never share a header.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();
    /// <summary>
    /// Custom column read first on tHdTicketCust. When it is blank, the section-level column below
    /// is read from tHdSectionCust.
    /// </summary>
    private const string SettingsColumnNameOnTicket = "ExtAppSettingsPerTicket";
    private const string SettingsColumnNameOnSection = "ExtAppSettings";

    public AzureDevOpsService(INotificationService notificationService, IPropertyRepository propertyRepository)
    {
        this.notificationService = notificationService;
        this.propertyRepository = propertyRepository;
    }

    /// <summary>
    /// Invalid JSON, a missing or unsupported eventType, a missing work item id, an unknown ticket
    /// and absent or foreign settings each return a message and do no work. Only after all of these
    /// checks pass does the call dispatch to the status or comment handler.
    /// </summary>
    public async Task<string> ProcessWebhookData(string content)
    {
        JObject jsonInput;
        try
        {
            jsonInput = JObject.Parse(content);
        }
        catch
        {
            return "Invalid webhook data. No action";
        }

        if (jsonInput == null)
        {
            return "Invalid webhook data. No action";
        }

        // eventType: "workitem.updated", "workitem.commented", etc.
        var eventType = jsonInput["eventType"]?.ToString();
        if (string.IsNullOrWhiteSpace(eventType))
        {
            return "Missing eventType. No action.";
        }

        // We handle workitem.updated (change) and workitem.commented (new comment)
        if (!string.Equals(eventType, "workitem.updated", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(eventType, "workitem.commented", StringComparison.OrdinalIgnoreCase))
        {
            return $"Unsupported eventType '{eventType}'. No action.";
        }

        // Determine work item id (resource.workItemId or resource.id, per Service Hooks models)
        int? workItemId = jsonInput["resource"]?["workItemId"]?.ToObject<int?>()
                          ?? jsonInput["resource"]?["id"]?.ToObject<int?>();

        // Null, zero and negative ids are all rejected here.
        if (workItemId is null or < 1)
        {
            return "No work item id. No action.";
        }

        // Find Mimerex ticket by references between Ticket and Integration Setting
        using var scope = MimerexContext.GetConnectionScope();
        // ExtAppTicketId is compared as text, so the id is passed as a string. When no row
        // matches, Dapper yields the default 0, and that 0 is what gets passed to GetById.
        int ticketId = await scope.Connection.QueryFirstOrDefaultAsync<int>(
            @"SELECT liHdTicketId FROM tHdTicketCust WHERE ExtAppTicketId = @workItemId",
            new { workItemId = workItemId.ToString() }, scope.Transaction, commandTimeout: null);

        var ticket = Mimerex.API.SD.Ticket.GetById(ticketId);
        if (ticket == null)
        {
            return $"No Mimerex ticket found for work item {workItemId}. No action.";
        }

        // Load settings: first from the ticket, then fallback to the section
        string json = LoadSettingsJson(ticketId, ticket.liHdTicketHdSectionId);

        if (string.IsNullOrWhiteSpace(json))
        {
            return "DevOps connector settings not found. No action.";
        }

        // Checked on the raw JSON before deserializing, so settings written for another connector
        // type in the same column are not read as DevOps settings.
        if (!IsDevOpsConnector(json))
        {
            return "Settings are not for AzureDevOps connector. No action.";
        }

        // A null deserialization result is replaced by an empty model, so the handlers below
        // always receive an object, though its properties may be null.
        var settings = JsonConvert.DeserializeObject<DevOpsSettingsModel>(json) ?? new DevOpsSettingsModel();

        if (string.Equals(eventType, "workitem.updated", StringComparison.OrdinalIgnoreCase))
        {
            return ProcessStatusChange(jsonInput, ticketId, settings);
        }

        if (string.Equals(eventType, "workitem.commented", StringComparison.OrdinalIgnoreCase))
        {
            return await ProcessNewComment(jsonInput, ticketId, ticket, settings);
        }

        return "Unhandled event after processing. No action.";
    }

    /// <summary>
    /// Comments whose System.ChangedBy contains the email of the account behind the configured
    /// token are ignored and return empty. A missing AccessToken or a failed profile lookup is
    /// caught and returned as an error message before any act is created.
    /// </summary>
    private async Task<string> ProcessNewComment(JObject jsonInput, int ticketId, tHdTicket ticket, DevOpsSettingsModel settings)
    {
        // detailedMessage.html contains the raw comment in HTML as posted to Azure DevOps
        string html = jsonInput["detailedMessage"]?["html"]?.ToString();
        string changedBy = jsonInput["resource"]?["fields"]?["System.ChangedBy"]?.ToString();
        try
        {
            string integrationAccountEmail = GetIntegrationAccountEmail(ticket.liHdTicketHdSectionId, settings.AccessToken ?? throw new Exception("Access token is not set."));
            // Containment is used rather than equality, so the email matches wherever it appears
            // inside the ChangedBy value, in any letter case.
            if (changedBy?.Contains(integrationAccountEmail, StringComparison.OrdinalIgnoreCase) == true)
            {
                return string.Empty;
            }
        }
        catch (Exception ex)
        {
            return $"Webhook cannot be processed. Error: {ex.Message}";
        }

        if (string.IsNullOrWhiteSpace(html))
        {
            return "No comment text found. No action.";
        }

        // Mention anchors are flattened first. The image pass then sees only the remaining markup,
        // and receives the text that ends up in the act.
        html = StripUserMentions(html);
        (var attachments, html) = await GetAttachmentsFromComment(html, settings);

        // The act is created as the system person with rights ignored and custom apps not called.
        // Its HTML carries the [$cid:...$] placeholders that link to the attachments list passed
        // alongside it.
        tAct act = API.SD.Act.Create(
            ticketId,
            "Comment from Azure DevOps",
            new HtmlTextModel(html, attachments),
            Mimerex.API.Common.Person.GetSystem().iPersonId,
            null,
            Mimerex.API.Common.Model.Database.tActKind.ActKind.Comment,
            new ActCreateSettings
            {
                CallCustomApps = false,
                IgnoreRights = true
            });

        // Notification is sent only after the act exists, because it needs the new act id.
        notificationService.NotifyOnMessageSent(act.iActId, 0);

        return string.Empty;
    }

    /// <summary>
    /// StatusMap keys are DevOps state names and its values are Mimerex state names. For example,
    /// newValue "Resolved" with map {"Resolved": "Closed"} looks up the state "Closed" for this
    /// ticket and changes to it as the system person, ignoring rights and required columns. A
    /// payload without a System.State change, a missing map, an unmapped state or an unknown target
    /// state each return a message.
    /// </summary>
    private static string ProcessStatusChange(JObject jsonInput, int ticketId, DevOpsSettingsModel settings)
    {
        // For changes, expect System.State with newValue and also oldValue if needed for mapping.
        // Typical payload: resource.fields.["System.State"].newValue
        string newState = jsonInput["resource"]?["fields"]?["System.State"]?["newValue"]?.ToString();

        if (string.IsNullOrWhiteSpace(newState))
        {
            return "No System.State change detected. No action.";
        }

        if (settings?.StatusMap == null) { return "Skipping transition. No transitions set in StatusMap."; }
        if (!settings.StatusMap.ContainsKey(newState))
        {
            return $"No transition found in StatusMap for '{newState}'";
        }

        string targetStateName = settings.StatusMap[newState];
        // The state name is resolved in the context of this ticket, so the same name can give
        // different ids for different tickets.
        int? ticketStateId = Mimerex.API.SD.TicketState.GetByName(targetStateName, ticketId)?.id;
        if (!ticketStateId.HasValue)
        {
            return $"Status '{targetStateName}' not found.";
        }

        Mimerex.API.SD.Ticket.ChangeState(ticketId, ticketStateId.Value, Mimerex.API.Common.Person.GetSystem().iPersonId,
            new ChangeTicketStateSettingsModel()
            {
                IgnoreRights = true,
                IgnoreRequiredColumns = true
            });

        return string.Empty;
    }

    private static string StripUserMentions(string html)
    {
        // For example, an anchor carrying data-vss-mention whose text is "@Jane Doe" becomes plain
        // "@Jane Doe". The optional @ in the pattern is consumed, so the rebuilt text never gets a
        // doubled @.
        var mentionAnchorRegex = new Regex(@"<a[^>]+data-vss-mention=[^>]*>@?(?<name>[^<]*)</a>",
                     RegexOptions.IgnoreCase);
        return mentionAnchorRegex.Replace(html, m => "@" + m.Groups["name"].Value.Trim());
    }

    /// <summary>
    /// Unparsable JSON and any ConnectorType other than AzureDevOps (in any letter case) both give
    /// false.
    /// </summary>
    private static bool IsDevOpsConnector(string json)
    {
        try
        {
            var jo = JObject.Parse(json);
            var type = jo["ConnectorType"]?.ToString();
            return string.Equals(type, "AzureDevOps", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Values are read with the fixed LcID_CS culture and the default time zone. The ticket value
    /// wins whenever it is non-blank. The section value, looked up by the ticket's section id, is
    /// returned as is and may itself be blank.
    /// </summary>
    private static string LoadSettingsJson(int ticketId, int serviceId)
    {
        CultureInfo userCulture = CultureInfo.GetCultureInfo(Mimerex.RestApi.Models.Common.BaseConstants.LcID_CS);
        string timeZone = Mimerex.API.Common.DbProperty.DefaultTimeZone;       // no impersonation
     
        // ticket-level first
        string settingsOnTicket = Mimerex.API.Common.CustomColumn.GetValue("tHdTicketCust", SettingsColumnNameOnTicket, ticketId, userCulture, timeZone, false, true, false, true);
        if (!string.IsNullOrWhiteSpace(settingsOnTicket))
        {
            return settingsOnTicket;
        }

        // fallback: SECTION-level
        string settingsOnSection = Mimerex.API.Common.CustomColumn.GetValue("tHdSectionCust", SettingsColumnNameOnSection, serviceId, userCulture, timeZone, false, true, false, true);

        return settingsOnSection;
    }
    /// <summary>
    /// The comment is returned unchanged with no attachments when it is blank, when no token id is
    /// set, when no token resolves, or when it has no img tags. Otherwise each img src on the
    /// configured DevOps host is downloaded once. Every src whose download succeeded is then
    /// rewritten to a [$cid:guid$] placeholder, where the guid is the attachment's UniqueName.
    /// </summary>
    private async Task<(IEnumerable<IAttachment> Attachments, string Content)> GetAttachmentsFromComment(string comment, DevOpsSettingsModel settings)
    {
        if (string.IsNullOrWhiteSpace(comment))
        {
            return (Array.Empty<IAttachment>(), comment);
        }
        string? tokenId = settings.AccessToken;
        if (string.IsNullOrWhiteSpace(tokenId))
        {
            return (Array.Empty<IAttachment>(), comment);
        }

        string? personalAccessToken = propertyRepository.GetDevOpsIntegrationToken(tokenId);
        if (string.IsNullOrWhiteSpace(personalAccessToken))
        {
            return (Array.Empty<IAttachment>(), comment);
        }

        var imgRegex = new Regex(
            @"<img\s+[^>]*?src=[""'](?<src>[^""'>]+)[""'][^>]*?>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        MatchCollection matches = imgRegex.Matches(comment);
        if (matches.Count == 0)
        {
            return (Array.Empty<IAttachment>(), comment);
        }

        var uniqueUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var attachments = new List<IAttachment>();

        var urlToCid = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);

        foreach (Match match in matches)
        {
            string url = match.Groups["src"].Value.Trim();
            // Inline data: images already carry their bytes and are left in the HTML untouched.
            if (string.IsNullOrWhiteSpace(url) || url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            // Only attempt to pull absolute uri of the configured DevOps instance
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? imageUri)
                || !Uri.TryCreate(settings.Url, UriKind.Absolute, out Uri? devOpsUri)
                || !string.Equals(imageUri.Scheme, devOpsUri.Scheme, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(imageUri.Host, devOpsUri.Host, StringComparison.OrdinalIgnoreCase)
                || imageUri.Port != devOpsUri.Port)
            {
                continue;
            }
            // uniqueness of url
            if (!uniqueUrls.Add(url))
            {
                continue;
            }

            // A failed download is swallowed. That image keeps its original src and the remaining
            // images still get processed.
            try
            {
                IAttachment? attachment = await DownloadImageAsAttachment(url, personalAccessToken);
                if (attachment != null)
                {
                    attachments.Add(attachment);
                    // map exact original URL -> cid, so we can replace the whole src attribute later
                    urlToCid[url] = attachment.UniqueName;
                }
            }
            catch
            {
            }
        }

        if (urlToCid.Count > 0)
        {
            // The same regex runs again over the whole comment. Every occurrence of a downloaded
            // URL, including repeats, maps to the same cid. Tags whose URL is not in the map are
            // returned unchanged.
            comment = imgRegex.Replace(comment, match =>
            {
                string originalSrc = match.Groups["src"].Value.Trim();

                if (!urlToCid.TryGetValue(originalSrc, out Guid cid))
                {
                    return match.Value;
                }

                // replace only the src value inside this <img ...> tag
                return ReplaceSrcValue(match.Value, cid);
            });
        }
        return (attachments, comment);
    }
    private static string ReplaceSrcValue(string imgTag, Guid cid)
    {
        // captures:
        // 1: src=
        // 2: opening quote (' or ")
        // 3: src value (non-greedy)
        // 4: closing quote
        var regex = new Regex(
            @"(src=)([""'])([^""']+?)([""'])",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // preserve the quote style exactly (match.Groups[2] is the opening quote)
        return regex.Replace(imgTag, m => $"{m.Groups[1].Value}{m.Groups[2].Value}[$cid:{cid}$]{m.Groups[4].Value}", 1);
    }

    private async Task<IAttachment?> DownloadImageAsAttachment(string url, string personalAccessToken)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, url);

        try
        {
            string basic = Convert.ToBase64String(Encoding.ASCII.GetBytes(":" + personalAccessToken));
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", basic);

            HttpResponseMessage resp;
            try
            {
                resp = await client.SendAsync(req);
            }
            catch
            {
                return null;
            }

            if (!resp.IsSuccessStatusCode)
            {
                return null;
            }

            string? contentType = resp.Content.Headers.ContentType?.MediaType;
            if (string.IsNullOrWhiteSpace(contentType) || !contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            byte[] bytes;
            try
            {
                bytes = await resp.Content.ReadAsByteArrayAsync();
            }
            catch
            {
                return null;
            }

            if (bytes.Length == 0)
            {
                return null;
            }

            string name = BuildFileName(url, contentType);

            return new Mimerex.RestApi.Models.Common.Attachment
            {
                ContentBytes = Convert.ToBase64String(bytes),
                Name = name,
                ContentType = contentType,
                UniqueName = Guid.NewGuid()
            };
        }
        finally { }
    }

    /// <summary>
    /// The name comes from the last path segment. An extension taken from the content type is added
    /// when the segment has no dot. For example, .../attachments/1234 with image/png gives
    /// "1234.png", and image/svg+xml gives "1234.svgxml" because only letters and digits are kept.
    /// A root URL leaves an empty segment, which becomes "image", and any exception also yields
    /// "image".
    /// </summary>
    private static string BuildFileName(string url, string contentType)
    {
        try
        {
            var uri = new Uri(url);
            string candidate = uri.Segments.LastOrDefault() ?? "image";
            candidate = candidate.TrimEnd('/');

            if (string.IsNullOrWhiteSpace(candidate))
            {
                candidate = "image";
            }

            int q = candidate.IndexOf('?');
            if (q >= 0)
            {
                candidate = candidate[..q];
            }

            if (!candidate.Contains('.') && !string.IsNullOrWhiteSpace(contentType) && contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                string ext = contentType["image/".Length..].Trim();
                ext = new string(ext.Where(char.IsLetterOrDigit).ToArray());
                if (!string.IsNullOrWhiteSpace(ext))
                {
                    candidate = candidate + "." + ext;
                }
            }

            return candidate;
        }
        catch
        {
            return "image";
        }
    }

    /// <summary>
    /// Results are cached per token id in the DevOpsIntegrationKeys dictionary for 10 minutes.
    /// Repeated comments therefore skip the profile call, and exceptions from the fetch reach the
    /// caller.
    /// </summary>
    private string GetIntegrationAccountEmail(int serviceId, string tokenId)
    {
        return CacheUtil.GetOrCreateCachedDictionaryItem("DevOpsIntegrationKeys", tokenId, (a) =>
        {
            return GetIntegrationAccountEmailFetch(a).Result;

        }, TimeSpan.FromMinutes(10), CacheUtil.SpecialCacheFlags.None);
    }
    /// <summary>
    /// Resolves the token id to a personal access token, calls the profile "me" endpoint on the
    /// fixed vssps origin and returns its emailAddress. Each failure is raised as an Exception
    /// whose message names the step and, for HTTP errors, includes the status code and the response
    /// body.
    /// </summary>
    private async Task<string> GetIntegrationAccountEmailFetch(string tokenId)
    {
        string? personalAccessToken = propertyRepository.GetDevOpsIntegrationToken(tokenId);
        if (string.IsNullOrWhiteSpace(personalAccessToken))
        {
            throw new Exception("Azure DevOps integration token not configured.");
        }

        // Vsaex/Profile API is on app.vssps.visualstudio.com
        string vsseOrigin = "https://app.vssps.visualstudio.com";

        string basic = Convert.ToBase64String(Encoding.ASCII.GetBytes(":" + personalAccessToken));
        using var req = new HttpRequestMessage(HttpMethod.Get, $"{vsseOrigin}/_apis/profile/profiles/me?api-version=7.1");

        req.Headers.Authorization = new AuthenticationHeaderValue("Basic", basic);

        HttpResponseMessage resp;
        string body;
        try
        {
            resp = await client.SendAsync(req);
            body = await resp.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            throw new Exception($"Could not call Azure DevOps profile API. Error: {ex.Message}");
        }

        if (!resp.IsSuccessStatusCode)
        {
            throw new Exception($"Could not get Azure DevOps profile. HTTP {(int)resp.StatusCode}. Body: {body}");
        }

        // Parse JSON: { "displayName": "...", "emailAddress": "..." }
        try
        {
            // The missing-email exception thrown here is caught below and wrapped, so its final
            // message reads "Failed to parse Azure DevOps profile response. Error: Profile email
            // field missing in response."
            var jo = JsonConvert.DeserializeObject<JObject>(body);
            string email = jo?["emailAddress"]?.ToString();
            if (string.IsNullOrWhiteSpace(email))
            {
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
