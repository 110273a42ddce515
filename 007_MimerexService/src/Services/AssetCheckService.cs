/*
 * Sends asset-check confirmation reminders by email, one per responsible person. A run needs email
 * sending configured, both confirmation settings turned on and a sender address. It then loads
 * pending assets, groups them by responsible person and handles each group in its own database
 * scope and transaction. Within a group, the assets that need a reminder are collected and
 * notification entries are logged under the system person. One localized message is then sent and
 * the transaction is committed.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IPersonService = Mimerex.Service.Services.Interfaces.IPersonService;
using IAssetAssignmentService = Mimerex.API.AM.Service.Interfaces.IAssetAssignmentService;

namespace Mimerex.Service.Services;

public class AssetCheckService : ServiceBase, IAssetCheckService
{
    private readonly IDbContext dbContext;
    private readonly IAssetCheckRepository assetCheckRepository;
    private readonly IAssetAssignmentRepository assetAssignmentRepository;
    private readonly IPersonRepository personRepository;
    private readonly IPropertyService propertyService;
    private readonly IDateTimeProvider dateTimeProvider;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IPersonService personService;
    private readonly IAssetAssignmentService assetAssignmentService;
    private readonly ISmtpService smtpService;

    public AssetCheckService(
        ILogger<AssetCheckService> logger,
        IDbContext dbContext,
        IAssetCheckRepository assetCheckRepository,
        IAssetAssignmentRepository assetAssignmentRepository,
        IPersonRepository personRepository,
        IPropertyService propertyService,
        IDateTimeProvider dateTimeProvider,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IPersonService personService,
        IAssetAssignmentService assetAssignmentService,
        ISmtpService smtpService) : base(logger)
    {
        this.dbContext = dbContext;
        this.assetCheckRepository = assetCheckRepository;
        this.assetAssignmentRepository = assetAssignmentRepository;
        this.personRepository = personRepository;
        this.propertyService = propertyService;
        this.dateTimeProvider = dateTimeProvider;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.personService = personService;
        this.smtpService = smtpService;
        this.assetAssignmentService = assetAssignmentService;
    }

    public async Task RunAssetCheckAsync(CancellationToken cancellationToken)
    {
        logger.LogInformation("Starting asset check notification process.");

        // Without email configured the run ends here, before any settings are read or anything is
        // written to the database.
        if (!smtpService.IsSendingEmailsConfigured())
        {
            return;
        }

        var settings = await assetAssignmentService.GetAssetCheckSettingsAsync(cancellationToken);

        // Both settings must be on; otherwise the method finishes without doing anything else.
        if (settings.AssetConfirmationByResponsibleUsers && settings.SendNotificationForConfirmation)
        {
            string senderAddress = propertyService.MimerexStandardSenderAddress;
            int delayMinutes = propertyService.AM_AssetCheck_NotificationDelayMinutes;

            if (string.IsNullOrWhiteSpace(senderAddress))
            {
                logger.LogWarning("Asset check notifications cannot be sent because message sender is not set.");
                return;
            }

            var assets = await assetCheckRepository.GetAllPendingAssetsAsync(cancellationToken);
            // A responsible person id of 0 marks an asset with nobody to notify, so such assets
            // are dropped. The rest form one group, and later one email, per person.
            var assetGroups = assets.Where(aa => aa.ResponsiblePersonId != 0).GroupBy(aa => aa.ResponsiblePersonId);
            // The system person is recorded as the author of every notification log entry written
            // below.
            int systemPersonId = personService.GetSystem().iPersonId;

            foreach (var group in assetGroups)
            {
                logger.LogDebug("Processing asset check notifications for person ID {PersonId} with {AssetCount} assets.", group.Key, group.Count());
                
                try
                {
                    using (var scope = dbContext.GetScope())
                    {
                        // Each person gets a separate transaction, so the log entries of one group
                        // are committed together with that group's email step and independently of
                        // other groups.
                        scope.BeginTransaction();

                        bool skipGroup = false;
                        var assetsToNotice = new List<Mimerex.Service.Models.AM.AssetCheck.AssetCheckModel>();
                        var personId = group.Key;
                        var personEmail = personRepository.GetPersonEmailAddress(personId);

                        var personCulture = personService.GetCultureInfoOrDefaultFromId(personId);
                        var message = await assetCheckRepository.GetLocalizedAssetCheckMessageAsync(personCulture.LCID, cancellationToken);

                        foreach (var asset in group)
                        {
                            logger.LogTrace("Evaluating asset ID {AssetId} for notification.", asset.NodeId);

                            var lastNotification = await assetAssignmentRepository.LastNotificationAsync(
                                asset.NodeId,
                                API.AM.Model.Log.Kind.Notification,
                                API.AM.Model.Kind.KindCode.AssetCheck_Email_AssetCheckRequest,
                                cancellationToken);

                            // An asset needs a reminder when it was never notified or was changed
                            // after its last notification. For example, last notified at 08:00 and
                            // changed at 09:00 means it is added.
                            if (lastNotification == null || asset.ChangeDate > lastNotification)
                            {
                                assetsToNotice.Add(asset);
                            }

                            // The delay avoids notifying a person while their assets are still
                            // being edited. With a delay of 30 minutes, an asset changed 10
                            // minutes ago falls after now minus 30, so the whole group is skipped
                            // for this run, including assets already collected.
                            if (asset.ChangeDate > dateTimeProvider.UtcNow.AddMinutes(-delayMinutes))
                            {
                                skipGroup = true;
                                break;
                            }
                        }

                        // When a group is skipped, no notification is logged or sent for this
                        // person and CommitTransaction is not called.
                        if (skipGroup || !assetsToNotice.Any())
                        {
                            logger.LogTrace("Skipping notifications for person ID {PersonId} due to recent asset changes or notifications.", group.Key);
                            continue;
                        }

                        // Log entries are written before sending. If SendMessage throws, the catch
                        // runs before CommitTransaction is reached.
                        foreach (var asset in assetsToNotice)
                        {
                            await assetAssignmentRepository.LogNotificationAsync(
                                asset.NodeId,
                                systemPersonId,
                                API.AM.Model.Log.Kind.Notification,
                                API.AM.Model.Kind.KindCode.AssetCheck_Email_AssetCheckRequest,
                                cancellationToken);
                        }

                        // A person without an email address still gets the notification entries
                        // logged and committed, but no message is sent.
                        if (personEmail != null)
                        {
                            // The message is loaded anew for each group, so this replacement only
                            // affects the email for the current person.
                            message.Text = assetAssignmentService.ReplaceMyAsset(message.Text, message.MyAsset);
                            assetAssignmentService.SendMessage(senderAddress, message.Subject, message.Text, [personEmail]);
                        }

                        scope.CommitTransaction();
                    }
                }
                catch(Exception ex)
                {
                    // Errors are contained per person: they go to the tenant diagnostics log and
                    // the loop continues with the next group.
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error occurred while processing asset check notifications for person ID {PersonId}. Rolling back transaction.", group.Key);
                }
            }
        }
    }
}
