/*
 * Polls the mailbox of every section that has Microsoft Graph change notifications enabled,
 * processes each new message and keeps per-message failure counts across runs. Action walks the
 * sections in turn. For each one, ProcessSectionAsync gets a client, checks the section's Graph
 * subscription and collects messages from the notification feed. Once an hour, or when the
 * subscription is New or SubscriptionMissed, it also does a full read, then hands each message to
 * ProcessMessageAsync. The two message dictionaries and messagesFound are instance state shared by
 * these methods and overwritten for each section. CheckPeriodSeconds backs off along periodSteps
 * while nothing is found.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.Service.Tasks
{
    class GraphMailInfoTask : PeriodicAfterPreviousTask
    {
        /// <summary>
        /// Delay ladder in seconds for SetDynamicSecPeriod; the index climbs one step per empty
        /// read and stops at the last entry, 10.
        /// </summary>
        private static readonly int[] periodSteps = { 1, 2, 4, 6, 8, 10 };
        private int currentPeriodStepIndex;
        /// <summary>
        /// Becomes true once any section yields messages in the current Action; it is reset at the
        /// start of Action and in a section's catch, so a failing later section clears a true set
        /// by an earlier one.
        /// </summary>
        private bool messagesFound;

        /// <summary>
        /// Failure counts keyed by Graph message id string for messages that came only from the
        /// full read; this same instance is handed to ReadMails on every full read.
        /// </summary>
        public IDictionary<string, int> failedNormalMails = new Dictionary<string, int>();
        /// <summary>
        /// Failure counts for messages found through change notifications; handed to
        /// GetMailsFromGraphInfoAsync for every section.
        /// </summary>
        public IDictionary<string, int> failedNotificationMails = new Dictionary<string, int>();

        /// <summary>
        /// Latest notification and full-read results for the section being processed;
        /// ProcessMessageAsync checks membership here to pick which failure counter to raise, so
        /// both are assigned before any message is processed.
        /// </summary>
        private IDictionary<MailIdentifierModel, MyMailMessageModel> messagesFromNotification = new Dictionary<MailIdentifierModel, MyMailMessageModel>();
        private IDictionary<MailIdentifierModel, MyMailMessageModel> messagesFromReadAll = new Dictionary<MailIdentifierModel, MyMailMessageModel>();

        private readonly IMailReaderProvider mailReaderProvider;
        private readonly IGraphMailInfoService graphMailInfoService;
        private readonly ISectionService sectionService;
        private readonly IGraphApiReaderService graphApiReaderService;
        private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
        private readonly IMessageService messageService;
        private readonly IGraphSubscriptionService graphSubscriptionService;
        private readonly IGraphSubscriptionSectionSettingsService graphSubscriptionSectionSettingsService;

        /// <summary>
        /// Starts at construction time, so the first hourly full read comes about an hour after
        /// startup unless a subscription is New or SubscriptionMissed.
        /// </summary>
        private DateTime lastNormalRun = DateTime.Now;

        protected override int PeriodSeconds => 1;
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
        /// <summary>
        /// Not a plain value: every access runs SetDynamicSecPeriod and moves the backoff index.
        /// </summary>
        protected override int CheckPeriodSeconds => SetDynamicSecPeriod();

        public GraphMailInfoTask(ILogger<GraphMailInfoTask> logger, IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationKeyService, IMailReaderProvider mailReaderProvider, IGraphMailInfoService graphMailInfoService,
            ISectionService sectionService, IGraphApiReaderService graphApiReaderService, ITenantDiagnosticsLogService tenantDiagnosticsLogService,
            IMessageService messageService, IGraphSubscriptionService graphSubscriptionService, IGraphSubscriptionSectionSettingsService graphSubscriptionSectionSettingsService
            ) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.mailReaderProvider = mailReaderProvider;
            this.graphMailInfoService = graphMailInfoService;
            this.sectionService = sectionService;
            this.graphApiReaderService = graphApiReaderService;
            this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
            this.messageService = messageService;
            this.graphSubscriptionService = graphSubscriptionService;
            this.graphSubscriptionSectionSettingsService = graphSubscriptionSectionSettingsService;
        }

        public async override Task Action(CancellationToken cancellationToken)
        {
            messagesFound = false;

            try
            {
                logger.LogInformation("Getting services with configured Microsoft Graph change notifications.");
                var sections = await sectionService.GetWithEnabledChangeNotificationsAsync(cancellationToken);

                foreach (var section in sections)
                {
                    // Cancellation is checked only between sections; inside a section the token is
                    // passed on to each call.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    await ProcessSectionAsync(section, cancellationToken);
                }

                // Updated only after all sections, so every section in this pass sees the same
                // hourly decision; if fetching the section list throws, the timestamp stays and
                // the next pass tries the full read again.
                if (IsTimeForNormalRun())
                    lastNormalRun = DateTime.Now;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error in GraphMailInfoTask.");
            }
        }

        private async Task ProcessSectionAsync(tHdSection section, CancellationToken cancellationToken)
        {
            // Everything is caught here, so one failing section does not stop the loop in Action.
            try
            {
                logger.LogInformation("Checking emails for service: {Service}", section.sHdSection);

                var reader = mailReaderProvider.GetMailReaderForSection(section);
                // The client is disposed when this method returns; a null client skips the section
                // silently.
                using var client = await reader.GetClientForSectionAsync(section, cancellationToken);

                if (client == null)
                    return;

                var subscriptionSectionSettings = graphSubscriptionSectionSettingsService.GetBySectionId(section.iHdSectionId);
                if (subscriptionSectionSettings?.GraphSubscriptionId == null)
                    return;

                var graphSubscription = await graphSubscriptionService.GetByIdAsync(subscriptionSectionSettings.GraphSubscriptionId.Value, cancellationToken);
                // Subscriptions in Error, NoChangeNotifications, InternalError or Deleted status
                // are not read at all, not even by the hourly full read.
                if (IsInAnyInvalidStatus(graphSubscription))
                    return;

                var changeNotificationAfterCreateOrRenew = IsSubscriptionNewOrMissed(graphSubscription);

                var notifications = await graphApiReaderService.GetMailsFromGraphInfoAsync(client, section, graphSubscription.Id, failedNotificationMails, cancellationToken);
                messagesFromNotification = notifications ?? new Dictionary<MailIdentifierModel, MyMailMessageModel>();

                IDictionary<MailIdentifierModel, MyMailMessageModel> messagesToProcess;
                if (IsTimeForNormalRun() || changeNotificationAfterCreateOrRenew)
                {
                    // A null result from the full read becomes an empty dictionary.
                    messagesFromReadAll = reader?.ReadMails(client, section, failedNormalMails, cancellationToken) ?? new Dictionary<MailIdentifierModel, MyMailMessageModel>();

                    // MS Graph uses two distinct modes for finding new emails for a configured service:
                    // 1. Change notifications: Near real-time, more accurate, less server load.
                    //    Typically sent immediately upon email arrival. Relies on a subscription object.
                    // 2. readAll method: This mode regularly checks everything and correctly detects unprocessed emails.
                    //    It can also correctly detect an email that was marked as unread after being read.
                    // A fallback mechanism is in place because there are known cases where MS cannot correctly deliver change notifications
                    // to the service for different reasons-> the readAll method is executed once an hour
                    // and whenever the subscription is new or was missed.
                    messagesToProcess = MergeUniqueByGraphMessageId(messagesFromNotification, messagesFromReadAll);
                }
                else
                {
                    // Only a GraphApiClient gets SetTargetFolder on this path; other client types
                    // skip it.
                    if (client is GraphApiClient graphClient)
                        graphApiReaderService.SetTargetFolder(graphClient, section);

                    messagesToProcess = messagesFromNotification;
                    // Cleared so that failures in this pass are not counted against an earlier
                    // section's full-read set.
                    messagesFromReadAll.Clear();
                }

                if (messagesToProcess != null && messagesToProcess.Count > 0)
                {
                    // Set even if every message then fails, which keeps the backoff at its
                    // shortest step.
                    messagesFound = true;
                    foreach (var mailIdentifier in messagesToProcess)
                        await ProcessMessageAsync(section, client, mailIdentifier.Key, mailIdentifier.Value, cancellationToken);
                }

                // Reached only when nothing above threw, so a section-level failure leaves a New
                // or SubscriptionMissed status in place and the next pass repeats the full read.
                if (changeNotificationAfterCreateOrRenew)
                    await graphSubscriptionService.UpdateStatusAsync(graphSubscription.Id, GraphSubscriptionStatus.GraphSubscriptionStatusId.Ok, cancellationToken);
            }
            catch (Exception ex)
            {
                messagesFound = false;

                ex.Data.Add("Mode", LogHelper.GetModeFromSection(section));
                LogHelper.FetchSectionInfoIntoException(section, ex);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while reading emails.");
            }
        }

        private async Task ProcessMessageAsync(tHdSection section, IEmailClient client, MailIdentifierModel mailIdentifier, MyMailMessageModel myMailMessage, CancellationToken cancellationToken)
        {
            try
            {
                // The mail is marked processed and recorded only after ProcessReceivedAsync
                // succeeds; if it throws, neither step runs and the failure is counted instead.
                await messageService.ProcessReceivedAsync(myMailMessage, section, cancellationToken);

                graphApiReaderService.UpdateProcessedMail(client, mailIdentifier, section);
                await graphMailInfoService.InsertOrUpdateAsync(mailIdentifier.GraphMessageId?.ToString(), cancellationToken);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Mode", LogHelper.GetModeFromSection(section));
                LogHelper.FetchSectionInfoIntoException(section, ex);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while processing email.");

                var messageId = mailIdentifier.GraphMessageId?.ToString() ?? string.Empty;
                // A message present in both sets counts as a notification failure, and as a
                // full-read failure only when it came solely from the full read. Example: the
                // first failure adds the id with 1, and the next failure of the same id raises it
                // to 2.
                if (messagesFromNotification.ContainsKey(mailIdentifier))
                {
                    if (!failedNotificationMails.TryGetValue(messageId, out int value))
                        failedNotificationMails.Add(messageId, 1);
                    else
                        failedNotificationMails[messageId] = ++value;
                }
                else if (messagesFromReadAll.ContainsKey(mailIdentifier) && !messagesFromNotification.ContainsKey(mailIdentifier))
                {
                    if (!failedNormalMails.TryGetValue(messageId, out int value))
                        failedNormalMails.Add(messageId, 1);
                    else
                        failedNormalMails[messageId] = ++value;
                }

                // The exception message is stored against the id in every failure case, even when
                // neither counter changed.
                await graphMailInfoService.InsertOrUpdateMailErrorDataAsync(messageId, ex.Message, cancellationToken);
            }
        }

        /// <summary>
        /// Keeps every primary entry and adds only those secondary entries whose Graph id string is
        /// not among the primary ids. Example: primary ids A and B with secondary ids B and C give
        /// A and B from primary plus C from secondary. Null ids compare equal to each other.
        /// </summary>
        private static Dictionary<MailIdentifierModel, MyMailMessageModel> MergeUniqueByGraphMessageId(
            IDictionary<MailIdentifierModel, MyMailMessageModel> primary,
            IDictionary<MailIdentifierModel, MyMailMessageModel> secondary)
        {
            var existingIds = primary.Keys.Select(k => k.GraphMessageId?.ToString()).ToHashSet();

            return primary
                .Concat(secondary.Where(m => !existingIds.Contains(m.Key.GraphMessageId?.ToString())))
                .ToDictionary(m => m.Key, m => m.Value);
        }

        private static bool IsSubscriptionNewOrMissed(GraphSubscription graphSubscription) => (GraphSubscriptionStatus.GraphSubscriptionStatusId)graphSubscription.GraphSubscriptionStatusId switch
        {
            GraphSubscriptionStatus.GraphSubscriptionStatusId.New or GraphSubscriptionStatus.GraphSubscriptionStatusId.SubscriptionMissed => true,
            _ => false,
        };

        private static bool IsInAnyInvalidStatus(GraphSubscription graphSubscription) => (GraphSubscriptionStatus.GraphSubscriptionStatusId)graphSubscription.GraphSubscriptionStatusId switch
        {
            GraphSubscriptionStatus.GraphSubscriptionStatusId.Error or GraphSubscriptionStatus.GraphSubscriptionStatusId.NoChangeNotifications
                or GraphSubscriptionStatus.GraphSubscriptionStatusId.InternalError or GraphSubscriptionStatus.GraphSubscriptionStatusId.Deleted => true,
            _ => false,
        };

        private bool IsTimeForNormalRun() => (DateTime.Now - lastNormalRun).TotalHours >= 1;

        /// <returns>Number of seconds until the next check</returns>
        private int SetDynamicSecPeriod()
        {
            // Example: after a pass with messages the delay is 1, and consecutive empty reads then
            // give 2, 4, 6, 8, 10, 10 seconds; starting at index 0 with no messages, the first
            // read already returns 2.
            if (messagesFound)
                currentPeriodStepIndex = 0;
            else
                currentPeriodStepIndex = Math.Min(currentPeriodStepIndex + 1, periodSteps.Length - 1);

            return periodSteps[currentPeriodStepIndex];
        }

        protected override bool IsActivatedCore()
        {
            logger.LogDebug("Checking activation.");

            return IsSDActivated();
        }
    }
}
