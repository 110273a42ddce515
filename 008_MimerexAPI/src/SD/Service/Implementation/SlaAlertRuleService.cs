/*
 * Scans SLA alert rules and turns tickets that have crossed a rule's threshold into ticket alerts,
 * alert log rows, queued emails and Teams notifications. ProcessAndSendAlerts loads every rule and
 * handles display-only rules, immediate email rules and daily summary rules in three separate
 * passes, and guards each rule so that one failure is only logged. CreateAlertDataProvider picks a
 * nested AlertDataProvider subclass for each rule kind. The provider supplies the expired-ticket
 * queries, alert type, expiry hours, localized texts and log rows. The outer service owns
 * transactions, mail addressing, language switching and Teams delivery.
 */
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.Global.Performance;
using Mimerex.Global.Performance.Models;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using MailAddress = Rebex.Mime.Headers.MailAddress;

namespace Mimerex.API.SD.Service.Implementation
{
    /// <summary>
    /// Implements ISlaAlertRuleService. The nested provider classes reach the private repositories
    /// below through their serviceInstance reference, which C# allows for nested types.
    /// </summary>
    internal class SlaAlertRuleService : ServiceBase, ISlaAlertRuleService
    {
        /// <summary>
        /// Upper bound for mail subjects. Non-summary mails subtract the tag length and three
        /// characters for " (" and ")" from it. Summary subjects are trimmed to it directly.
        /// </summary>
        private const int MessageLengthLimit = 150;
        /// <summary>
        /// Besides this class's own methods, the nested providers read slaAlertRuleRepository,
        /// ticketRepository, personService, propertyRepository, notificationHelperService,
        /// actService and ticketTaskService through serviceInstance. Removing or renaming one of
        /// these fields therefore affects provider code further down.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly ISlaAlertRuleRepository slaAlertRuleRepository;
        private readonly ISlaAlertRepository slaAlertRepository;
        private readonly ITicketAlertRepository ticketAlertRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly IOpeningHoursRepository openingHoursRepository;
        private readonly ISlaRepository slaRepository;
        private readonly IDbRepository dbRepository;
        private readonly IPersonService personService;
        private readonly IPropertyRepository propertyRepository;
        private readonly IMailQueueService mailQueueService;
        private readonly IActService actService;
        private readonly IPersonRepository personRepository;
        private readonly ITeamsNotificationService teamsNotificationService;
        private readonly INotificationHelperService notificationHelperService;
        private readonly IProfileValueService profileValueService;
        private readonly IPerformanceService performanceService;
        private readonly ITicketTaskService ticketTaskService;

        /// <summary>
        /// Only stores the dependencies. Nothing is checked here, so a null dependency first shows
        /// up when a method uses it.
        /// </summary>
        public SlaAlertRuleService(IDbContext dbContext, ISlaAlertRuleRepository slaAlertRuleRepository, ISlaAlertRepository slaAlertRepository, ITicketAlertRepository ticketAlertRepository, ITicketRepository ticketRepository, IOpeningHoursRepository openingHoursRepository, ISlaRepository slaRepository, IDbRepository dbRepository, IPersonService personService, IPropertyRepository propertyRepository, IMailQueueService mailQueueService, IActService actService, ITeamsNotificationService teamsNotificationService, IPersonRepository personRepository, INotificationHelperService notificationHelperService, IProfileValueService profileValueService, IPerformanceService performanceService, ITicketTaskService ticketTaskService)
        {
            this.dbContext = dbContext;
            this.slaAlertRuleRepository = slaAlertRuleRepository;
            this.slaAlertRepository = slaAlertRepository;
            this.ticketAlertRepository = ticketAlertRepository;
            this.ticketRepository = ticketRepository;
            this.openingHoursRepository = openingHoursRepository;
            this.slaRepository = slaRepository;
            this.dbRepository = dbRepository;
            this.personService = personService;
            this.propertyRepository = propertyRepository;
            this.mailQueueService = mailQueueService;
            this.actService = actService;
            this.teamsNotificationService = teamsNotificationService;
            this.personRepository = personRepository;
            this.notificationHelperService = notificationHelperService;
            this.profileValueService = profileValueService;
            this.performanceService = performanceService;
            this.ticketTaskService = ticketTaskService;
        }

        #region ISlaAlertRuleService

