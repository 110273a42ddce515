/*
 * Keeps Microsoft Graph change-notification subscriptions for section mailboxes in line with the
 * section settings stored in the database, in one check pass. RunCheckAsync loads pending
 * subscriptions and not-yet-activated settings, and checks the configured REST API URL. It then
 * creates new subscriptions, expires or renews existing ones, and expires ones marked for
 * deletion. Last, it gives up on entries whose failure counters reached the limit. Failure counts
 * live in two caller-owned dictionaries that are mutated here, so they build up across runs: one
 * is keyed by Graph subscription ID string, the other by section settings ID. Database changes are
 * grouped in scoped transactions, and each Graph call uses a client built from the section's
 * stored tenant, client ID and secret.
 */
using System.Data;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Service.Services.Interfaces;
using ISectionRepository = Mimerex.API.SD.Repository.Interfaces.ISectionRepository;
using Azure.Core;
using Azure.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Mimerex.Service.Services;

/// <summary>
/// The logger used by every method without a field of its own is handed to ServiceBase by the
/// constructor.
/// </summary>
public class GraphSubscriptionObserverService : ServiceBase, IGraphSubscriptionObserverService
{
    private readonly IDbContext dbContext;
    private readonly IPropertyRepository propertyRepository;
    private readonly IGraphSubscriptionService graphApiSubscriptionService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly ISectionRepository apiSectionRepository;
    private readonly IGraphSubscriptionSectionSettingsService graphSubscriptionSectionSettingsService;
    private readonly IGraphMailInfoService graphMailInfoService;

    /// <summary>
    /// The ".default" scope asks the client-credentials flow for every application permission
    /// already granted to the registered app.
    /// </summary>
    private const string GraphApiScopeUrl = "https://graph.microsoft.com/.default";
    /// <summary>
    /// Passed only to the mail info cleanup, together with MaxHoursForMessages; it does not limit
    /// the subscription failure counters.
    /// </summary>
    private const int MaxErrorCount = 5;
    /// <summary>
    /// Threshold for both failure dictionaries: an entry is acted on once its count is at least 10,
    /// so on the tenth recorded failure.
    /// </summary>
    private const int MaxFailedSubsErrorCount = 10;
    private const int MaxHoursForMessages = 12;

    public GraphSubscriptionObserverService(
        ILogger<GraphSubscriptionObserverService> logger,
        IDbContext dbContext,
        IPropertyRepository propertyRepository,
        IGraphSubscriptionService graphApiSubscriptionService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        ISectionRepository apiSectionRepository,
        IGraphSubscriptionSectionSettingsService graphSubscriptionSectionSettingsService,
        IGraphMailInfoService graphMailInfoService) : base(logger)
    {
        this.dbContext = dbContext;
        this.propertyRepository = propertyRepository;
        this.graphApiSubscriptionService = graphApiSubscriptionService;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.apiSectionRepository = apiSectionRepository;
        this.graphSubscriptionSectionSettingsService = graphSubscriptionSectionSettingsService;
        this.graphMailInfoService = graphMailInfoService;
    }

