/*
 * Sends asset check notifications to the people responsible for pending assets. Pending assets are
 * grouped by responsible person, and each group runs in its own database scope and transaction.
 * Assets changed since their last notice are collected, and the group is dropped if any asset
 * changed within the configured delay. Otherwise one notice per collected asset is logged and a
 * localized message is mailed before the commit. An error in one group is logged, and the loop
 * moves on to the next person.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.AssetSettings;
using Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Providers;
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;
using System.Globalization;

namespace Mimerex.Service.Services.Implementation
{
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
            IAssetAssignmentService assetAssignmentService) : base(logger)
        {
            this.dbContext = dbContext;
            this.assetCheckRepository = assetCheckRepository;
            this.assetAssignmentRepository = assetAssignmentRepository;
            this.personRepository = personRepository;
            this.propertyService = propertyService;
            this.dateTimeProvider = dateTimeProvider;
            this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
            this.personService = personService;
            this.assetAssignmentService = assetAssignmentService;
        }

        public async Task RunAssetCheckAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Starting asset check notification process.");
            AssetCheckSettings settings = await assetAssignmentService.GetAssetCheckSettingsAsync(cancellationToken);

            // Both settings must be on. If either is off, the method returns after loading the
            // settings and touches no asset.
            if (settings.AssetConfirmationByResponsibleUsers && settings.SendNotificationForConfirmation)
            {
                string senderAddress = propertyService.MimerexStandardSenderAddress;
                int delayMinutes = propertyService.AM_AssetCheck_NotificationDelayMinutes;

                IEnumerable<Models.AM.AssetCheck.AssetCheckModel> pendingAssets = await assetCheckRepository.GetAllPendingAssetsAsync(cancellationToken);
                // Assets whose responsible person id is 0 are left out, so they never produce a
                // notification. Each remaining group key is a person id.
                IEnumerable<IGrouping<int, Models.AM.AssetCheck.AssetCheckModel>> assetsByPerson = pendingAssets
                    .Where(aa => aa.ResponsiblePersonId != 0)
                    .GroupBy(aa => aa.ResponsiblePersonId);

                // Notices are logged under the system person's id, which is fetched once for the
                // whole run.
                int systemPersonId = personService.GetSystem().iPersonId;

                foreach (IGrouping<int, Models.AM.AssetCheck.AssetCheckModel> group in assetsByPerson)
                {
                    logger.LogDebug("Processing asset check notifications for person ID {PersonId} with {AssetCount} assets.", group.Key, group.Count());
                    try
                    {
                        using (IConnectionScope scope = dbContext.GetScope())
                        {
                            scope.BeginTransaction();
                            bool skipGroup = false;
                            List<Models.AM.AssetCheck.AssetCheckModel> assetsToNotice = [];

                            int personId = group.Key;
                            string personEmail = personRepository.GetPersonEmailAddress(personId);
                            CultureInfo personCultureInfo = personService.GetCultureInfoOrDefaultFromId(personId);
                            MessageModel message = await assetCheckRepository.GetLocalizedAssetCheckMessageAsync(personCultureInfo.LCID, cancellationToken);

                            foreach (Models.AM.AssetCheck.AssetCheckModel asset in group)
                            {
                                logger.LogTrace("Evaluating asset ID {AssetId} for notification.", asset.NodeId);
                                DateTime? lastNoticeForAssetResponsiblePerson = await assetAssignmentRepository.LastNotificationAsync(asset.NodeId, Log.Kind.ToResponsiblePerson, KindCode.AssetCheck_ResponsibleApproval, cancellationToken);

                                // An asset needs a notice when it has never been noticed for this
                                // kind and code, or when it changed after the latest notice. For
                                // example, with a last notice at 09:00, a change at 10:00
                                // qualifies and a change at 08:00 does not.
                                if (lastNoticeForAssetResponsiblePerson is null || asset.ChangeDate > lastNoticeForAssetResponsiblePerson)
                                {
                                    assetsToNotice.Add(asset);
                                }

                                // Example: with a 10-minute delay and the time now 12:00, the
                                // cutoff is 11:50, so an asset changed at 11:55 skips the whole
                                // group. The break also stops the remaining assets from being
                                // evaluated.
                                if (asset.ChangeDate > dateTimeProvider.UtcNow.AddMinutes(-delayMinutes))
                                {
                                    // If the asset was changed recently, we skip this group.
                                    skipGroup = true;
                                    break;
                                }
                            }

                            // A group with nothing new to report is skipped as well. Leaving
                            // through continue means the commit below is never reached for this
                            // scope.
                            if (skipGroup || !assetsToNotice.Any())
                            {
                                logger.LogTrace("Skipping notifications for person ID {PersonId} due to recent asset changes or notifications.", group.Key);
                                continue;
                            }

                            // Notices are logged before the mail is sent, inside the same
                            // transaction. Once committed, the next run's last-notification check
                            // sees them and does not count these assets again.
                            foreach (Models.AM.AssetCheck.AssetCheckModel assetToNotice in assetsToNotice)
                                await assetAssignmentRepository.LogNotificationAsync(assetToNotice.NodeId, systemPersonId, Log.Kind.ToResponsiblePerson, KindCode.AssetCheck_ResponsibleApproval, cancellationToken);

                            // Without an email address the notices are still logged and committed,
                            // so these assets count as noticed even though no mail was sent.
                            if (personEmail is not null)
                            {
                                message.Text = assetAssignmentService.ReplaceMyAsset(message.Text, message.MyAsset);
                                assetAssignmentService.SendMessage(senderAddress, message.Subject, message.Text, [personEmail]);
                            }

                            scope.CommitTransaction();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged with the person id and swallowed, so the loop
                        // continues. The using block has already disposed the scope by the time
                        // this runs.
                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error occurred while processing asset check notifications for person ID {PersonId}. Rolling back transaction.", group.Key);
                    }
                }
            }
        }
    }
}
