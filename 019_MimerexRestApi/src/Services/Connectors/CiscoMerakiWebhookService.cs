/*
 * Turns an alert webhook body into a service-desk ticket. ProcessWebhookData parses the JSON,
 * checks the shared secret against configuration, switches to the system identity, and validates
 * the target ids. It then builds an HTML description and looks up a node by serial. It creates the
 * ticket in its own transaction and reports the outcome as its string result.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Context;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.Connectors.Interfaces;
using Dapper;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Services.Connectors
{
    /// <summary>
    /// Processes Cisco Meraki Dashboard alert webhook (https://developer.cisco.com/meraki/dashboard-api/api-webhooks/webhooks/).
    /// 
    /// The payload must carry the shared secret from global property CiscoMeraki.WebhookSharedSecret
    /// and the service and requester of the created ticket (mimerexServiceId, mimerexRequesterId).
    /// 
    /// Ticket name: "{deviceName} - {alertType}". Description holds organization, network,
    /// device (link to the device URL) and alert info.
    /// Device serial number is matched against node custom field CiscoMerakiDeviceId,
    /// found node is linked to the created ticket.
    /// </summary>
    internal class CiscoMerakiWebhookService : BaseService, ICiscoMerakiWebhookService
    {
        #region Public methods

        public CiscoMerakiWebhookService(ITenantLogService tenantLogService,
                                         IPropertyRepository propertyRepository,
                                         ICreateTicketService createTicketService)
        {
            this.tenantLogService = tenantLogService;
            this.propertyRepository = propertyRepository;
            this.createTicketService = createTicketService;
        }

        /// <summary>
        /// Returns an error text for bad JSON, a missing secret configuration, missing ids or a
        /// failed create. It returns null when the supplied secret does not match and string.Empty
        /// once the ticket has been created.
        /// </summary>
        public async Task<string> ProcessWebhookData(string content)
        {
            JObject data;
            try
            {
                data = JObject.Parse(content);
            }
            catch
            {
                string err = "Invalid JSON payload.";
                return err;
            }

            string sharedSecret = data.SelectToken("sharedSecret")?.ToString();
            string expectedSecret = propertyRepository.CiscoMerakiWebhookSharedSecret.Value;
            // With no secret configured every call is refused, and the warning goes to both the
            // class log and the tenant diagnostics log.
            if (string.IsNullOrEmpty(expectedSecret))
            {
                Log.Warn("Cisco Meraki webhook: CiscoMeraki.WebhookSharedSecret is not configured.");
                tenantLogService.GetDiagnosticsLogger().Warn("Cisco Meraki webhook: CiscoMeraki.WebhookSharedSecret is not configured.");

                string err = "SharedSecret is not configured.";
                return err;
            }

            // The ordinal comparison is exact and case-sensitive. A mismatch returns null, unlike
            // the error strings, and writes nothing to either log.
            if (!string.Equals(sharedSecret, expectedSecret, StringComparison.Ordinal))
            {
                return null;
            }

            // The system identity is set only after the secret matches, and the ticket below is
            // created under it.
            PersonPrincipal.SetSystemIdentity();

            string alertType = data.SelectToken("alertType")?.ToString();
            string alertLevel = data.SelectToken("alertLevel")?.ToString();
            string occurredAt = data.SelectToken("occurredAt")?.ToString();
            string organizationName = data.SelectToken("organizationName")?.ToString();
            string networkName = data.SelectToken("networkName")?.ToString();
            string deviceName = data.SelectToken("deviceName")?.ToString();
            string deviceSerial = data.SelectToken("deviceSerial")?.ToString();
            string deviceUrl = data.SelectToken("deviceUrl")?.ToString();
            // A missing token yields null for either id.
            int? mimerexServiceId = data.SelectToken("mimerexServiceId")?.Value<int?>();
            int? mimerexRequesterId = data.SelectToken("mimerexRequesterId")?.Value<int?>();

            // Zero counts as absent for both ids, and the service id is checked before the
            // requester id.
            if (mimerexServiceId == null || mimerexServiceId.Value == 0)
            {
                string err = "Cisco Meraki webhook: mimerexServiceId is not set in webhook settings.";
                Log.Warn(err);
                tenantLogService.GetDiagnosticsLogger().Warn(err);
                return err;
            }
            if (mimerexRequesterId == null || mimerexRequesterId.Value == 0)
            {
                string err = "Cisco Meraki webhook: mimerexRequesterId is not set in webhook settings.";
                Log.Warn(err);
                tenantLogService.GetDiagnosticsLogger().Warn(err);
                return err;
            }

            // Every payload value placed in the HTML is encoded. The device name becomes a link
            // only when deviceUrl parses as an absolute http or https URL; for any other value it
            // stays plain text.
            string encodedDeviceName = WebUtility.HtmlEncode(deviceName);
            string deviceLink = IsWebUrl(deviceUrl) ? $"<a href=\"{WebUtility.HtmlEncode(deviceUrl)}\" target=\"_blank\">{encodedDeviceName}</a>" : encodedDeviceName;

            // The ticket name is not HTML-encoded, and a null side becomes empty text: deviceName
            // "sw1" with no alertType gives "sw1 - ".
            string ticketName = deviceName + " - " + alertType;
            string description = $"Organization: {WebUtility.HtmlEncode(organizationName)}<br/>" +
                                 $"Network: {WebUtility.HtmlEncode(networkName)}<br/>" +
                                 $"Device: {deviceLink}<br/>" +
                                 $"Alert: {WebUtility.HtmlEncode(alertType)}<br/>" +
                                 $"Level: {WebUtility.HtmlEncode(alertLevel)}<br/>" +
                                 $"Timestamp: {WebUtility.HtmlEncode(occurredAt)}";

            var linkedObjects = new List<int>();
            // The node search runs before the transaction, on its own scope. No serial or no match
            // leaves linkedObjects empty, and the ticket is created without a link.
            if (!string.IsNullOrEmpty(deviceSerial))
            {
                int? nodeId = await FindNodeBySerial(deviceSerial);
                if (nodeId != null)
                {
                    linkedObjects.Add(nodeId.Value);
                }
            }

            try
            {
                using (IConnectionScope scope = MimerexContext.GetConnectionScope())
                {
                    scope.BeginTransaction();

                    var ticket = new tHdTicket
                    {
                        sHdTicket = ticketName,
                        liHdTicketHdSectionId = mimerexServiceId.Value,
                        liHdTicketUserPersonId = mimerexRequesterId.Value,
                    };

                    // The model asks Create to skip required-column and rights checks, so the
                    // payload's section and requester ids are used as given.
                    var addTicketModel = new NewTicketModel
                    {
                        Ticket = ticket,
                        Description = new Mimerex.API.Common.Model.HtmlTextModel(description),
                        LoadRequesterData = true,
                        IgnoreRequiredColumns = true,
                        IgnoreRights = true,
                        SendNotification = true,
                        LinkedObjects = linkedObjects,
                    };

                    createTicketService.Create(addTicketModel);

                    // CommitTransaction is reached only if Create returns. An exception is logged
                    // and returned as error text that includes ex.Message.
                    scope.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                string err = "Cisco Meraki webhook: Error creating ticket: " + ex.Message;
                Log.Error(ex, "Cisco Meraki webhook: Error creating ticket.");
                tenantLogService.GetDiagnosticsLogger().Warn(err);
                return err;
            }

            return string.Empty;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Returns false for null, relative or non-http(s) input; Uri.TryCreate reports failure
        /// instead of throwing.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Matches the trimmed serial against the trimmed CiscoMerakiDeviceId of nodes that are
        /// neither hidden nor discarded, and picks the lowest node id when several match. Any query
        /// error is logged and treated as no match, so the ticket is still created.
        /// </summary>
        private static async Task<int?> FindNodeBySerial(string serial)
        {
            try
            {
                using (IConnectionScope scope = MimerexContext.GetConnectionScope())
                {
                    var node = await scope.Connection.QueryFirstOrDefaultAsync<int?>(
                        @"select top 1 n.intNodeId
                          from tblNode n
                              join NodeCust nc on nc.NodeId = n.intNodeId
                          where n.IsHidden = 0 and n.IsDiscarded = 0
                              and ltrim(rtrim(nc.CiscoMerakiDeviceId)) = @value
                          order by n.intNodeId asc",
                        new { value = serial.Trim() },
                        transaction: scope.Transaction);
                    return node;
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Cisco Meraki webhook: Error finding node by serial {Serial}.", serial);
                return null;
            }
        }

        #endregion Private methods

        #region Private fields

        private readonly ITenantLogService tenantLogService;
        private readonly IPropertyRepository propertyRepository;
        private readonly ICreateTicketService createTicketService;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion Private fields
    }
}
