/*
 * Polls each section that has Microsoft Graph change notifications enabled and reads the mails
 * announced for its subscription. Once an hour, or when the subscription is New or Missed, it also
 * reads the whole mailbox and merges both sets by Graph message id. Action walks the sections, and
 * ProcessSectionAsync opens a mail client, checks the subscription status and hands each message
 * to ProcessMessageAsync. ProcessMessageAsync processes the message, marks it and records it.
 * Between runs the task instance keeps the failure counters per message id, the time of the last
 * hourly read and the backoff index that sets the wait between checks.
 */
using Mimerex.API.Common.Service;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Providers;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    internal class GraphMailInfoTask(ILogger<GraphMailInfoTask> logger,
        IServiceScopeFactory serviceScopeFactory,
        IActivationKeyService activationKeyService,
        IMailReaderProvider mailReaderProvider,
        IGraphMailInfoService graphMailInfoService,
        ISectionService sectionService,
        IGraphApiReaderService graphApiReaderService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IMessageService messageService,
        IGraphSubscriptionService graphSubscriptionService,
        IGraphSubscriptionSectionSettingsService graphSubscriptionSectionSettingsService) : PeriodicAfterPreviousTask(logger, serviceScopeFactory, activationKeyService)
    {
        protected override int PeriodSeconds => 1;
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        /// <summary>
        /// Each read of this property calls SetDynamicSecPeriod, which changes
        /// currentPeriodStepIndex, so reading it has a side effect.
        /// </summary>
        protected override int CheckPeriodSeconds => SetDynamicSecPeriod();
        private int currentPeriodStepIndex = 0;
        private bool messagesFound = false;
        /// <summary>
        /// Backoff steps in seconds: the index goes back to 0 after a run that found messages, and
        /// after a run that found none it moves one step up, capped at the last entry.
        /// </summary>
        private static readonly int[] periodSteps = [1, 2, 4, 6, 8, 10];

        /// <summary>
        /// Failure counts are keyed by the Graph message id string, or the empty string when the id
        /// is null, with one map for mailbox reads and one for notification reads. They live on the
        /// task instance, so counts carry over between runs, and both are handed to the readers on
        /// each read.
        /// </summary>
        public IDictionary<string, int> failedNormalMails = new Dictionary<string, int>();
        public IDictionary<string, int> failedNotificationMails = new Dictionary<string, int>();

        /// <summary>
        /// Both maps are replaced for each section and hold that section's messages;
        /// ProcessMessageAsync checks them to decide which failure map to increment.
        /// </summary>
        private IDictionary<MailIdentifierModel, MyMailMessageModel> messagesFromNotification = new Dictionary<MailIdentifierModel, MyMailMessageModel>();
        private IDictionary<MailIdentifierModel, MyMailMessageModel> messagesFromReadAll = new Dictionary<MailIdentifierModel, MyMailMessageModel>();
        /// <summary>
        /// Set to the construction time, so the first hourly mailbox read happens an hour after
        /// start unless a subscription is New or Missed.
        /// </summary>
        private DateTime lastNormalRun = DateTime.Now;

        public override async Task Action(CancellationToken cancellationToken)
        {
            messagesFound = false; //only gets updated for a successful section

            try
            {
                logger.LogInformation("Getting services with configured Microsoft Graph change notifications.");

                IEnumerable<Model.Database.tHdSection> sections = await sectionService.GetWithEnabledChangeNotificationsAsync(cancellationToken);
                foreach (var section in sections)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // ProcessSectionAsync catches its own exceptions, so one failing section does
                    // not stop the loop over the rest.
                    await ProcessSectionAsync(section, cancellationToken);
                }

                // lastNormalRun is changed only after the loop, so every section in one run gets
                // the same IsTimeForNormalRun answer; the update also happens when the loop ended
                // early through cancellation.
                if (IsTimeForNormalRun())
                {
                    lastNormalRun = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error in GraphMailInfoTask.");
            }
        }

        private async Task ProcessSectionAsync(Model.Database.tHdSection section, CancellationToken cancellationToken)
        {
            try
            {
                logger.LogInformation("Checking emails for service: {Service}", section.sHdSection);

                var reader = mailReaderProvider.GetMailReaderForSection(section);
                using IEmailClient client = await reader.GetClientForSectionAsync(section, cancellationToken);

                if (client == null)
                {
                    return;
                }

                var graphSubscriptionSectionSettings = graphSubscriptionSectionSettingsService.GetBySectionId(section.iHdSectionId);

                if (graphSubscriptionSectionSettings == null || !graphSubscriptionSectionSettings.GraphSubscriptionId.HasValue)
                {
                    return;
                }

                var graphSubscription = await graphSubscriptionService.GetByIdAsync(graphSubscriptionSectionSettings.GraphSubscriptionId.Value, cancellationToken);


                if (IsInAnyInvalidStatus(graphSubscription))
                {
                    return;
                }

                bool isSubscriptionNewOrMissed = IsSubscriptionNewOrMissed(graphSubscription);

                // A null result from the notification reader becomes an empty map, so the code
                // below can count and look up keys without null checks.
                messagesFromNotification = await graphApiReaderService.GetMailsFromGraphInfoAsync(client, section, graphSubscription.Id, failedNotificationMails, cancellationToken) ?? new Dictionary<MailIdentifierModel, MyMailMessageModel>();
                
                IDictionary<MailIdentifierModel, MyMailMessageModel>? extraMessagesResult;
                
                // The whole mailbox is read as well for a New or Missed subscription, or once an
                // hour has passed since lastNormalRun; otherwise only notified mails are handled.
                if (IsTimeForNormalRun() || isSubscriptionNewOrMissed)
                {
                    messagesFromReadAll = reader?.ReadMails(client, section, failedNormalMails, cancellationToken) ?? new Dictionary<MailIdentifierModel, MyMailMessageModel>();

                    extraMessagesResult = MergeUniqueByGraphMessageId(messagesFromNotification, messagesFromReadAll);
                }
                else //read only notification messages
                {
                    extraMessagesResult = messagesFromNotification;

                    // Clearing keeps messages read for an earlier section or run out of the
                    // failure-map choice in ProcessMessageAsync.
                    messagesFromReadAll.Clear();
                }
                
                if (extraMessagesResult != null && extraMessagesResult.Count > 0)
                {
                    messagesFound = true;

                    foreach (var message in extraMessagesResult)
                    {
                        await ProcessMessageAsync(section, client, message.Key, message.Value, cancellationToken);
                    }
                }

                // The status moves to Connected only after the messages were handed on; since
                // ProcessMessageAsync catches its own errors, single failed messages do not block
                // this update.
                if (isSubscriptionNewOrMissed)
                {
                    await graphSubscriptionService.UpdateStatusAsync(graphSubscription.Id, Model.Database.GraphSubscriptionStatus.GraphSubscriptionStatusId.Connected, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Any section error clears messagesFound, even if an earlier section in the same
                // run had set it, so the next SetDynamicSecPeriod call moves the index a step up.
                messagesFound = false;

                ex.Data.Add("Mode", LogHelper.GetModeFromSection(section));
                LogHelper.FetchSectionInfoIntoException(section, ex);

                var diagnosticsLogger = tenantDiagnosticsLogService.GetDiagnosticsLogger();
                diagnosticsLogger.Error(ex, "Error while reading emails.");
            }
        }

        private async Task ProcessMessageAsync(Model.Database.tHdSection section, IEmailClient client, MailIdentifierModel mailIdentifier, MyMailMessageModel myMailMessage, CancellationToken cancellationToken)
        {
            try
            {
                // The three steps run in order, and an exception at any of them takes the error
                // path below, even one raised after ProcessReceivedAsync has succeeded.
                await messageService.ProcessReceivedAsync(myMailMessage, section, cancellationToken);

                //this also deletes/marks processed
                graphApiReaderService.UpdateProcessedMail(client, mailIdentifier, section);

                await graphMailInfoService.InsertOrUpdateAsync(mailIdentifier.GraphMessageId?.ToString(), cancellationToken);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Mode", LogHelper.GetModeFromSection(section));
                LogHelper.FetchSectionInfoIntoException(section, ex);

                var diagnosticsLogger = tenantDiagnosticsLogService.GetDiagnosticsLogger();
                diagnosticsLogger.Error(ex, "Error while processing email.");

                // Messages without a Graph message id all share the empty-string key, so their
                // failures add up under one entry.
                var mailIdentifierString = mailIdentifier.GraphMessageId?.ToString() ?? string.Empty;

                // A message from the notification read is counted in failedNotificationMails even
                // if the mailbox read returned it too; otherwise it counts in failedNormalMails,
                // and a message in neither map is not counted. Example: the first failure for an
                // id stores 1 and the next stores 2.
                if (messagesFromNotification.ContainsKey(mailIdentifier))
                {
                    if (!failedNotificationMails.TryGetValue(mailIdentifierString, out int count))
                    {
                        // Not in the dictionary, so add it
                        failedNotificationMails.Add(mailIdentifierString, 1);
                    }
                    else
                    {
                        // Found, increment the count
                        failedNotificationMails[mailIdentifierString] = ++count; // Increment and assign to dictionary
                    }

                }
                else if (messagesFromReadAll.ContainsKey(mailIdentifier) && !messagesFromNotification.ContainsKey(mailIdentifier))
                {
                    if (!failedNormalMails.TryGetValue(mailIdentifierString, out int count))
                    {
                        // Not in the dictionary, so add it
                        failedNormalMails.Add(mailIdentifierString, 1);
                    }
                    else
                    {
                        // Found, increment the count
                        failedNormalMails[mailIdentifierString] = ++count; // Increment and assign to dictionary
                    }
                }

                // The error text is stored for the id in every failure case, whichever counter was
                // changed.
                await graphMailInfoService.InsertOrUpdateMailErrorDataAsync(mailIdentifierString, ex.Message, cancellationToken);
            }
        }

        /// <summary>
        /// If the GraphSubscription has status New or Missed, it must always run the normal mail reader as well
        /// </summary>
        /// <param name="graphSubscription"></param>
        /// <returns></returns>
        private static bool IsSubscriptionNewOrMissed(Model.Database.GraphSubscription graphSubscription)
        {
            // Only New and Missed give true; every other status, including Connected, gives false.
            return graphSubscription.GraphSubscriptionStatusId switch
            {
                Model.Database.GraphSubscriptionStatus.GraphSubscriptionStatusId.New or Model.Database.GraphSubscriptionStatus.GraphSubscriptionStatusId.Missed => true,
                _ => false
            };
        }
        /// <summary>
        /// If the GraphSubscription has status in this list, it never runs
        /// </summary>
        /// <param name="graphSubscription"></param>
        /// <returns></returns>
        private static bool IsInAnyInvalidStatus(Model.Database.GraphSubscription graphSubscription)
        {
            return graphSubscription.GraphSubscriptionStatusId switch
            {
                Model.Database.GraphSubscriptionStatus.GraphSubscriptionStatusId.Error
                or Model.Database.GraphSubscriptionStatus.GraphSubscriptionStatusId.Unreachable
                or Model.Database.GraphSubscriptionStatus.GraphSubscriptionStatusId.Inactive
                or Model.Database.GraphSubscriptionStatus.GraphSubscriptionStatusId.Updating
                 => true,
                _ => false
            };
        }

        private bool IsTimeForNormalRun()
        {
            // Compares local times: at 59 minutes since lastNormalRun, TotalHours is about 0.98
            // and the result is false, while at 60 minutes it is true.
            return (DateTime.Now - lastNormalRun).TotalHours >= 1; //do not change this from 1 hour
        }
        /// <summary>
        /// Keeps every entry of primary and adds each entry of secondary whose Graph message id
        /// string is not among primary's ids. Example: primary ids A and B with secondary ids B and
        /// C give A and B from primary plus C from secondary. Ids are compared as strings, with a
        /// missing id compared as null, so if any primary entry lacks an id then no secondary entry
        /// without an id is added.
        /// </summary>
        private static Dictionary<MailIdentifierModel, MyMailMessageModel> MergeUniqueByGraphMessageId(IDictionary<MailIdentifierModel, MyMailMessageModel> primary, IDictionary<MailIdentifierModel, MyMailMessageModel> secondary)
        {
            var existingIds = primary.Keys
                .Select(k => k.GraphMessageId?.ToString())
                .ToHashSet();

            return primary
                .Concat(secondary.Where(m => !existingIds.Contains(m.Key.GraphMessageId?.ToString())))
                .ToDictionary(m => m.Key, m => m.Value);
        }

        #region OVERRIDES

        private int SetDynamicSecPeriod()
        {
            // Example starting at index 0 with no messages found: successive calls return 2, 4, 6,
            // 8 and 10, then stay at 10. A single call after a run that found messages returns 1.
            if (messagesFound)
            {
                currentPeriodStepIndex = 0; //reset to min sec
            }
            else
            {
                currentPeriodStepIndex = Math.Min(currentPeriodStepIndex + 1, periodSteps.Length - 1); //+1 but not more than len-1
            }

            return periodSteps[currentPeriodStepIndex];
        }

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            return this.IsSDActivated();
        }

        #endregion
    }
}