        /// <summary>
        /// Entry point of one processing run. Rules are fetched once and split by SendByEmail and
        /// fSummarySendHour into three disjoint groups, handled in this order: display-only,
        /// immediate email, summary. A rule with SendByEmail false goes to the display-only pass
        /// whatever its fSummarySendHour holds.
        /// </summary>
        public void ProcessAndSendAlerts()
        {
            // One stopwatch is reused for every rule. Restart before each rule and Stop after it
            // keep each measurement per rule, while start records the UTC wall-clock start that
            // goes into the same record.
            var stopwatch = new Stopwatch();

            // The system person's id is attached to every performance record written during this
            // run.
            var systemId = personRepository.GetSystem().iPersonId;

            // Caches shared by all immediate email rules in this run: the first is keyed by SLA
            // id, the second by opening-hours id. Both are created fresh on every call, so a
            // change in opening-hours state is seen on the next run.
            var slaOpeningHoursActiveCache = new Dictionary<int, bool>();
            var openingHoursActiveCache = new Dictionary<int, bool>();

            Log.Trace("");
            // allAlertRules is enumerated once by each of the three Where filters below.
            var allAlertRules = slaAlertRuleRepository.GetAll();

            foreach (var alertRule in allAlertRules.Where(rule => !rule.SendByEmail))
            {
                // Each rule runs in its own try block. An exception, including the one
                // CreateAlertDataProvider throws for an unknown rule type, is logged with the rule
                // id, and the loop continues with the next rule.
                try
                {
                    var start = DateTime.UtcNow;
                    stopwatch.Restart();
                    ProcessDisplayOnlyRule(alertRule);
                    stopwatch.Stop();

                    // A performance record is written only when performanceService asks for this
                    // operation type. The rule id travels along as AlertRuleId operation data.
                    if (performanceService.ShouldWriteRecord(AppOperation.OperationType.SlaAlertDisplayOnly))
                    {
                        performanceService.CreateAndAddPerfRecord(
                            AppOperation.OperationType.SlaAlertDisplayOnly,
                            new[] { new AppOperationData("AlertRuleId", alertRule.id) },
                            start,
                            stopwatch,
                            null,
                            systemId
                        );
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during sending display only SLA alerts. Alert rule ID: {AlertRuleId}.", alertRule.id);
                }
            }

            // Immediate email rules have SendByEmail set and no summary hour. They share the
            // opening-hours caches, so an SLA used by several rules is resolved once per run.
            foreach (var alertRule in allAlertRules.Where(rule => rule.SendByEmail && !rule.fSummarySendHour.HasValue))
            {
                try
                {
                    var start = DateTime.UtcNow;
                    stopwatch.Restart();
                    ProcessNonsummaryEmailRule(alertRule, slaOpeningHoursActiveCache, openingHoursActiveCache);
                    stopwatch.Stop();

                    if (performanceService.ShouldWriteRecord(AppOperation.OperationType.SlaAlertSendingNonSummary))
                    {
                        performanceService.CreateAndAddPerfRecord(
                            AppOperation.OperationType.SlaAlertSendingNonSummary,
                            new[] { new AppOperationData("AlertRuleId", alertRule.id) },
                            start,
                            stopwatch,
                            null,
                            systemId
                        );
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during sending non-summary SLA alerts. Alert rule ID: {AlertRuleId}.", alertRule.id);
                }
            }

            // Summary rules have SendByEmail set and a summary hour. ProcessSummaryEmailRule
            // itself decides whether today's send time has been reached.
            foreach (var alertRule in allAlertRules.Where(rule => rule.SendByEmail && rule.fSummarySendHour.HasValue))
            {
                try
                {
                    var start = DateTime.UtcNow;
                    stopwatch.Restart();
                    ProcessSummaryEmailRule(alertRule);
                    stopwatch.Stop();

                    if (performanceService.ShouldWriteRecord(AppOperation.OperationType.SlaAlertSendingSummary))
                    {
                        performanceService.CreateAndAddPerfRecord(
                            AppOperation.OperationType.SlaAlertSendingSummary,
                            new[] { new AppOperationData("AlertRuleId", alertRule.id) },
                            start,
                            stopwatch,
                            null,
                            systemId
                        );
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during sending summary SLA alerts. Alert rule ID: {AlertRuleId}.", alertRule.id);
                }
            }
        }

        #endregion

        #region UI stuff

        /// <summary>
        /// Display-only rules write a ticket alert and an alert log row for each expired ticket,
        /// and send no mail or Teams message. A ticket is skipped when ticketAlertRepository
        /// already holds an alert with the same ticket, alert type, severity and expiry hours.
        /// Because of that check, repeated runs do not stack identical alerts.
        /// </summary>
        private void ProcessDisplayOnlyRule(tSlaAlertRule alertRule)
        {
            Log.Trace("Processing display only SLA alert rule {AlertRuleId}", alertRule.id);
            var alertDataProvider = CreateAlertDataProvider(alertRule);
            // expireHours depends only on the rule, so it is read once. It is used in the
            // duplicate check and, through WriteAlertToTicket, as Param1 of the stored alert.
            var expiredTickets = alertDataProvider.GetExpiredTickets();
            var expireHours = alertDataProvider.GetExpireHours();

            foreach (var iHdTicketId in expiredTickets)
            {
                var ticketId = iHdTicketId.TicketId;
                // The alert type can differ from ticket to ticket. For internal-target rules, a
                // row flagged IsCurrentTask maps to the task variant of the type.
                var alertTypeId = alertDataProvider.GetAlertTypeId(iHdTicketId.IsCurrentTask);

                if (ticketAlertRepository.ExistByParams(ticketId, alertTypeId, alertRule.TicketAlertSeverityId, expireHours))
                {
                    continue;
                }

                // Each ticket gets its own scope and transaction, so the ticket alert and its log
                // row are committed together. If either insert throws, the exception leaves this
                // loop before the commit and reaches the per-rule handler in ProcessAndSendAlerts.
                // The remaining tickets of the rule then wait for the next run.
                using var coreDbScope = dbContext.GetScope();
                coreDbScope.BeginTransaction();

                WriteAlertToTicket(ticketId, alertRule, alertDataProvider, iHdTicketId.IsCurrentTask);
                // An empty recipient string is passed rather than null, because LogAlert writes
                // nothing only when it gets null.
                LogAlert(ticketId, string.Empty, alertRule, alertDataProvider, iHdTicketId.IsCurrentTask);

                coreDbScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Handles immediate email rules. For each expired ticket it writes one ticket alert, sends
        /// every recipient an email and a Teams notification, and logs one alert row listing all
        /// recipients, all inside one transaction per ticket.
        /// </summary>
        private void ProcessNonsummaryEmailRule(tSlaAlertRule alertRule, Dictionary<int, bool> slaOpeningHoursActiveCache, Dictionary<int, bool> openingHoursActiveCache)
        {
            Log.Trace("Processing nonsummary email SLA alert rule {AlertRuleId}", alertRule.id);
            var alertDataProvider = CreateAlertDataProvider(alertRule);

            // Don't send the emails when respecting opening hours
            //   and the rule is not supposed to currently send emails
            if (!IsSlaOpeningHoursActive(alertRule.liSlaId, slaOpeningHoursActiveCache, openingHoursActiveCache))
            {
                return;
            }

            // The rows come one per ticket and recipient pair. Grouping by iHdTicketId lets the
            // ticket alert be written once, however many people are notified about that ticket.
            var expiredTicketsWithRecipients = alertDataProvider.GetExpiredTicketsWithRecipients();
            var groupByTicket = expiredTicketsWithRecipients.GroupBy(item => item.iHdTicketId);
            foreach (var recipientTickets in groupByTicket)
            {
                using var coreDbScope = dbContext.GetScope();
                coreDbScope.BeginTransaction();

                // The first row's IsCurrentTask decides the alert type and log details for the
                // whole ticket. A group from GroupBy is never empty, so the false fallback is not
                // reached.
                var isCurrentTask = recipientTickets.FirstOrDefault()?.IsCurrentTask ?? false;
                WriteAlertToTicket(recipientTickets.Key, alertRule, alertDataProvider, isCurrentTask);

                // Send failures are caught per recipient, so the other recipients still get their
                // mail and the ticket alert still commits. errorText keeps only the text of the
                // last exception, and it ends up in the log row's sError.
                string errorText = null;
                foreach (var recipient in recipientTickets)
                {
                    try
                    {
                        // Exceptions from the Teams call, the person and ticket lookups and mail
                        // queuing all land in the catch below.
                        MakeAndSendNonSummaryEmail(recipient, alertRule, alertDataProvider);
                    }
                    catch (Exception ex)
                    {
                        errorText = ex.ToString();
                    }
                }

                // Reduce combines the group's sPersonEmail values with "; " as separator. That
                // string becomes the log row's recipient list.
                var toAll = recipientTickets.Reduce("; ", recipient => recipient.sPersonEmail);
                LogAlert(recipientTickets.Key, toAll, alertRule, alertDataProvider, isCurrentTask, errorText);
                coreDbScope.CommitTransaction();
            }
        }

        /// <summary>
        /// Sends one recipient's immediate alert while the thread language is switched to the
        /// recipient's locale, or to the database default, until the method returns. Teams goes
        /// first and does not depend on any email check. The email is queued only for a person
        /// found by the unique email lookup whose SendNotificationByEmail profile value is not 0,
        /// and only when both addresses parse.
        /// </summary>
        private void MakeAndSendNonSummaryEmail(AlertRecipientBaseInfo recipient, tSlaAlertRule alertRule, AlertDataProvider alertDataProvider)
        {
            using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(LanguageWithFallback(recipient.iPersonLocaleId));

            // The lookup may find nobody. In that case no email is sent, but a Teams message can
            // still reach the person given by liToPersonId.
            var person = personRepository.GetByEmailUnique(recipient.sPersonEmail);
            var ticket = ticketRepository.GetById(recipient.iHdTicketId);

            SendTeamsAlertNotification(person, recipient, ticket);

            if (person is not null)
            {
                // A missing profile value counts as -1, so email goes out unless the person has
                // stored exactly 0.
                if ((profileValueService.Get(person.iPersonId, ProfileValueEntry.SendNotificationByEmail.Path, false)?.IntValue ?? -1) != 0)
                {
                    // The subject is the ticket name followed by " (tag)". Three characters are
                    // reserved for the space and the brackets: with a 6-character tag, the ticket
                    // name gets 150 - 6 - 3 = 141 characters.
                    var recalcLength = MessageLengthLimit - recipient.sTag.Length - 3;
                    var mailSubject = recipient.sHdTicket;
                    if (mailSubject.Length > recalcLength)
                    {
                        mailSubject = recipient.sHdTicket.TrimToLength(recalcLength);
                    }

                    // The section's email is the From address and carries no display name. The
                    // recipient gets sPerson as display name. When MakeMailAddress returns null
                    // for either address, nothing is queued and no exception reaches
                    // ProcessNonsummaryEmailRule.
                    var sender = MakeMailAddress(recipient.sHdSectionEmail);
                    var receiver = MakeMailAddress(recipient.sPersonEmail, recipient.sPerson);
                    if (sender is null || receiver is null)
                    {
                        return;
                    }

                    // HTML and plain text bodies are both produced from the same text, with UTF-8
                    // as the charset.
                    var message = new MailMessage()
                    {
                        DefaultCharset = Encoding.UTF8,
                        Subject = $"{mailSubject} ({recipient.sTag})",
                        BodyHtml = PlainTextToHtml(recipient.NonsummaryMailBody),
                        BodyText = recipient.NonsummaryMailBody,
                        From = sender,
                        To = receiver
                    };

                    mailQueueService.Queue(message);
                }
            }
        }

        /// <summary>
        /// Returns null or empty text unchanged. Otherwise the text is HTML-encoded first, so
        /// characters such as &lt; and &amp; display literally, and URLs are turned into links
        /// afterwards; doing it the other way round would escape the link markup. The pre element
        /// with pre-wrap keeps the plain text's line breaks and spacing, wraps long lines and
        /// inherits the surrounding font.
        /// </summary>
        private static string PlainTextToHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var encoded = WebUtility.HtmlEncode(text);
            encoded = Global.StringLib.ReplaceURLWithHtmlLink(encoded);

            return "<html><head><meta charset=\"utf-8\"></head><body><pre style=\"font-family: inherit; white-space: pre-wrap;\">" + encoded + "</pre></body></html>";
        }

        /// <summary>
        /// Summary rules send at most one digest per day, at fSummarySendHour in UTC. It relies on
        /// fSummarySendHour having a value, which ProcessAndSendAlerts ensures; the cast below
        /// throws otherwise. This path writes log rows but no ticket alerts.
        /// </summary>
        private void ProcessSummaryEmailRule(tSlaAlertRule alertRule)
        {
            Log.Trace("Processing summary email SLA alert rule {AlertRuleId}", alertRule.id);
            // A rule that was never sent counts as sent at DateTime.MinValue. That is earlier than
            // any slot, so the rule sends on its first run.
            var lastSentOrMin = alertRule.dSummaryLastSent ?? DateTime.MinValue;
            var now = DateTime.UtcNow;
            // The send time is midnight UTC of today plus the hour value, so fractional hours
            // work: 8.5 gives 08:30 UTC.
            var todaySendTime = DateTime.UtcNow.Date + TimeSpan.FromHours((double)alertRule.fSummarySendHour);
            var yesterdaySendTime = todaySendTime.AddDays(-1);
            // Skips when the current slot has already been served; && binds tighter than ||, so
            // the two skip cases are separate. With hour 8 at 06:00, the current slot is yesterday
            // 08:00: a last send at yesterday 08:30 skips, but one at yesterday 07:00 sends now.
            // At 09:00, the slot is today 08:00: a last send at yesterday 08:30 sends, one at
            // today 08:05 skips.
            if (now < todaySendTime && lastSentOrMin >= yesterdaySendTime || lastSentOrMin >= todaySendTime)
            {
                return;
            }

            // The sender comes from the SLA alert property, falling back to the standard sender
            // address property. With neither set, the method returns before touching
            // dSummaryLastSent, so the rule is tried again on the next run.
            var sender = propertyRepository.SlaAlert_FromEmail.Value;
            if (string.IsNullOrEmpty(sender))
            {
                sender = propertyRepository.MimerexStandardSenderAddress.Value;
            }
            if (string.IsNullOrEmpty(sender))
            {
                return;
            }

            var alertDataProvider = CreateAlertDataProvider(alertRule);
            var expiredTicketsWithRecipients = alertDataProvider.GetExpiredTicketsWithRecipients();
            // Rows are grouped by liToPersonId, so each recipient gets one digest covering all of
            // their expired tickets. Rows without a recipient id fall into a single group with a
            // null key.
            var groupByRecipient = expiredTicketsWithRecipients.GroupBy(item => item.liToPersonId);

            foreach (var recipientTickets in groupByRecipient)
            {
                // An exception from one recipient's digest leaves this method. The log rows and
                // the dSummaryLastSent update below are then skipped, and the whole summary is
                // sent again on the next run.
                MakeAndSendSummaryNotification(recipientTickets, alertRule, alertDataProvider, sender);
            }

            // Log rows are written per ticket, not per recipient, and each one lists every
            // recipient who got that ticket in a digest. This grouping enumerates
            // expiredTicketsWithRecipients again, so the provider's MakeBaseInfo projection runs
            // again for each row.
            var groupByTicket = expiredTicketsWithRecipients.GroupBy(item => item.iHdTicketId);
            foreach (var recipientTickets in groupByTicket)
            {
                var recipents = recipientTickets.Reduce("; ", group => group.sPersonEmail);
                var isCurrentTask = recipientTickets.FirstOrDefault()?.IsCurrentTask ?? false;
                LogAlert(recipientTickets.Key, recipents, alertRule, alertDataProvider, isCurrentTask);
            }

            // The timestamp is saved even when no ticket was expired, so an empty run still uses
            // up the day's slot.
            alertRule.dSummaryLastSent = DateTime.UtcNow;
            slaAlertRuleRepository.Update(alertRule);
        }

        /// <summary>
        /// Builds and queues one recipient's digest. Every row in the group has the same
        /// liToPersonId, and the first row supplies language, address and name. Teams gets a
        /// summary listing the ticket ids regardless of email settings. The email needs a person
        /// found by unique email, two valid addresses and a profile value other than 0.
        /// </summary>
        private void MakeAndSendSummaryNotification(IGrouping<int?, AlertRecipientBaseInfo> recipientTickets, tSlaAlertRule alertRule, AlertDataProvider alertDataProvider, string summaryMailSender)
        {
            var aRecipInfo = recipientTickets.First();

            // The same culture drives the thread language and the localized SLA name lookup
            // further down.
            var language = LanguageWithFallback(aRecipInfo.iPersonLocaleId);
            using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(language);

            var sender = MakeMailAddress(summaryMailSender);
            var receiver = MakeMailAddress(aRecipInfo.sPersonEmail, aRecipInfo.sPerson);
            var person = personRepository.GetByEmailUnique(aRecipInfo.sPersonEmail);

            var ticketIds = recipientTickets.Select(m => m.iHdTicketId).ToList();
            SendTeamsAlertNotification(person, aRecipInfo, ticketIds, alertDataProvider.GetSummaryTeamsSubject());

            if (person is not null)
            {
                // A missing profile value becomes -1 and so allows email; only a stored 0 stops
                // it.
                var sendEmailNotification = profileValueService.Get(person.iPersonId, ProfileValueEntry.SendNotificationByEmail.Path, false)?.IntValue ?? -1;
                if (sender is null || receiver is null || sendEmailNotification == 0)
                {
                    return;
                }

                // Body layout: the provider's first line, a blank line, one SummaryBodyLine per
                // ticket, a blank line, then the localized "SLA" label and name. The name is the
                // localized SLA name for this language, or the SLA's sSla when no localized entry
                // exists.
                var messageSB = new StringBuilder();
                messageSB.AppendLine(alertDataProvider.GetSummaryMailFirstLine());
                messageSB.AppendLine();
                foreach (var recipientTicket in recipientTickets)
                {
                    messageSB.AppendLine(recipientTicket.SummaryBodyLine);
                }
                messageSB.AppendLine();
                messageSB.Append(Localization.SLA);
                messageSB.Append(": ");
                var slaLoc = slaRepository.GetByIdLocalized(alertRule.liSlaId, language);
                messageSB.Append(slaLoc?.LocalizedSla ?? slaRepository.GetById(alertRule.liSlaId).sSla);

                var message = new MailMessage()
                {
                    DefaultCharset = Encoding.UTF8,
                    Subject = alertDataProvider.GetSummaryMailSubject().TrimToLength(MessageLengthLimit),
                    BodyHtml = PlainTextToHtml(messageSB.ToString()),
                    BodyText = messageSB.ToString(),
                    From = sender,
                    To = receiver
                };

                mailQueueService.Queue(message);
            }
        }

        /// <summary>
        /// Inserts the ticket alert and then asks ticketRepository to update the ticket's alert
        /// state; callers run it inside their transaction. The param flag matters only to providers
        /// whose alert type depends on it. Param1 holds the rounded expiry hours, which are null
        /// for inactivity rules.
        /// </summary>
        private void WriteAlertToTicket(int ticketId, tSlaAlertRule alertRule, AlertDataProvider alertDataProvider, bool param)
        {
            var ticketAlert = new TicketAlert
            {
                TicketId = ticketId,
                TicketAlertTypeId = alertDataProvider.GetAlertTypeId(param),
                SeverityId = alertRule.TicketAlertSeverityId,
                Param1 = alertDataProvider.GetExpireHours(),
                Raised = DateTime.UtcNow
            };

            ticketAlertRepository.Insert(ticketAlert);
            ticketRepository.UpdateTicketAlert(ticketId);
        }

        /// <summary>
        /// Writes the sent-alert log row built by the provider, which adds the deadline that
        /// applied for its rule kind. A null toEmails writes nothing.
        /// </summary>
        private void LogAlert(int ticketId, string toEmails, tSlaAlertRule alertRule, AlertDataProvider alertDataProvider, bool isCurrentTask, string errorText = null)
        {
            if (toEmails is null)
                return;

            var alert = alertDataProvider.GetSlaAlertLogObject(ticketId, toEmails, isCurrentTask);

            // The error text, if any, comes from the last failed recipient of an immediate email
            // rule; the other callers leave it null.
            alert.sError = errorText;

            slaAlertRepository.Insert(alert);
        }

        /// <summary>
        /// Decides whether email for an SLA may go out now. An SLA without opening hours is always
        /// active. Otherwise each opening-hours state is looked up once per run: if SLAs 3 and 4
        /// both use opening hours 7, SLA 3 calls the repository and fills both caches. SLA 4 then
        /// still loads its SLA row, takes the answer from the opening-hours cache and stores it
        /// under its own id.
        /// </summary>
        private bool IsSlaOpeningHoursActive(int slaId, Dictionary<int, bool> slaOpeningHoursActiveCache, Dictionary<int, bool> openingHoursActiveCache)
        {
            if (slaOpeningHoursActiveCache.TryGetValue(slaId, out var result))
            {
                return result;
            }

            var sla = slaRepository.GetById(slaId);
            var openingHoursId = sla.liOpeningHoursId;

            if (openingHoursId is not null)
            {
                if (openingHoursActiveCache.TryGetValue(openingHoursId.Value, out var value))
                {
                    slaOpeningHoursActiveCache[slaId] = value;
                    return value;
                }

                var isOpeningActive = openingHoursRepository.IsCurrentlyActive(openingHoursId.Value);
                openingHoursActiveCache[openingHoursId.Value] = isOpeningActive;
                slaOpeningHoursActiveCache[slaId] = isOpeningActive;
                return isOpeningActive;
            }

            slaOpeningHoursActiveCache[slaId] = true;
            return true;
        }
        #endregion

        #region Notifications

        /// <summary>
        /// Converts a string into a Rebex MailAddress, using System.Net.Mail.MailAddress to parse
        /// and validate it first. Empty input, and strings that it rejects with FormatException or
        /// ArgumentException, give null, which callers treat as "do not send". When no display name
        /// argument is passed, a display name contained in the string itself is kept.
        /// </summary>
        private MailAddress MakeMailAddress(string mailString, string mailStringDisplayName = null)
        {
            if (string.IsNullOrEmpty(mailString))
            {
                return null;
            }
            try
            {
                var mailAddress =
                    string.IsNullOrEmpty(mailStringDisplayName) ?
                        new System.Net.Mail.MailAddress(mailString) :
                        new System.Net.Mail.MailAddress(mailString, mailStringDisplayName);            
                return new MailAddress(mailAddress.Address, mailAddress.DisplayName);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the culture for a recipient: GetCultureInfo for the stored locale id, or the
        /// database culture when the person has none. An unknown locale id makes GetCultureInfo
        /// throw CultureNotFoundException, which propagates to the caller.
        /// </summary>
        protected System.Globalization.CultureInfo LanguageWithFallback(int? personLocaleId)
        {
            return personLocaleId is not null ? System.Globalization.CultureInfo.GetCultureInfo(personLocaleId.Value) : dbRepository.GetCultureInfo();
        }

        /// <summary>
        /// Chooses the Teams recipient. The person found by email is used when present. Otherwise
        /// the person with recipientId is loaded, but only for a non-zero id, and is dropped when
        /// flagged as a guest or a system person. The guest and system check applies only to this
        /// fallback path.
        /// </summary>
        private tPerson ReturnTeamsRecipient(tPerson person, int? recipientId)
        {
            var recipient = person;
            if (recipient == null && recipientId.HasValue && recipientId.Value != 0)
            {
                recipient = personRepository.GetById(recipientId.Value);

                if (recipient != null && (recipient.bPersonGuest || recipient.bPersonSystem))
                {
                    return null;
                }
            }
            return recipient;
        }

        /// <summary>
        /// Sends the per-ticket Teams text that the provider's MakeBaseInfo prepared. Nothing is
        /// sent when no recipient can be determined.
        /// </summary>
        private void SendTeamsAlertNotification(tPerson emailPerson, AlertRecipientBaseInfo recipient, tHdTicket ticket)
        {
            var recipientForTeams = ReturnTeamsRecipient(emailPerson, recipient.liToPersonId);
            if (recipientForTeams != null)
            {
                teamsNotificationService.CheckAndSendSingle(recipientForTeams, ticket, recipient.TeamsNotificationMessage, false);
            }
        }

        /// <summary>
        /// resourceName is the provider's GetSummaryTeamsSubject value, a resource name rather than
        /// display text. ticketIds lists every ticket in the recipient's group.
        /// </summary>
        private void SendTeamsAlertNotification(tPerson emailPerson, AlertRecipientBaseInfo recipient, List<int> ticketIds, string resourceName)
        {
            var recipientForTeams = ReturnTeamsRecipient(emailPerson, recipient.liToPersonId);
            if (recipientForTeams != null)
            {
                teamsNotificationService.CheckAndSendSingleSummary(recipientForTeams, ticketIds, resourceName);
            }
        }
        #endregion

        #region Alert data providers
        /// <summary>
        /// Chooses the provider by which threshold the rule sets, checked in this order: internal
        /// target, deadline, first reaction; a rule with several set uses the first match. Only
        /// when none is set does liInactiveRoleStringId select an inactivity provider, with null
        /// tried as 0. Any other role id throws, and the per-rule catch in ProcessAndSendAlerts
        /// logs it.
        /// </summary>
        private AlertDataProvider CreateAlertDataProvider(tSlaAlertRule alertRule)
        {
            if (alertRule.InternalTargetExpireHours is not null)
            {
                return new InternalTargetRule(this, alertRule);
            }
            if (alertRule.fDeadlineExpireHours is not null)
            {
                return new DeadlineRule(this, alertRule);
            }
            if (alertRule.FirstReactionExpireHours is not null)
            {
                return new FirstReactionRule(this, alertRule);
            }
            var inactiveRoleId = alertRule.liInactiveRoleStringId ?? 0;
            switch ((HdRole)inactiveRoleId)
            {
                case HdRole.Applicant:
                    return new InactiveApplicantRule(this, alertRule);
                case HdRole.Approver:
                    return new InactiveApproversRule(this, alertRule);
                case HdRole.Operator:
                    return new InactiveOperatorsRule(this, alertRule);
                case HdRole.Solver:
                    return new InactiveSolverRule(this, alertRule);
                case HdRole.SolverGroup:
                    return new InactiveSolverGroupRule(this, alertRule);
                default:
                    throw new Exception($"Alert rule type {inactiveRoleId} not implemented.");
            }
        }

        /// <summary>
        /// Per-rule strategy that holds the rule and a back reference to the service. Subclasses
        /// supply the ticket query for the display-only path (GetExpiredTickets) and for both email
        /// paths (GetExpiredTicketsWithRecipients), plus the alert type, expiry hours and localized
        /// subjects and first lines. Shared helpers format dates and mail bodies for each
        /// recipient.
        /// </summary>
        private abstract class AlertDataProvider
        {
            protected readonly SlaAlertRuleService serviceInstance;
            protected tSlaAlertRule alertRule;

            protected AlertDataProvider(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule)
            {
                this.serviceInstance = serviceInstance;
                this.alertRule = alertRule;
            }

            public abstract IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets();

            public abstract IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients();

            public abstract double? GetExpireHours();

            public abstract int GetAlertTypeId(bool param);

            public abstract string GetSummaryMailSubject();

            public abstract string GetSummaryTeamsSubject();

            public abstract string GetSummaryMailFirstLine();

            /// <summary>
            /// Base log row holding the ticket, the rule, the UTC send time and the recipient list.
            /// The overrides call this and add the deadline that applied.
            /// </summary>
            public virtual tSlaAlert GetSlaAlertLogObject(int ticketId, string toEmails, bool isCurrentTask = false) => new tSlaAlert
            {
                liHdTicketId = ticketId,
                liSlaAlertRuleId = alertRule.id, 
                dSent = DateTime.UtcNow, 
                sTo = toEmails
            };

            /// <summary>
            /// Rounds to two decimals before ZeroToNull, so 1.23456 becomes 1.23. Null comes back
            /// unchanged.
            /// </summary>
            protected double? RoundExpireHours(double? expireHours)
            {
                return expireHours is not null ? ((double?)Math.Round(expireHours.Value, 2)).ZeroToNull() : expireHours;
            }

            /// <summary>
            /// Returns the person's time zone from personService, or the DefaultTimeZone property
            /// when there is no person id.
            /// </summary>
            protected string TimeZoneWithFallback(int? personId)
            {
                return personId is not null ? serviceInstance.personService.GetTimeZoneWithFallback(personId.Value) : serviceInstance.propertyRepository.DefaultTimeZone.Value;
            }

            /// <summary>
            /// Formats a UTC date for a recipient: it converts to the recipient's time zone, then
            /// prints with the "G" pattern (short date plus long time) from the DateTimeFormat that
            /// personService.GetLanguage returns. A null date gives an empty string, so the
            /// matching message placeholder stays blank.
            /// </summary>
            protected string FormatDateForUser(DateTime? dateTime, int? personId)
            {
                if (dateTime is null)
                {
                    return "";
                }

                var timeZoneId = TimeZoneWithFallback(personId);

                var localDate = dateTime.Value.ConvertUtcDateToLocal(timeZoneId);

                var dateFormat = serviceInstance.personService.GetLanguage(personId).DateTimeFormat;
                return localDate.ToString("G", dateFormat);
            }

            /// <summary>
            /// Default non-summary body: the rule's main message line, the ticket's field table in
            /// the recipient's language and time zone, then a details link. The link is built from
            /// WebAppUrl and the ticket id and is left out when WebAppUrl is empty.
            /// FirstReactionRule and InactiveApplicantRule override this.
            /// </summary>
            protected virtual string MakeMailBody(string mainMessage, int ticketId, int? personId)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(mainMessage);

                var timeZoneId = TimeZoneWithFallback(personId);
                var language = serviceInstance.personService.GetLanguage(personId);

                var notificationInfo = serviceInstance.ticketRepository.GetNotificationInfo(ticketId, language.LCID);
                var ticketTable = serviceInstance.notificationHelperService.GetTicketTable(notificationInfo, TicketField.AllFields, timeZoneId, language, false);
                builder.Append(ticketTable);

                var webUrl = serviceInstance.propertyRepository.WebAppUrl.Value;
                if (!string.IsNullOrEmpty(webUrl))
                {
                    // The localized format receives the web URL as {0} and the ticket id as {1},
                    // with a trailing space appended.
                    builder.AppendFormat(Localization.ForMoreDetailsSeeColonBrParamHdTicketAspxParam + " ", webUrl, ticketId);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Handles internal target expiry. Rows flagged IsCurrentTask refer to the ticket's current
        /// task; they switch the alert type, the Teams and mail texts, and the logged deadline to
        /// the task's due date.
        /// </summary>
        private class InternalTargetRule : AlertDataProvider
        {
            public InternalTargetRule(SlaAlertRuleService slaAlertRuleServiceInstance, tSlaAlertRule alertRule) : base(slaAlertRuleServiceInstance, alertRule) { }

            public override double? GetExpireHours()
            {
                return RoundExpireHours(alertRule.InternalTargetExpireHours);
            }

            public override int GetAlertTypeId(bool isCurrentTask)
            {
                return isCurrentTask ? (int)TicketAlertType.InternalTargetTask : (int)TicketAlertType.InternalTarget;
            }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInternalTarget(alertRule.id);
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                // Each repository row is converted lazily through MakeBaseInfo, so bodies and
                // texts are built when the caller enumerates the result.
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInternalTargetSummary(alertRule).Select(MakeBaseInfo);
            }

            public override string GetSummaryMailSubject()
            {
                return Localization.SendSummaryAlertInternalTargetDeadlineSubject;
            }

            public override string GetSummaryTeamsSubject()
            {
                return "RequestSummaryInternalTargetShortAlert";
            }

            public override string GetSummaryMailFirstLine()
            {
                return Localization.SummaryMailBodyInternalTarget;
            }

            /// <summary>
            /// Runs under the recipient's language, so the Localization texts chosen below follow
            /// it. Take due date D, Title "Check", sHdTicket "Printer", sTag "R7" and no solver:
            /// the summary line is "D (Check) - Printer R7 (WithoutSolver text) portal URL", with D
            /// in the recipient's time zone.
            /// </summary>
            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInternalTargetSummary item)
            {
                var teamsMessage = "";
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId));
                teamsMessage = string.Format(item.IsCurrentTask ? Localization.TicketTaskShortAlert : Localization.RequestInternaltargetShortAlert, FormatDateForUser(item.DueDate, item.liToPersonId));

                return new AlertRecipientBaseInfo
                {
                    iHdTicketId = item.iHdTicketId,
                    iPersonLocaleId = item.iPersonLocaleId,
                    liSlaAlertRuleId = item.iSlaAlertRuleId,
                    liToPersonId = item.liToPersonId,
                    sHdSectionEmail = item.sHdSectionEmail,
                    sHdTicket = item.sHdTicket,
                    sHdTicketUserEmail = item.sHdTicketUserEmail,
                    sPerson = item.sPerson,
                    sPersonEmail = item.sPersonEmail,
                    sPortalURL = item.sPortalURL,
                    sSolver = item.sSolver,
                    sTag = item.sTag,
                    NonsummaryMailBody = MakeMailBody(
                        string.Format(
                            item.IsCurrentTask ? Localization.NonsummaryMailBodyTaskRule : Localization.NonsummaryMailBodyInternalTargetRule,
                            item.Title,
                            FormatDateForUser(item.DueDate, item.liToPersonId)
                        ),
                        item.iHdTicketId,
                        item.liToPersonId
                    ),
                    SummaryBodyLine = string.Format("{0} ({1}) - {2} {3} ({4}) {5}", FormatDateForUser(item.DueDate, item.liToPersonId), item.Title, item.sHdTicket, item.sTag, string.IsNullOrEmpty(item.sSolver) ? Localization.WithoutSolver : item.sSolver, item.sPortalURL),
                    TeamsNotificationMessage = teamsMessage,
                    IsCurrentTask = item.IsCurrentTask
                };
            }

            /// <summary>
            /// Logs the deadline that applied: the current task's due date from ticketTaskService
            /// for task rows, or the ticket's InternalTargetDeadline otherwise.
            /// </summary>
            public override tSlaAlert GetSlaAlertLogObject(int ticketId, string toEmails, bool isCurrentTask)
            {
                var slaLog = base.GetSlaAlertLogObject(ticketId, toEmails);

                if (isCurrentTask)
                {
                    slaLog.InternalTargetDeadline = serviceInstance.ticketTaskService.GetCurrentDueDate(ticketId);
                }
                else
                {
                    var ticket = serviceInstance.ticketRepository.GetById(ticketId);
                    slaLog.InternalTargetDeadline = ticket.InternalTargetDeadline;
                }

                return slaLog;
            }
        }

        /// <summary>
        /// Handles the ticket deadline (dHdTicketDeadline). The alert type ignores the flag, and
        /// MakeBaseInfo leaves IsCurrentTask false, so every row counts as a ticket-level alert.
        /// </summary>
        private class DeadlineRule : AlertDataProvider
        {
            public DeadlineRule(SlaAlertRuleService slaAlertRuleServiceInstance, tSlaAlertRule alertRule) : base(slaAlertRuleServiceInstance, alertRule) { }

            public override double? GetExpireHours()
            {
                return RoundExpireHours(alertRule.fDeadlineExpireHours);
            }

            public override int GetAlertTypeId(bool param)
            {
                return (int)TicketAlertType.Deadline;
            }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsDeadline(alertRule.id);
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsDeadlineSummary(alertRule).Select(MakeBaseInfo);

            }

            public override string GetSummaryMailSubject()
            {
                return Localization.SendSummaryAlertDeadlineSubject;
            }

            public override string GetSummaryTeamsSubject()
            {
                return "RequestSummaryDueDateShortAlert";
            }

            public override string GetSummaryMailFirstLine()
            {
                return Localization.SummaryMailBodyDeadline;
            }

            /// <summary>
            /// Same row shape as the internal-target rows, but without a title. The summary line
            /// reads "deadline - ticket tag (solver or WithoutSolver text) portal URL", with the
            /// deadline in the recipient's time zone.
            /// </summary>
            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertDeadlineSummary item)
            {
                string teamsMessage;
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId));
                teamsMessage = string.Format(Localization.RequestDueDateFormatShortAlert, FormatDateForUser(item.dHdTicketDeadline, item.liToPersonId));

                return new AlertRecipientBaseInfo
                {
                    iHdTicketId = item.iHdTicketId,
                    iPersonLocaleId = item.iPersonLocaleId,
                    liSlaAlertRuleId = item.iSlaAlertRuleId,
                    liToPersonId = item.liToPersonId,
                    sHdSectionEmail = item.sHdSectionEmail,
                    sHdTicket = item.sHdTicket,
                    sHdTicketUserEmail = item.sHdTicketUserEmail,
                    sPerson = item.sPerson,
                    sPersonEmail = item.sPersonEmail,
                    sPortalURL = item.sPortalURL,
                    sSolver = item.sSolver,
                    sTag = item.sTag,
                    NonsummaryMailBody = MakeMailBody(
                        string.Format(
                            Localization.NonsummaryMailBodyDeadlineRule,
                            FormatDateForUser(item.dHdTicketDeadline, item.liToPersonId)
                        ),
                        item.iHdTicketId,
                        item.liToPersonId
                    ),
                    SummaryBodyLine = string.Format("{0} - {1} {2} ({3}) {4}", FormatDateForUser(item.dHdTicketDeadline, item.liToPersonId), item.sHdTicket, item.sTag, string.IsNullOrEmpty(item.sSolver) ? Localization.WithoutSolver : item.sSolver, item.sPortalURL),
                    TeamsNotificationMessage = teamsMessage
                };
            }

            /// <summary>
            /// Copies the ticket's dHdTicketDeadline, as read when the log row is built, into the
            /// row.
            /// </summary>
            public override tSlaAlert GetSlaAlertLogObject(int ticketId, string toEmails, bool isCurrentTask = false)
            {
                var slaLog = base.GetSlaAlertLogObject(ticketId, toEmails);
                var ticket = serviceInstance.ticketRepository.GetById(ticketId);
                slaLog.dHdTicketDeadline = ticket.dHdTicketDeadline;

                return slaLog;
            }
        }