    /// <summary>
    /// Runs one full pass; both dictionaries must be non-null and are kept by the caller between
    /// passes, since counts are incremented, reset and removed here.
    /// </summary>
    public async Task RunCheckAsync(IDictionary<string, int> failedSubs, IDictionary<int, int> failedSubActivations, CancellationToken cancellationToken)
    {
        logger.LogTrace("{FailedSubsCount}, {FailedSubActivationsCount}", failedSubs.Count, failedSubActivations.Count);

        // Materialized into a list because the status steps remove handled entries from it, so
        // each later step sees only what earlier steps left.
        var subscriptionsForProcessing =
            (await graphApiSubscriptionService.GetAllForPocessingAsync(cancellationToken)).ToList();

        IEnumerable<GraphSubscriptionSectionSettings>
            notActivatedSectionSettings = await graphSubscriptionSectionSettingsService.GetNotActivatedAsync(cancellationToken);

        // Nothing to create or check, so the URL validation and the cleanup steps are skipped
        // entirely.
        if (subscriptionsForProcessing.Count == 0 && !notActivatedSectionSettings.Any())
            return;

        string restApiUrl = propertyRepository.RestApiUrl.Value;
        // Without a public URL no notification endpoint can be registered, so the whole pass stops
        // after a diagnostics warning.
        if (string.IsNullOrWhiteSpace(restApiUrl))
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("REST API URL not configured, cannot process Microsoft Graph subscriptions for change notifications.");
            return;
        }
        else if (restApiUrl.Contains("http://", StringComparison.OrdinalIgnoreCase))
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("REST API URL is using HTTP protocol, Microsoft Graph subscriptions for change notifications can only be used with HTTPS.");
            return;
        }

        // Creation runs first, but subscriptions created here are not in
        // subscriptionsForProcessing, which was loaded earlier, so they are not status-checked
        // until the next pass.
        await CreateSubscriptionsAsync(notActivatedSectionSettings, restApiUrl, failedSubActivations, cancellationToken);

        await CheckSubscriptionsStatusAsync(subscriptionsForProcessing, restApiUrl, failedSubs, cancellationToken);

        // Runs after the status checks so that failures counted during this pass can already reach
        // the threshold.
        await ExpireFailedSubscriptionsAsync(failedSubs, cancellationToken);

        await DeleteFailedSubActivationsAsync(failedSubActivations, cancellationToken);
    }

    /// <summary>
    /// Registers a Graph subscription for each pending settings entry, stores it locally and links
    /// it to the settings; any failure increments that settings ID's activation counter.
    /// </summary>
    private async Task CreateSubscriptionsAsync(IEnumerable<GraphSubscriptionSectionSettings> notActivatedSectionSettings, string restApiUrl, IDictionary<int, int> failedSubActivations, CancellationToken cancellationToken)
    {
        logger.LogTrace("{RestApiUrl}, {FailedSubActivationsCount}", restApiUrl, failedSubActivations.Count);

        foreach (var sectionSettings in notActivatedSectionSettings)
        {
            // Stops quietly instead of throwing; unprocessed settings remain pending for the next
            // pass.
            if (cancellationToken.IsCancellationRequested)
                break;
            
            var section = await apiSectionRepository.GetByIdAsync(sectionSettings.SectionId, cancellationToken);
            
            // Settings obsolete, someone removed the section or it is no longer referenced
            if (!IsSectionActive(sectionSettings, section))
            {
                // Deleting the settings here also means no failure is counted for them.
                await graphSubscriptionSectionSettingsService.DeleteByIdAsync(sectionSettings.Id, cancellationToken);
                continue;
            }
            
            try
            {
                string normalizedRestApiUrl = GetNormalizedUrl(restApiUrl);
                string clientState = Guid.NewGuid().ToString();

                Subscription subscriptionResult;
                using (var graphServiceClient = GetGraphServiceClient(section))
                {
                    try
                    {
                        // Asks only for "created" events on the mailbox inbox, adds an unread-only
                        // filter when the section flag is set, and sets a five-day expiry that
                        // ProcessSubReauthorization later extends.
                        var subscription = new Subscription
                        {
                            ChangeType = "created",
                            NotificationUrl = normalizedRestApiUrl + "/v1/msGraphSubscriptions/notify",
                            LifecycleNotificationUrl = normalizedRestApiUrl + "/v1/msGraphSubscriptions/lifecycleNotify",
                            Resource = "users/" + section.sHdSectionMailboxLogin + "/mailFolders('inbox')/messages" +
                                       (section.bHdSectionMessageReadOnlyUnread ? "?$filter=isRead eq false" : ""),
                            ExpirationDateTime = DateTime.UtcNow.AddDays(5),
                            ClientState = sectionSettings.ClientState
                        };
                    
                        subscriptionResult = await graphServiceClient.Subscriptions.PostAsync(subscription, null, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        // The continue leaves the using block, so the client is disposed, and the
                        // settings stay unlinked with their failure count raised by one.
                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Failed to create subscription on URL {Url} for service {ServiceName}.", normalizedRestApiUrl + "/v1/msGraphSubscriptions/notify", section.sHdSection);
                        AddOrUpdateFailedSubActivation(failedSubActivations, sectionSettings.Id);
                        continue;
                    }

                    // A null response is treated like a failed call: it is counted and nothing is
                    // written locally.
                    if (subscriptionResult == null)
                    {
                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Error("Failed to create subscription on URL {Url} for service {ServiceName}. No response from Microsoft Graph API.", normalizedRestApiUrl + "/v1/msGraphSubscriptions/notify", section.sHdSection);
                        AddOrUpdateFailedSubActivation(failedSubActivations, sectionSettings.Id);
                        continue;
                    }
                }

                // Maps Graph's answer rather than the request, so the stored expiration and URLs
                // are the ones Graph accepted; the offset expiration is converted to a UTC
                // DateTime.
                GraphSubscription graphSubscription = new GraphSubscription
                {
                    SubscriptionId = subscriptionResult.Id,
                    ChangeType = subscriptionResult.ChangeType,
                    ClientState = subscriptionResult.ClientState,
                    ExpirationDateTime = subscriptionResult.ExpirationDateTime?.UtcDateTime,
                    NotificationUrl = subscriptionResult.NotificationUrl,
                    LifecycleNotificationUrl = subscriptionResult.LifecycleNotificationUrl,
                    Resource = subscriptionResult.Resource,
                    LastSupportedTlsVersion = subscriptionResult.LatestSupportedTlsVersion,
                    NotificationQueryOptions = subscriptionResult.NotificationQueryOptions,
                    GraphSubscriptionStatusId = (int)GraphSubscriptionStatus.GraphSubscriptionStatusId.Created,
                    LastStatusChangeDate = DateTime.UtcNow
                };

                // The transaction ties the new subscription row to the settings update, so a
                // failure between them rolls back both.
                using (var scope = dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    // The returned local ID is what GetSectionAndSettingsBySubscriptionIdAsync
                    // later uses to find these settings again.
                    sectionSettings.GraphSubscriptionId = await graphApiSubscriptionService.CreateAsync(graphSubscription);
                    graphSubscriptionSectionSettingsService.Update(sectionSettings);

                    scope.CommitTransaction();

                    // Remove from failed list if present
                    failedSubActivations.Remove(sectionSettings.Id);
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the Graph call, such as the database writes, and counts
                // them against the same settings ID.
                AddOrUpdateFailedSubActivation(failedSubActivations, sectionSettings.Id);

                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while registering new subscriptionon for service {ServiceName}", section.sHdSection);
            }
        }
    }

    /// <summary>
    /// Order matters: obsolete subscriptions are taken out first so reauthorization does not renew
    /// them, and the deletion step then sees only what remains.
    /// </summary>
    private async Task CheckSubscriptionsStatusAsync(List<GraphSubscription> subscriptionsForProcessing, string restApiUrl,
        IDictionary<string, int> failedSubs, CancellationToken cancellationToken)
    {
        logger.LogTrace("{SubscriptionsForProcessingCount}, {RestApiUrl}, {FailedSubsCount}", subscriptionsForProcessing.Count, restApiUrl, failedSubs.Count);

        await ProcessSubChanges(subscriptionsForProcessing, restApiUrl, failedSubs, cancellationToken);

        await ProcessSubReauthorization(subscriptionsForProcessing, restApiUrl, failedSubs, cancellationToken);

        await ProcessRemovedSubs(subscriptionsForProcessing, cancellationToken);

        // Mail queue cleanup runs on every pass that got this far, whatever happened to the
        // subscriptions.
        await DeleteUnnecessaryMessagesAsync(cancellationToken);
    }

    /// <summary>
    /// Retires subscriptions that are marked for expiration, already expired, or point at a
    /// different REST API URL; each is expired locally and then deleted at Graph.
    /// </summary>
    private async Task ProcessSubChanges(List<GraphSubscription> subscriptionsForProcessing, string restApiUrl, IDictionary<string, int> failedSubs, CancellationToken cancellationToken)
    {
        logger.LogTrace("{SubscriptionsForProcessingCount}, {RestApiUrl}, {FailedSubsCount}", subscriptionsForProcessing.Count, restApiUrl, failedSubs.Count);

        // A changed URL makes a subscription obsolete: if the configuration moves from host A to
        // host B, stored notification URLs no longer contain B. A null expiration compares false
        // with <=, so it never counts as expired.
        var subsObsolete = subscriptionsForProcessing.Where(s =>
            s.GraphSubscriptionStatusId == (int)GraphSubscriptionStatus.GraphSubscriptionStatusId.MarkedForExpiration ||
            s.ExpirationDateTime <= DateTime.UtcNow || !s.NotificationUrl.Contains(restApiUrl))
            .ToList();

        foreach (var subscription in subsObsolete)
        {
            if (cancellationToken.IsCancellationRequested)
                break;

            tHdSection? section = null;
            GraphSubscriptionSectionSettings? sectionSettings = null;
            
            // Failures of the lookup or the transaction are only logged and not counted, unlike
            // failures of the remote delete below.
            try
            { 
                (sectionSettings, section) = await GetSectionAndSettingsBySubscriptionIdAsync(subscription.Id, cancellationToken);

                using (var scope = dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    // A still-active section keeps its settings and only loses the subscription
                    // link; a removed or disabled section loses its settings and its queued mail
                    // info rows.
                    if (IsSectionActive(sectionSettings, section))
                    {
                        await ExpireAndUnlinkSubscriptionAsync(subscription, sectionSettings, cancellationToken);
                    }
                    else
                    {
                        await ExpireAndDeleteSettingsAsync(subscription, sectionSettings, cancellationToken);
                        await graphMailInfoService.DeleteByGraphSubscriptionIdAsync(subscription.Id, cancellationToken);
                    }
                    
                    scope.CommitTransaction();
                    
                    // We need to delete the remote subscriptions outside a transaction because:
                    //    If Microsoft Graph resets the connection, the transaction fails and the local subscription remains Active
                    
                    if (section != null)
                    {
                        // The local row is already committed as expired, so a failed remote delete
                        // only raises the failure counter for this Graph ID, and
                        // ExpireFailedSubscriptionsAsync acts on it at ten.
                        try
                        {
                            using (var graphServiceClient = GetGraphServiceClient(section))
                            {
                                await graphServiceClient.Subscriptions[subscription.SubscriptionId].DeleteAsync(null, cancellationToken);
                            }
                        }
                        catch (Exception ex)
                        {
                            AddOrUpdateFailedSub(failedSubs, subscription.SubscriptionId);
                            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(ex, "There was a problem while processing subscription changes for service {ServiceName}. This subscription will be marked as expired.", section.sHdSection);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                // The section is known only if the lookup succeeded before the failure, so the
                // message falls back to the Graph subscription ID.
                if (section != null)
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while checking subscription status for service {ServiceName}", section.sHdSection);
                else
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while checking subscription status for unknown service with subscription ID {SubscriptionId}", subscription.SubscriptionId);
            }

            // Removed whatever the outcome, so later steps in this pass never touch it again.
            subscriptionsForProcessing.Remove(subscription);
            section = null;
        }
    }

    /// <summary>
    /// Extends the expiry of subscriptions that Graph invalidated, or that are active and expire
    /// within a day, and records the renewal locally as active.
    /// </summary>
    private async Task ProcessSubReauthorization(List<GraphSubscription> subscriptionsForProcessing, string restApiUrl, IDictionary<string, int> failedSubs, CancellationToken cancellationToken)
    {
        logger.LogTrace("{SubscriptionsForProcessingCount}, {RestApiUrl}, {FailedSubsCount}", subscriptionsForProcessing.Count, restApiUrl, failedSubs.Count);

        // Example: at 10:00 an active subscription expiring tomorrow at 09:00 is selected, one
        // expiring in two days is not, and one still in Created status is never selected here.
        var subsForReauthorization = subscriptionsForProcessing.Where(s =>
                s.GraphSubscriptionStatusId == (int)GraphSubscriptionStatus.GraphSubscriptionStatusId.Invalidated ||
                (s.GraphSubscriptionStatusId == (int)GraphSubscriptionStatus.GraphSubscriptionStatusId.Active
                && s.ExpirationDateTime.HasValue && s.ExpirationDateTime.Value <= DateTime.UtcNow.AddDays(1)))
            .ToList();

        foreach (var subscription in subsForReauthorization)
        {
            if (cancellationToken.IsCancellationRequested)
                break;
            
            tHdSection? section = null;
            GraphSubscriptionSectionSettings? sectionSettings = null;
            
            try
            {
                (sectionSettings, section) = await GetSectionAndSettingsBySubscriptionIdAsync(subscription.Id, cancellationToken);
                // Skipped entries are not removed from the list, but ProcessRemovedSubs selects
                // only MarkedForDeletion, so they are left alone there too.
                if (!IsSectionActive(sectionSettings, section))
                    continue;

                // The renewal asks for the same five-day window that creation uses; the stored
                // value is taken from Graph's response.
                var newExpiration = DateTime.UtcNow.AddDays(5);
                var subscriptionData = new Subscription
                {
                    ExpirationDateTime = newExpiration
                };

                using (var graphServiceClient = GetGraphServiceClient(section))
                {
                    // The PATCH body carries only the expiration, so the other subscription fields
                    // stay as Graph has them.
                    var subscriptionResult = await graphServiceClient.Subscriptions[subscription.SubscriptionId].PatchAsync(subscriptionData, null, cancellationToken);

                    // A null answer is counted as a failure; this continue also skips the list
                    // removal at the end of the loop.
                    if (subscriptionResult == null)
                    {
                        var normalizedRestApiUrl = GetNormalizedUrl(restApiUrl);
                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Error("Failed to reauthorize subscription on URL {Url} for service {ServiceName}. No response from Microsoft Graph API.", normalizedRestApiUrl + "/v1/msGraphSubscriptions/notify", section.sHdSection);
                        AddOrUpdateFailedSub(failedSubs, subscription.SubscriptionId);
                        continue;
                    }

                    using (var scope = dbContext.GetScope())
                    {
                        scope.BeginTransaction();

                        subscription.ExpirationDateTime = subscriptionResult.ExpirationDateTime?.UtcDateTime;
                        subscription.LastStatusChangeDate = DateTime.UtcNow;
                        // An invalidated subscription that renews successfully goes back to Active
                        // here.
                        subscription.GraphSubscriptionStatusId = (int)GraphSubscriptionStatus.GraphSubscriptionStatusId.Active;

                        await graphApiSubscriptionService.UpdateAsync(subscription);

                        scope.CommitTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                // The section may still be null if the lookup failed, hence the null-conditional
                // access in the message.
                AddOrUpdateFailedSub(failedSubs, subscription.SubscriptionId);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while reauthorizing subscription for service {ServiceName}", section?.sHdSection);
            }

            subscriptionsForProcessing.Remove(subscription);
            section = null;
        }
    }

    /// <summary>
    /// Handles subscriptions marked for deletion purely in the database, using the same
    /// expire-and-unlink or expire-and-delete split as ProcessSubChanges, without calling Graph.
    /// </summary>
    private async Task ProcessRemovedSubs(List<GraphSubscription> subscriptionsForProcessing, CancellationToken cancellationToken)
    {
        logger.LogTrace("{SubscriptionsForProcessingCount}", subscriptionsForProcessing.Count);

        var subsToRemove = subscriptionsForProcessing.Where(s => s.GraphSubscriptionStatusId == (int)GraphSubscriptionStatus.GraphSubscriptionStatusId.MarkedForDeletion)
            .ToList();
        
        foreach (var subscription in subsToRemove)
        {
            if (cancellationToken.IsCancellationRequested)
                break;
            
            tHdSection? section = null;
            GraphSubscriptionSectionSettings? sectionSettings = null;
            
            try
            {
                (sectionSettings, section) = await GetSectionAndSettingsBySubscriptionIdAsync(subscription.Id, cancellationToken);
                
                using (var scope = dbContext.GetScope())
                {
                    scope.BeginTransaction();
                    
                    if (IsSectionActive(sectionSettings, section))
                    {
                        await ExpireAndUnlinkSubscriptionAsync(subscription, sectionSettings, cancellationToken);
                    }
                    else
                    {
                        await ExpireAndDeleteSettingsAsync(subscription, sectionSettings, cancellationToken);
                        await graphMailInfoService.DeleteByGraphSubscriptionIdAsync(subscription.Id, cancellationToken);
                    }
                    
                    scope.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                if (section != null)
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while removing subscription for service {ServiceName}", section.sHdSection);
                else
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while removing subscription for unknown service with subscription ID {SubscriptionId}", subscription.SubscriptionId);
            }

            subscriptionsForProcessing.Remove(subscription);
            section = null;
        }
    }

    /// <summary>
    /// Update DB when remote subscription has been deleted. Expires the subscription and unlinks it from section settings.
    /// </summary>
    private async Task ExpireAndUnlinkSubscriptionAsync(GraphSubscription subscription, GraphSubscriptionSectionSettings? sectionSettings, CancellationToken cancellationToken)
    {
        await graphApiSubscriptionService.UpdateStatusAsync(subscription.Id, GraphSubscriptionStatus.GraphSubscriptionStatusId.Expired, cancellationToken);

        // Callers reach this only after IsSectionActive returned true, which guarantees the
        // settings are non-null.
        sectionSettings!.GraphSubscriptionId = null;
        graphSubscriptionSectionSettingsService.Update(sectionSettings);
    }

    /// <summary>
    /// Update DB when remote subscription has been deleted. Expires the subscription and deletes section settings.
    /// </summary>
    private async Task ExpireAndDeleteSettingsAsync(GraphSubscription subscription, GraphSubscriptionSectionSettings? sectionSettings, CancellationToken cancellationToken)
    {
        await graphApiSubscriptionService.UpdateStatusAsync(subscription.Id, GraphSubscriptionStatus.GraphSubscriptionStatusId.Expired, cancellationToken);

        // The inactive branch is also taken when no settings exist for the subscription, so null
        // must be tolerated here.
        if (sectionSettings != null)
        {
            await graphSubscriptionSectionSettingsService.DeleteByIdAsync(sectionSettings.Id, cancellationToken);
        }
    }

    /// <summary>
    /// Looks up settings by the local integer subscription ID, not the Graph ID string; the section
    /// is loaded only when settings were found, so both can come back null.
    /// </summary>
    private async Task<(GraphSubscriptionSectionSettings? sectionSettings, tHdSection? section)> GetSectionAndSettingsBySubscriptionIdAsync(int subscriptionId, CancellationToken cancellationToken)
    {
        var sectionSettings = graphSubscriptionSectionSettingsService.GetByGraphSubscriptionId(subscriptionId);

        tHdSection? section = null;
        if (sectionSettings != null)
        {
            section = await apiSectionRepository.GetByIdAsync(sectionSettings.SectionId, cancellationToken);
        }
        
        return (sectionSettings, section);
    }

    /// <summary>
    /// Same pair lookup keyed by settings ID, used for activation failures, where no subscription
    /// row exists yet.
    /// </summary>
    private async Task<(GraphSubscriptionSectionSettings? sectionSettings, tHdSection? section)> GetSectionAndSettingsBySectionSettingsIdAsync(int sectionSettingsId, CancellationToken cancellationToken)
    {
        var sectionSettings = await graphSubscriptionSectionSettingsService.GetByIdAsync(sectionSettingsId, cancellationToken);

        tHdSection? section = null;
        if (sectionSettings != null)
        {
            section = await apiSectionRepository.GetByIdAsync(sectionSettings.SectionId, cancellationToken);
        }
        
        return (sectionSettings, section);
    }
    
    /// <summary>
    /// Gives up on subscriptions that failed ten or more times. It disables notifications on their
    /// section, so IsSectionActive fails and no new subscription is created, deletes the settings,
    /// and expires the local row.
    /// </summary>
    private async Task ExpireFailedSubscriptionsAsync(IDictionary<string, int> failedSubs, CancellationToken cancellationToken)
    {
        var failedSubsToExpire = failedSubs
            .Where(kv => kv.Value >= MaxFailedSubsErrorCount)
            .Select(kv => kv.Key)
            .ToList();

        foreach (var subscriptionId in failedSubsToExpire)
        {
            if (cancellationToken.IsCancellationRequested)
                break;
            
            // These lookups sit outside the try, so an exception from them leaves this method and
            // RunCheckAsync without reaching the later steps.
            var subscription = await graphApiSubscriptionService.GetByGraphSubscriptionIdAsync(subscriptionId, cancellationToken);
            // An ID no longer found locally yields no settings and no section, and only the
            // warning is written.
            var (sectionSettings, section) = subscription != null
                ? await GetSectionAndSettingsBySubscriptionIdAsync(subscription.Id, cancellationToken)
                : (null, null);
            
            try
            {
                using (var scope = dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    if (section != null)
                    {
                        // Switching the flag off is what stops the section being resubscribed on
                        // later passes.
                        section.GraphChangeNotificationEnabled = false;
                        apiSectionRepository.Update(section);
                    }

                    if (sectionSettings != null)
                    {
                        await graphSubscriptionSectionSettingsService.DeleteByIdAsync(sectionSettings.Id, cancellationToken);
                    }

                    if (subscription != null)
                    {
                        await graphApiSubscriptionService.UpdateStatusAsync(subscription.Id, GraphSubscriptionStatus.GraphSubscriptionStatusId.Expired, cancellationToken);
                    }

                    var message = section != null
                        ? $"Subscription with ID {subscriptionId} has reached the maximum error count ({MaxFailedSubsErrorCount}) and will be marked as expired. Microsoft subscription for change notifications was disabled for the service {section.sHdSection}."
                        : $"Subscription with ID {subscriptionId} has reached the maximum error count ({MaxFailedSubsErrorCount}) and will be marked as expired. The associated service could not be identified.";

                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(message);

                    scope.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while expiring subscription with ID {SubscriptionId} after reaching max error count ({MaxFailedSubsErrorCount}).", subscriptionId, MaxFailedSubsErrorCount);
            }

            // The counter entry is dropped whether or not the transaction succeeded, so a later
            // failure starts again from one.
            failedSubs.Remove(subscriptionId);
        }
    }

    /// <summary>
    /// Does the same for settings that failed activation ten or more times: it disables the section
    /// and deletes the settings, with no subscription row to expire.
    /// </summary>
    private async Task DeleteFailedSubActivationsAsync(IDictionary<int, int> failedSubActivations, CancellationToken cancellationToken)
    {
        var failedSubActivationsToDelete = failedSubActivations
            .Where(kv => kv.Value >= MaxFailedSubsErrorCount)
            .Select(kv => kv.Key)
            .ToList();

        foreach (var sectionSettingsId in failedSubActivationsToDelete)
        {
            if (cancellationToken.IsCancellationRequested)
                break;
            
            // Like the subscription case, this lookup is outside the try, so its exceptions
            // propagate to the caller.
            var (sectionSettings, section) = await GetSectionAndSettingsBySectionSettingsIdAsync(sectionSettingsId, cancellationToken);
            
            try
            {
                using (var scope = dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    if (section != null)
                    {
                        section.GraphChangeNotificationEnabled = false;
                        apiSectionRepository.Update(section);
                    }

                    if (sectionSettings != null)
                    {
                        await graphSubscriptionSectionSettingsService.DeleteByIdAsync(sectionSettings.Id, cancellationToken);
                    }

                    var message = section != null
                        ? $"Microsoft Graph subscription service settings with ID {sectionSettingsId} has reached the maximum error count ({MaxFailedSubsErrorCount}) and will be marked as expired. Microsoft Graph change notifications were disabled for the service {section.sHdSection}."
                        : $"Microsoft Graph subscription service settings with ID {sectionSettingsId} has reached the maximum error count ({MaxFailedSubsErrorCount}) and will be marked as expired. The associated service could not be identified.";

                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(message);

                    scope.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while deleting data for Microsoft Graph service subscription settings with ID {SectionSettingsId} after reaching max error count ({MaxFailedSubsErrorCount}).", sectionSettingsId, MaxFailedSubsErrorCount);
            }

            // Dropped even after an error, so the settings start a fresh count if they fail again.
            failedSubActivations.Remove(sectionSettingsId);
        }
    }
    
    /// <summary>
    /// Errors are logged and swallowed, so cleanup problems never end the pass with an exception.
    /// </summary>
    private async Task DeleteUnnecessaryMessagesAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        
        try
        {
            await graphMailInfoService.DeleteUnnecessaryMessagesAsync(MaxErrorCount, MaxHoursForMessages, cancellationToken);
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while deleting unnecessary messages from the Graph mail queue.");
        }
    }

    /// <summary>
    /// Increments the counter for a Graph subscription ID: an absent key becomes 1, and a count of
    /// 3 becomes 4.
    /// </summary>
    private static void AddOrUpdateFailedSub(IDictionary<string, int> failedSubs, string subscriptionId)
    {
        if (failedSubs.TryGetValue(subscriptionId, out var count))
        {
            failedSubs[subscriptionId] = ++count;
        }
        else
        {
            failedSubs[subscriptionId] = 1;
        }
    }
    
    /// <summary>
    /// Same increment for activation failures, keyed by settings ID.
    /// </summary>
    private static void AddOrUpdateFailedSubActivation(IDictionary<int, int> failedSubActivations, int sectionSettingsId)
    {
        if (failedSubActivations.TryGetValue(sectionSettingsId, out var count))
        {
            failedSubActivations[sectionSettingsId] = ++count;
        }
        else
        {
            failedSubActivations[sectionSettingsId] = 1;
        }
    }

    /// <summary>
    /// Active means settings and section both exist, the section has no removal date, and its
    /// change-notification flag is on; failing any of these treats the subscription as obsolete.
    /// </summary>
    private static bool IsSectionActive(GraphSubscriptionSectionSettings? sectionSettings, tHdSection? section)
    {
        return sectionSettings != null && 
               section != null && 
               section.dHdSectionRemoved == null && 
               section.GraphChangeNotificationEnabled;
    }

    private static string GetNormalizedUrl(string url)
    {
        if (url.EndsWith('/') && url.Length > 1)
            return url[..^1];

        return url;
    }

    /// <summary>
    /// Builds a new credential and client on every call from the section's own stored credentials;
    /// callers dispose the client with using.
    /// </summary>
    private static GraphServiceClient GetGraphServiceClient(tHdSection section)
    {
        var clientSecretCredential = new ClientSecretCredential(section.EwsTenantId, section.EwsClientId, section.EwsClientSecret);
        string[] scopes = [GraphApiScopeUrl];
        return new GraphServiceClient(clientSecretCredential, scopes);
    }
}
