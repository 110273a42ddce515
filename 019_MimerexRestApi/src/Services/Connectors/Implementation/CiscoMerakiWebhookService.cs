/*
 * Turns a network-device alert webhook into a help-desk ticket. ProcessWebhookData parses the JSON
 * and checks its shared secret against a configured property. It then reads the target service and
 * requester ids from the payload and builds an HTML description. If the payload has a device
 * serial, FindNodeBySerial may supply a node to link. The ticket is created inside a transaction
 * under the system identity. The string result is the contract with the caller: null means the
 * secret did not match, empty means a ticket was created, and any other text says why nothing was
 * created.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service;
using Mimerex.Context;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Services.Common.Implementation;
using Dapper;
using Microsoft.Data.SqlClient;
using NLog;
using Newtonsoft.Json.Linq;

namespace Mimerex.RestApi.Services.Connectors.Implementation
{
    internal class CiscoMerakiWebhookService : BaseService, ICiscoMerakiWebhookService
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly ITenantLogService tenantLogService;
        private readonly IPropertyRepository propertyRepository;
        private readonly ICreateTicketService createTicketService;

        public CiscoMerakiWebhookService(ITenantLogService tenantLogService, IPropertyRepository propertyRepository, ICreateTicketService createTicketService)
        {
            this.tenantLogService = tenantLogService;
            this.propertyRepository = propertyRepository;
            this.createTicketService = createTicketService;
        }

        public async Task<string> ProcessWebhookData(string content)
        {
            JObject root;
            try
            {
                root = JObject.Parse(content);
            }
            catch
            {
                return "Invalid JSON payload.";
            }
            // A missing sharedSecret token yields null, which never equals the non-empty expected
            // secret checked below, so it ends in the null result.
            var sharedSecret = root.SelectToken("sharedSecret")?.ToString();
            var expectedSecret = propertyRepository.CiscoMerakiWebhookSharedSecret.Value;

            // An unset secret is reported before any comparison, so a tenant without a configured
            // secret creates no tickets.
            if (string.IsNullOrEmpty(expectedSecret))
            {
                Log.Warn("Cisco Meraki webhook: CiscoMeraki.WebhookSharedSecret is not configured.");
                tenantLogService.GetDiagnosticsLogger().Warn("Cisco Meraki webhook: CiscoMeraki.WebhookSharedSecret is not configured.");
                return "SharedSecret is not configured.";
            }

            // The comparison is ordinal, so case matters and culture is ignored: 'Abc' does not
            // match 'abc'.
            if (!string.Equals(sharedSecret, expectedSecret, StringComparison.Ordinal))
            {
                return null;
            }

            // The identity switches to system only after the secret has matched, so ticket
            // creation below runs as system.
            PersonPrincipal.SetSystemIdentity();
            var alertType = root.SelectToken("alertType")?.ToString();
            var alertLevel = root.SelectToken("alertLevel")?.ToString();
            var occurredAt = root.SelectToken("occurredAt")?.ToString();
            var organizationName = root.SelectToken("organizationName")?.ToString();
            var networkName = root.SelectToken("networkName")?.ToString();
            var deviceName = root.SelectToken("deviceName")?.ToString();
            var deviceSerial = root.SelectToken("deviceSerial")?.ToString();
            var deviceUrl = root.SelectToken("deviceUrl")?.ToString();
            // The service and requester ids come from the payload itself, as set in the sender's
            // webhook settings. A value of 0 counts the same as an absent one.
            int? mimerexServiceId = root.SelectToken("mimerexServiceId")?.Value<int?>();
            int? mimerexRequesterId = root.SelectToken("mimerexRequesterId")?.Value<int?>();
            if (mimerexServiceId is null or 0)
            {
                var message = "Cisco Meraki webhook: mimerexServiceId is not set in webhook settings.";
                Log.Warn(message);
                tenantLogService.GetDiagnosticsLogger().Warn(message);
                return message;
            }
            if (mimerexRequesterId is null or 0)
            {
                var message = "Cisco Meraki webhook: mimerexRequesterId is not set in webhook settings.";
                Log.Warn(message);
                tenantLogService.GetDiagnosticsLogger().Warn(message);
                return message;
            }

            // Build device name with clickable link on Meraki Dashboard
            var encodedDeviceName = WebUtility.HtmlEncode(deviceName);
            var deviceLink = !string.IsNullOrEmpty(deviceUrl)
                && Uri.TryCreate(deviceUrl, UriKind.Absolute, out var deviceUri)
                && (deviceUri.Scheme == Uri.UriSchemeHttp || deviceUri.Scheme == Uri.UriSchemeHttps)
                ? $"<a href=\"{WebUtility.HtmlEncode(deviceUrl)}\" target=\"_blank\">{encodedDeviceName}</a>"
                : encodedDeviceName;

            // String concatenation treats null as empty. For example, deviceName 'AP-1' and
            // alertType 'Down' give 'AP-1 - Down', and a missing deviceName gives ' - Down'.
            var ticketName = deviceName + " - " + alertType;
            var description =
                $"Organization: {WebUtility.HtmlEncode(organizationName)}<br/>" +
                $"Network: {WebUtility.HtmlEncode(networkName)}<br/>" +
                $"Device: {deviceLink}<br/>" +
                $"Alert: {WebUtility.HtmlEncode(alertType)}<br/>" +
                $"Level: {WebUtility.HtmlEncode(alertLevel)}<br/>" +
                $"Timestamp: {WebUtility.HtmlEncode(occurredAt)}";
            // The serial lookup runs before the transaction and on its own scope. No match, or a
            // lookup error, just leaves the ticket unlinked.
            var linkedObjects = new System.Collections.Generic.List<int>();
            if (!string.IsNullOrEmpty(deviceSerial))
            {
                var nodeId = await FindNodeBySerial(deviceSerial);
                if (nodeId.HasValue)
                {
                    linkedObjects.Add(nodeId.Value);
                }
            }

            // An exception from creation or commit becomes the returned message. The full
            // exception goes to the class log, and only its message goes to the tenant diagnostics
            // log.
            try
            {
                using var scope = MimerexContext.GetConnectionScope();
                scope.BeginTransaction();

                // Required columns and rights are bypassed, so the ticket is created from these
                // three fields. Requester data is loaded and notifications are sent.
                var newTicketModel = new NewTicketModel
                {
                    Ticket = new tHdTicket
                    {
                        sHdTicket = ticketName,
                        liHdTicketHdSectionId = mimerexServiceId.Value,
                        liHdTicketUserPersonId = mimerexRequesterId.Value
                    },
                    Description = new API.Common.Model.HtmlTextModel(description, null),
                    LoadRequesterData = true,
                    IgnoreRequiredColumns = true,
                    IgnoreRights = true,
                    SendNotification = true,
                    LinkedObjects = linkedObjects,
                };
                createTicketService.Create(newTicketModel);

                scope.CommitTransaction();
            }
            catch (Exception ex)
            {
                var message = "Cisco Meraki webhook: Error creating ticket: " + ex.Message;
                Log.Error(ex, "Cisco Meraki webhook: Error creating ticket.");
                tenantLogService.GetDiagnosticsLogger().Warn(message);
                return message;
            }

            // An empty string marks success, which keeps it distinct from the null returned for a
            // rejected secret.
            return string.Empty;
        }

        /// <summary>
        /// Matches the trimmed serial against the trimmed custom device id of nodes that are
        /// neither hidden nor discarded. If several nodes match, the lowest node id wins. A query
        /// error is logged and treated as no match.
        /// </summary>
        private static async Task<int?> FindNodeBySerial(string serial)
        {
            const string sql =
                "select top 1 n.intNodeId\r\n" +
                "                  from tblNode n\r\n" +
                "                      join NodeCust nc on nc.NodeId = n.intNodeId\r\n" +
                "                  where n.IsHidden = 0 and n.IsDiscarded = 0\r\n" +
                "                      and ltrim(rtrim(nc.CiscoMerakiDeviceId)) = @value\r\n" +
                "                  order by n.intNodeId asc";

            try
            {
                using var scope = MimerexContext.GetConnectionScope();
                // QueryFirstOrDefaultAsync with int? returns null when no row matches.
                return await scope.Connection.QueryFirstOrDefaultAsync<int?>(sql, new { value = serial.Trim() }, scope.Transaction);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Cisco Meraki webhook: Error finding node by serial {Serial}.", serial);
                return null;
            }
        }
    }
}
