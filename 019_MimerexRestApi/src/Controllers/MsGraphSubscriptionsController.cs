/*
 * Receives Microsoft Graph webhook POSTs on two routes: change notifications for new mail and
 * lifecycle notifications for the subscriptions themselves. Both answer the subscription handshake
 * by echoing a validationToken query value as plain text. Without a token, both read the buffered
 * body and walk its "value" array. Each item is matched to a stored subscription by its Graph id
 * and accepted only when its clientState matches (ignoring case) and the stored status is not one
 * that IsInAnyInvalidStatus rejects. Notify then inserts a GraphMailInfo row for each created
 * message, while LifecycleNotify maps the event to a status update. Failures are logged with the
 * raw body, and both routes still answer 202 Accepted.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// Callers are not authenticated here; within these actions a notification is acted on only
    /// when its clientState equals the one stored for its subscription.
    /// </summary>
    [AllowAnonymous]
    public class MsGraphSubscriptionsController : BaseApiController
    {
        /// <summary>
        /// Resolves a Graph subscription id to the stored record in both actions, and updates its
        /// status in the lifecycle path.
        /// </summary>
        private readonly IGraphSubscriptionService graphSubscriptionService;
        /// <summary>
        /// Receives one GraphMailInfo row per accepted created-message notification.
        /// </summary>
        private readonly IGraphMailInfoService graphMailInfoService;
        /// <summary>
        /// Used only to get the diagnostics logger inside the catch blocks.
        /// </summary>
        private readonly ITenantService tenantService;

        public MsGraphSubscriptionsController(
            IGraphSubscriptionService msGraphApiSubscriptionService,
            IGraphMailInfoService graphMailInfoService,
            ITenantService tenantService)
        {
            this.graphSubscriptionService = msGraphApiSubscriptionService;
            this.graphMailInfoService = graphMailInfoService;
            this.tenantService = tenantService;
        }

        [HttpPost("v1/msGraphSubscriptions/notify")]
        public async Task<IActionResult> Notify([FromQuery] string validationToken, CancellationToken cancellationToken)
        {
            // Handshake path: a non-empty validationToken is echoed back as text/plain and the
            // body is not read at all.
            if (!string.IsNullOrEmpty(validationToken))
            {
                return Content(validationToken, "text/plain");
            }

            // Declared outside the try so the catch can log the raw body; it stays null if the
            // failure happens before or during the read.
            string content = null;
            try
            {
                // Enable buffering and read the request body
                Request.EnableBuffering();
                // EnableBuffering makes the body seekable, so rewinding to 0 lets the whole
                // payload be read even if something earlier in the pipeline consumed the stream.
                Request.Body.Position = 0;

                content = await new System.IO.StreamReader(Request.Body).ReadToEndAsync(cancellationToken);

                // An empty body is not parsed and still gets 202 Accepted.
                if (!string.IsNullOrEmpty(content))
                {
                    // Malformed JSON throws here, which skips to the catch, logs the content and
                    // still returns 202.
                    using var doc = JsonDocument.Parse(content);
                    // Only a root object with a "value" array is processed; any other shape is
                    // ignored without logging.
                    if (doc.RootElement.TryGetProperty("value", out var arr) && arr.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var notification in arr.EnumerateArray())
                        {
                            // Cancellation stops the loop, but rows already inserted for earlier
                            // items stay, and the response is still 202.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            // GetString returns null for a JSON null but throws for numbers or
                            // objects; such a throw ends the whole batch through the outer catch.
                            string subscriptionId = notification.TryGetProperty("subscriptionId", out var subIdProp) ? subIdProp.GetString() : null;
                            string changeType = notification.TryGetProperty("changeType", out var changeTypeProp) ? changeTypeProp.GetString() : null;
                            string resource = notification.TryGetProperty("resource", out var resourceProp) ? resourceProp.GetString() : null;
                            string clientState = notification.TryGetProperty("clientState", out var clientStateProp) ? clientStateProp.GetString() : null;
                            string tenantId = notification.TryGetProperty("tenantId", out var tenantIdProp) ? tenantIdProp.GetString() : null;

                            // Extract resourceData.id
                            string messageId = null;
                            // The message id comes from the nested resourceData.id; if either
                            // level is missing, messageId stays null and the item is skipped.
                            if (notification.TryGetProperty("resourceData", out var resourceDataProp) &&
                                resourceDataProp.TryGetProperty("id", out var idProp))
                            {
                                messageId = idProp.GetString();
                            }

                            // All six values must be non-blank; an item missing any of them is
                            // dropped silently.
                            if (!string.IsNullOrWhiteSpace(subscriptionId) &&
                                !string.IsNullOrWhiteSpace(changeType) &&
                                !string.IsNullOrWhiteSpace(resource) &&
                                !string.IsNullOrWhiteSpace(clientState) &&
                                !string.IsNullOrWhiteSpace(tenantId) &&
                                !string.IsNullOrWhiteSpace(messageId))
                            {
                                // One lookup per notification, so a batch of N items makes up to N
                                // service calls.
                                var currentGraphSubscription = await this.graphSubscriptionService.GetByGraphSubscriptionIdAsync(subscriptionId, cancellationToken);
                                // Uses Contains rather than equality, so "created" and
                                // "created,updated" both pass, while "updated" alone is skipped.
                                if (currentGraphSubscription != null &&
                                    // validate client state
                                    currentGraphSubscription.ClientState.Equals(clientState, StringComparison.OrdinalIgnoreCase) &&
                                    // reject invalid subscription statuses
                                    !IsInAnyInvalidStatus(currentGraphSubscription) &&
                                    changeType.Contains("created", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Links to the internal subscription Id, not the Graph
                                    // subscription id, starting with ErrorCount 0 and a UTC
                                    // timestamp.
                                    var graphMailInfo = new GraphMailInfo
                                    {
                                        GraphSubscriptionId = currentGraphSubscription.Id,
                                        MessageId = messageId,
                                        Resource = resource,
                                        TenantId = tenantId,
                                        DateCreated = DateTime.UtcNow,
                                        ErrorCount = 0
                                    };
                                    // If the insert throws, later items in the same batch are not
                                    // processed, and the error is logged with the full body.
                                    await this.graphMailInfoService.InsertAsync(graphMailInfo, cancellationToken);

                                    messageId = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole raw body is logged, or null if the failure came before the read
                // finished.
                tenantService.GetDiagnosticsLogger().Error(ex, "Error processing Microsoft Graph notification for new message in inbox. Data: {content}", content);
            }

            // Return 202 Accepted to acknowledge receipt
            return Accepted();
        }

        /// <summary>
        /// Same body handling as Notify, but each valid item updates the subscription status
        /// instead of inserting a mail record.
        /// </summary>
        [HttpPost("v1/msGraphSubscriptions/lifecycleNotify")]
        public async Task<IActionResult> LifecycleNotify([FromQuery] string validationToken, CancellationToken cancellationToken)
        {
            // Same handshake as Notify: echo the token and skip the body.
            if (!string.IsNullOrEmpty(validationToken))
            {
                return this.Content(validationToken, "text/plain");
            }

            string content = null;
            try
            {
                Request.EnableBuffering();
                // Buffer and rewind for the same reason as in Notify.
                Request.Body.Position = 0;

                content = await new System.IO.StreamReader(Request.Body).ReadToEndAsync(cancellationToken);

                if (!string.IsNullOrEmpty(content))
                {
                    using var doc = JsonDocument.Parse(content);
                    if (doc.RootElement.TryGetProperty("value", out var arr) && arr.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var notification in arr.EnumerateArray())
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            string subscriptionId = notification.TryGetProperty("subscriptionId", out var subIdProp) ? subIdProp.GetString() : null;
                            string clientState = notification.TryGetProperty("clientState", out var clientStateProp) ? clientStateProp.GetString() : null;
                            string lifecycleEvent = notification.TryGetProperty("lifecycleEvent", out var lifecycleEventProp) ? lifecycleEventProp.GetString() : null;

                            // Items missing any of the three fields are skipped without logging.
                            if (string.IsNullOrWhiteSpace(subscriptionId) ||
                                string.IsNullOrWhiteSpace(clientState) ||
                                string.IsNullOrWhiteSpace(lifecycleEvent))
                            {
                                continue;
                            }

                            var graphSubscription = await this.graphSubscriptionService.GetByGraphSubscriptionIdAsync(subscriptionId, cancellationToken);
                            // Unknown subscriptions, mismatched client state, and subscriptions
                            // already unsubscribed or being unsubscribed are skipped, so no later
                            // event can change their status.
                            if (graphSubscription == null ||
                                !graphSubscription.ClientState.Equals(clientState, StringComparison.OrdinalIgnoreCase) ||
                                IsInAnyInvalidStatus(graphSubscription))
                            {
                                continue;
                            }

                            // Lower-casing makes the match case-insensitive; for example
                            // "reauthorizationRequired" becomes "reauthorizationrequired" and maps
                            // to ReauthorizationRequired, while any unlisted event yields null.
                            var status = lifecycleEvent.ToLowerInvariant() switch
                            {
                                "subscriptionremoved" => GraphSubscriptionStatus.GraphSubscriptionStatusId.SuccessfulUnsubscribe,
                                "reauthorizationrequired" => GraphSubscriptionStatus.GraphSubscriptionStatusId.ReauthorizationRequired,
                                "missed" => GraphSubscriptionStatus.GraphSubscriptionStatusId.MissedNotification,
                                _ => (GraphSubscriptionStatus.GraphSubscriptionStatusId?)null
                            };

                            // Unrecognised lifecycle events leave the stored status unchanged.
                            if (status != null)
                            {
                                await this.graphSubscriptionService.UpdateStatusAsync(graphSubscription.Id, status.Value, cancellationToken);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the raw body as in Notify; an exception from UpdateStatusAsync also ends
                // the remaining items.
                tenantService.GetDiagnosticsLogger().Error(ex, "Error processing Microsoft Graph lifecycle notification. Data: {content}", content);
            }

            // Every non-handshake request gets 202, whether or not any item was applied.
            return this.Accepted();
        }

        private static bool IsInAnyInvalidStatus(GraphSubscription graphSubscription)
        {
            // Casts the stored status value to the enum. Only SuccessfulUnsubscribe and
            // RequestedUnsubscribingNoNotifications count as invalid; every other value, including
            // numbers the enum does not name, returns false.
            return (GraphSubscriptionStatus.GraphSubscriptionStatusId)graphSubscription.GraphSubscriptionStatusId switch
            {
                GraphSubscriptionStatus.GraphSubscriptionStatusId.SuccessfulUnsubscribe or GraphSubscriptionStatus.GraphSubscriptionStatusId.RequestedUnsubscribingNoNotifications => true,
                _ => false,
            };
        }
    }
}