        /// <summary>
        /// Handles the first reaction deadline, read from the ticket's NextActionDeadline. The
        /// alert type ignores the flag.
        /// </summary>
        private class FirstReactionRule : AlertDataProvider
        {
            public FirstReactionRule(SlaAlertRuleService slaAlertRuleServiceInstance, tSlaAlertRule alertRule) : base(slaAlertRuleServiceInstance, alertRule) { }

            public override double? GetExpireHours()
            {
                return RoundExpireHours(alertRule.FirstReactionExpireHours);
            }

            public override int GetAlertTypeId(bool param)
            {
                return (int)TicketAlertType.FirstReaction;
            }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsFirstReaction(alertRule.id);
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsFirstReactionSummary(alertRule).Select(MakeBaseInfo);
            }

            public override string GetSummaryMailSubject()
            {
                return Localization.SendSummaryAlertFirstReactionSubject;
            }

            public override string GetSummaryTeamsSubject()
            {
                return "RequestSummaryFirstResponseShortAlert";
            }

            public override string GetSummaryMailFirstLine()
            {
                return Localization.SummaryMailBodyFirstReaction;
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertFirstReactionSummary item)
            {
                string teamsMessage;
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId));
                teamsMessage = string.Format(Localization.RequestFirstResponseDeadlineShortAlert, FormatDateForUser(item.NextActionDeadline, item.liToPersonId));

                return new AlertRecipientBaseInfo
                {
                    iHdTicketId = item.iHdTicketId,
                    iPersonLocaleId = item.iPersonLocaleId,
                    liSlaAlertRuleId = item.iSlaAlertRuleId,
                    liToPersonId = item.liToPersonId,
                    sHdSectionEmail = item.sHdSectionEmail,
                    sHdTicket = item.sHdTicket,
                    sHdTicketUserEmail = item.sHdTicketUserEmail,
                    sPerson = item.sPerson,
                    sPersonEmail = item.sPersonEmail,
                    sPortalURL = item.sPortalURL,
                    sSolver = item.sSolver,
                    sTag = item.sTag,
                    NonsummaryMailBody = MakeMailBody(
                        string.Format(
                            Localization.NonsummaryMailBodyFirstReactionRule,
                            FormatDateForUser(item.NextActionDeadline, item.liToPersonId)
                        ),
                        item.iHdTicketId,
                        item.liToPersonId
                    ),
                    SummaryBodyLine = string.Format("{0} - {1} {2} ({3}) {4}", FormatDateForUser(item.NextActionDeadline, item.liToPersonId), item.sHdTicket, item.sTag, string.IsNullOrEmpty(item.sSolver) ? Localization.WithoutSolver : item.sSolver, item.sPortalURL),
                    TeamsNotificationMessage = teamsMessage
                };
            }

            /// <summary>
            /// The log row's FirstReactionDeadline is taken from the ticket's NextActionDeadline.
            /// </summary>
            public override tSlaAlert GetSlaAlertLogObject(int ticketId, string toEmails, bool isCurrentTask = false)
            {
                var slaLog = base.GetSlaAlertLogObject(ticketId, toEmails);
                var ticket = serviceInstance.ticketRepository.GetById(ticketId);
                slaLog.FirstReactionDeadline = ticket.NextActionDeadline;

                return slaLog;
            }

            /// <summary>
            /// Same as the base body, except that the ticket table also receives the first reaction
            /// deadline from the notification info, already formatted for the recipient.
            /// </summary>
            protected override string MakeMailBody(string mainMessage, int ticketId, int? personId)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(mainMessage);

                var timeZoneId = TimeZoneWithFallback(personId);
                var language = serviceInstance.personService.GetLanguage(personId);

                var notificationInfo = serviceInstance.ticketRepository.GetNotificationInfo(ticketId, language.LCID);
                var ticketTable = serviceInstance.notificationHelperService.GetTicketTable(notificationInfo, TicketField.AllFields, timeZoneId, language, false, FormatDateForUser(notificationInfo.FirstReactionDeadline, personId));
                builder.Append(ticketTable);

                var webUrl = serviceInstance.propertyRepository.WebAppUrl.Value;
                if (!string.IsNullOrEmpty(webUrl))
                {
                    builder.AppendFormat(Localization.ForMoreDetailsSeeColonBrParamHdTicketAspxParam + " ", webUrl, ticketId);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Shared base of the five inactivity rules. These rules have no expiry threshold, so
        /// GetExpireHours is null and the alert type is 0 for every row. Both members are sealed,
        /// so no subclass can change them, and all of them meet the same values in the display-only
        /// duplicate check.
        /// </summary>
        private abstract class InactiveBase : AlertDataProvider
        {
            protected InactiveBase(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule) : base(serviceInstance, alertRule) { }

            public sealed override double? GetExpireHours()
            {
                return null;
            }

            public sealed override int GetAlertTypeId(bool param)
            {
                return 0;
            }

            public override string GetSummaryMailSubject()
            {
                return Localization.SendSummaryAlertNotSolvedSubject;
            }

            public override string GetSummaryTeamsSubject()
            {
                return "RequestSummaryInactiveShortAlert";
            }

            /// <summary>
            /// Summary line without a date: "tag ticket (solver or WithoutSolver text) portal URL".
            /// </summary>
            protected string MakeSummaryBodyLine(string tag, string ticketName, string solverName, string portalUrl)
            {
                return string.Format("{0} {1} ({2}) {3}", tag, ticketName, string.IsNullOrEmpty(solverName) ? Localization.WithoutSolver : solverName, portalUrl);
            }
        }

        /// <summary>
        /// Handles inactive applicants. The Teams and mail texts depend on whether liToRoleStringId
        /// is the applicant role; other recipient roles get the not-being-solved texts.
        /// </summary>
        private class InactiveApplicantRule : InactiveBase
        {
            public InactiveApplicantRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule) : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveRequesters(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                return Localization.FollowingRequestsAreNotBeingSolved;
            }

            /// <summary>
            /// When the rule targets the operator role, only rows without a solver name are kept,
            /// filtered lazily on the projected sequence.
            /// </summary>
            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                IEnumerable<AlertRecipientBaseInfo> list = serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveRequestersSummary(alertRule).Select(MakeBaseInfo);
                if (alertRule.liToRoleStringId == (int)HdRole.Operator)
                {
                    return list.Where(r => string.IsNullOrEmpty(r.sSolver));
                }
                return list;
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId));
                // The role comparison decides both the Teams text and, below, the mail body text.
                var teamsMessage = alertRule.liToRoleStringId == (int)HdRole.Applicant ? Localization.RequestWaitingForYourReplyShortAlert : Localization.RequestNotBeingSolvedShortAlert;
                return new AlertRecipientBaseInfo
                {
                    iHdTicketId = item.iHdTicketId,
                    iPersonLocaleId = item.iPersonLocaleId,
                    liSlaAlertRuleId = item.iSlaAlertRuleId,
                    liToPersonId = item.liToPersonId,
                    sHdSectionEmail = item.sHdSectionEmail,
                    sHdTicket = item.sHdTicket,
                    sHdTicketUserEmail = item.sHdTicketUserEmail,
                    sPerson = item.sPerson,
                    sPersonEmail = item.sPersonEmail,
                    sPortalURL = item.sPortalURL,
                    sSolver = item.sSolver,
                    sTag = item.sTag,
                    NonsummaryMailBody = MakeMailBody(
                        alertRule.liToRoleStringId == (int)HdRole.Applicant ? Localization.NonsummaryMailBodyInactiveRequestersRule : Localization.NonsummaryMailBodyRequestNotSolved,
                        item.iHdTicketId,
                        item.liToPersonId
                    ),
                    SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),
                    TeamsNotificationMessage = teamsMessage
                };
            }

            /// <summary>
            /// Replaces the ticket table and link with the last message sent to the requester,
            /// which actService renders in the recipient's time zone and language.
            /// </summary>
            protected override string MakeMailBody(string mainMessage, int ticketId, int? personId)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(mainMessage);

                var timeZoneId = TimeZoneWithFallback(personId);
                var language = serviceInstance.personService.GetLanguage(personId);

                var changeLog = serviceInstance.actService.GetLastMessageToRequester(ticketId, timeZoneId, language);
                builder.Append(changeLog);

                return builder.ToString();
            }
        }

        /// <summary>
        /// Handles inactive approvers. Texts switch on whether liToRoleStringId is the approver
        /// role, and operator recipients again see only tickets without a solver.
        /// </summary>
        private class InactiveApproversRule : InactiveBase
        {
            public InactiveApproversRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule) : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveApprovers(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                return Localization.FollowingRequestsAwaitsYoursApproval;
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                IEnumerable<AlertRecipientBaseInfo> list = serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveApproversSummary(alertRule).Select(MakeBaseInfo);
                if (alertRule.liToRoleStringId == (int)HdRole.Operator)
                {
                    return list.Where(r => string.IsNullOrEmpty(r.sSolver));
                }
                return list;
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId));
                var teamsMessage = alertRule.liToRoleStringId == (int)HdRole.Approver ? Localization.ThisRequestWaitingForYourApprovalShortAlert : Localization.RequestNotBeingSolvedShortAlert;
                return new AlertRecipientBaseInfo
                {
                    iHdTicketId = item.iHdTicketId,
                    iPersonLocaleId = item.iPersonLocaleId,
                    liSlaAlertRuleId = item.iSlaAlertRuleId,
                    liToPersonId = item.liToPersonId,
                    sHdSectionEmail = item.sHdSectionEmail,
                    sHdTicket = item.sHdTicket,
                    sHdTicketUserEmail = item.sHdTicketUserEmail,
                    sPerson = item.sPerson,
                    sPersonEmail = item.sPersonEmail,
                    sPortalURL = item.sPortalURL,
                    sSolver = item.sSolver,
                    sTag = item.sTag,
                    NonsummaryMailBody = MakeMailBody(
                        alertRule.liToRoleStringId == (int)HdRole.Approver ? Localization.NonsummaryMailBodyInactiveApproversRule : Localization.NonsummaryMailBodyRequestNotSolved,
                        item.iHdTicketId,
                        item.liToPersonId
                    ),
                    SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),
                    TeamsNotificationMessage = teamsMessage
                };
            }
        }

        /// <summary>
        /// Handles inactive operators. When the recipients are operators themselves, the first line
        /// and mail body use the texts named for an empty log, otherwise the not-being-solved
        /// texts. Teams always gets the not-being-solved text, and no solver filter is applied.
        /// </summary>
        private class InactiveOperatorsRule : InactiveBase
        {
            public InactiveOperatorsRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule) : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveOperators(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                if (alertRule.liToRoleStringId == (int)HdRole.Operator)
                {
                    return Localization.SummaryMailBodyLogDoesNotContainAnyRecords;
                }
                return Localization.FollowingRequestsAreNotBeingSolved;
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveOperatorsSummary(alertRule).Select(MakeBaseInfo);
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId));
                var teamsMessage = Localization.RequestNotBeingSolvedShortAlert;
                return new AlertRecipientBaseInfo
                {
                    iHdTicketId = item.iHdTicketId,
                    iPersonLocaleId = item.iPersonLocaleId,
                    liSlaAlertRuleId = item.iSlaAlertRuleId,
                    liToPersonId = item.liToPersonId,
                    sHdSectionEmail = item.sHdSectionEmail,
                    sHdTicket = item.sHdTicket,
                    sHdTicketUserEmail = item.sHdTicketUserEmail,
                    sPerson = item.sPerson,
                    sPersonEmail = item.sPersonEmail,
                    sPortalURL = item.sPortalURL,
                    sSolver = item.sSolver,
                    sTag = item.sTag,
                    NonsummaryMailBody = MakeMailBody(
                        alertRule.liToRoleStringId == (int)HdRole.Operator ? Localization.NonsummaryMailBodyRequestDiaryNotSolved : Localization.NonsummaryMailBodyRequestNotSolved,
                        item.iHdTicketId,
                        item.liToPersonId
                    ),
                    SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),
                    TeamsNotificationMessage = teamsMessage
                };
            }
        }

        /// <summary>
        /// Handles inactive solvers, with texts switched on whether liToRoleStringId is the solver
        /// role. Teams always gets the not-being-solved text.
        /// </summary>
        private class InactiveSolverRule : InactiveBase
        {
            public InactiveSolverRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule) : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveSolvers(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                if (alertRule.liToRoleStringId == (int)HdRole.Solver)
                {
                    return Localization.SummaryMailBodyLogDoesNotContainAnyRecords;
                }
                return Localization.FollowingRequestsAreNotBeingSolved;
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveSolversSummary(alertRule).Select(MakeBaseInfo);
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId));
                var teamsMessage = Localization.RequestNotBeingSolvedShortAlert;
                return new AlertRecipientBaseInfo
                {
                    iHdTicketId = item.iHdTicketId,
                    iPersonLocaleId = item.iPersonLocaleId,
                    liSlaAlertRuleId = item.iSlaAlertRuleId,
                    liToPersonId = item.liToPersonId,
                    sHdSectionEmail = item.sHdSectionEmail,
                    sHdTicket = item.sHdTicket,
                    sHdTicketUserEmail = item.sHdTicketUserEmail,
                    sPerson = item.sPerson,
                    sPersonEmail = item.sPersonEmail,
                    sPortalURL = item.sPortalURL,
                    sSolver = item.sSolver,
                    sTag = item.sTag,
                    NonsummaryMailBody = MakeMailBody(
                        alertRule.liToRoleStringId == (int)HdRole.Solver ? Localization.NonsummaryMailBodyRequestDiaryNotSolved : Localization.NonsummaryMailBodyRequestNotSolved,
                        item.iHdTicketId,
                        item.liToPersonId
                    ),
                    SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),
                    TeamsNotificationMessage = teamsMessage
                };
            }
        }

        /// <summary>
        /// Handles inactive solver groups, with texts switched on whether liToRoleStringId is the
        /// solver group role. Teams always gets the not-being-solved text.
        /// </summary>
        private class InactiveSolverGroupRule : InactiveBase
        {
            public InactiveSolverGroupRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule) : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveSolverGroups(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                if (alertRule.liToRoleStringId == (int)HdRole.SolverGroup)
                {
                    return Localization.SummaryMailBodyLogDoesNotContainAnyRecords;
                }
                return Localization.FollowingRequestsAreNotBeingSolved;
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveSolverGroupsSummary(alertRule).Select(MakeBaseInfo);
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using var _ = LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId));
                var teamsMessage = Localization.RequestNotBeingSolvedShortAlert;
                return new AlertRecipientBaseInfo
                {
                    iHdTicketId = item.iHdTicketId,
                    iPersonLocaleId = item.iPersonLocaleId,
                    liSlaAlertRuleId = item.iSlaAlertRuleId,
                    liToPersonId = item.liToPersonId,
                    sHdSectionEmail = item.sHdSectionEmail,
                    sHdTicket = item.sHdTicket,
                    sHdTicketUserEmail = item.sHdTicketUserEmail,
                    sPerson = item.sPerson,
                    sPersonEmail = item.sPersonEmail,
                    sPortalURL = item.sPortalURL,
                    sSolver = item.sSolver,
                    sTag = item.sTag,
                    NonsummaryMailBody = MakeMailBody(
                        alertRule.liToRoleStringId == (int)HdRole.SolverGroup ? Localization.NonsummaryMailBodyRequestDiaryNotSolved : Localization.NonsummaryMailBodyRequestNotSolved,
                        item.iHdTicketId,
                        item.liToPersonId
                    ),
                    SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),
                    TeamsNotificationMessage = teamsMessage
                };
            }
        }
        #endregion

        /// <summary>
        /// One row per ticket and recipient, shared by all rule kinds, with the mail body, summary
        /// line and Teams text already rendered in the recipient's language.
        /// ProcessNonsummaryEmailRule groups these rows by ticket; ProcessSummaryEmailRule groups
        /// them by recipient and then by ticket.
        /// </summary>
        private class AlertRecipientBaseInfo
        {
            public int iHdTicketId { get; set; }
            public int? iPersonLocaleId { get; set; }
            public int liSlaAlertRuleId { get; set; }
            /// <summary>
            /// Nullable; a null or zero id stops the Teams fallback lookup in ReturnTeamsRecipient.
            /// </summary>
            public int? liToPersonId { get; set; }
            public string sHdSectionEmail { get; set; }
            public string sHdTicket { get; set; }
            public string sHdTicketUserEmail { get; set; }
            public string sPerson { get; set; }
            public string sPersonEmail { get; set; }
            public string sPortalURL { get; set; }
            public string sSolver { get; set; }
            public string sTag { get; set; }
            public string NonsummaryMailBody { get; set; }
            public string SummaryBodyLine { get; set; }
            public string TeamsNotificationMessage { get; set; }
            /// <summary>
            /// Only InternalTargetRule sets this flag; the other providers leave it false.
            /// </summary>
            public bool IsCurrentTask { get; set; }
        }
    }
}
