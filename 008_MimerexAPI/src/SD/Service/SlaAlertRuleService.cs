/*
 * Turns the tickets that SLA alert rules report as expired into ticket alerts, email and Teams
 * notifications, and rows in the sent-alert log. ProcessAndSendAlerts loads every rule and handles
 * it one of three ways: display-only, immediate email, or daily summary email. For each rule,
 * CreateAlertDataProvider picks a nested provider that supplies the expired-ticket query, the
 * alert type and expiry parameter, the rendered texts and the deadline snapshot for the log.
 * Providers reach the outer service's private repositories through their serviceInstance
 * reference. Each rule runs inside its own try block, so a failing rule is logged and the
 * remaining rules still run.
 */
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.TicketAlert;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.Global.Performance.Models;
using static Mimerex.Global.Performance.Models.AppOperation;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Mimerex.API.Resources;
using Mimerex.API.Common.Service;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// A single pass runs through ProcessAndSendAlerts. The two opening-hours caches created there
    /// live only for that pass and are shared by all non-summary rules in it.
    /// </summary>
    internal class SlaAlertRuleService : ServiceBase, ISlaAlertRuleService
    {
        /// <summary>
        /// Strategy base for one kind of rule. Subclasses decide which repository query finds
        /// expired tickets, which alert type and expiry value a ticket alert carries, which
        /// localized texts go into mail and Teams messages, and which deadline is copied into the
        /// tSlaAlert log row. As a nested class it may use the outer service's private fields.
        /// </summary>
        private abstract class AlertDataProvider
        {
            protected readonly SlaAlertRuleService serviceInstance;
            /// <summary>
            /// The rule this provider was built for. Its id and its expiry fields drive the
            /// repository queries, and its id is written into every log row.
            /// </summary>
            protected tSlaAlertRule alertRule;

            /// <summary>
            /// Used only by the display-only path. Each row gives a ticket id and a flag saying
            /// whether the ticket's current task, rather than the request itself, expired.
            /// </summary>
            public abstract IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets();
            /// <summary>
            /// Returns one row per ticket and recipient pair, with mail and Teams texts already
            /// rendered. The immediate path groups these rows by ticket; the summary path groups
            /// them by person and then by ticket.
            /// </summary>
            public abstract IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients();
            /// <summary>
            /// Stored as Param1 on the ticket alert and compared in the display-only duplicate
            /// check. The inactivity kinds return null.
            /// </summary>
            public abstract double? GetExpireHours();
            /// <summary>
            /// The flag is read only by the internal-target kind, where it separates task alerts
            /// from request alerts.
            /// </summary>
            public abstract int GetAlertTypeId(bool param);
            /// <summary>
            /// Localized subject of the daily summary mail; MakeAndSendSummaryNotification trims it
            /// to MessageLengthLimit.
            /// </summary>
            public abstract string GetSummaryMailSubject();
            /// <summary>
            /// Resource name handed to the Teams summary sender, not display text.
            /// </summary>
            public abstract string GetSummaryTeamsSubject();
            /// <summary>
            /// Heading line placed above the per-ticket lines in the summary mail body.
            /// </summary>
            public abstract string GetSummaryMailFirstLine();

            protected AlertDataProvider(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule)
            {
                this.serviceInstance = serviceInstance;
                this.alertRule = alertRule;
            }

            /// <summary>
            /// Builds the part of the log row that every kind shares: ticket, rule id, current UTC
            /// time and the recipient list. Overrides then add the deadline snapshot that matches
            /// their kind.
            /// </summary>
            public virtual tSlaAlert GetSlaAlertLogObject(int ticketId, string toEmails, bool isCurrentTask = false)
            {
                return new tSlaAlert
                {
                    liHdTicketId = ticketId,
                    liSlaAlertRuleId = alertRule.id,
                    dSent = DateTime.UtcNow,
                    sTo = toEmails,
                };
            }

            /// <summary>
            /// Rounds to two decimals and turns any value that rounds to zero into null. For
            /// example, 0.004 hours is stored as no parameter, and 1.256 becomes 1.26; null passes
            /// through unchanged. WriteAlertToTicket and the ExistByParams lookup both call
            /// GetExpireHours, so both see the same rounded value.
            /// </summary>
            protected double? RoundExpireHours(double? expireHours)
            {
                return expireHours.HasValue 
                    ? Math.Round(expireHours.Value, 2) == 0 ? null : Math.Round(expireHours.Value, 2) 
                    : expireHours;
            }

            /// <summary>
            /// Rows without a person id use the system default time zone property. Otherwise the
            /// person service picks the zone, applying its own fallback.
            /// </summary>
            protected string TimeZoneWithFallback(int? personId)
            {
                return personId == null
                    ? serviceInstance.propertyRepository.DefaultTimeZone.Value
                    : serviceInstance.personService.GetTimeZoneWithFallback(personId.Value);
            }

            /// <summary>
            /// Renders a UTC timestamp in the recipient's time zone and culture using the general
            /// "G" pattern (short date plus long time). A missing date yields an empty string, so
            /// the format strings that embed it still fill.
            /// </summary>
            protected string FormatDateForUser(DateTime? dateTime, int? personId)
            {
                if (dateTime == null)
                {
                    return "";
                }

                string timeZone = TimeZoneWithFallback(personId);
                DateTime localizedDate = dateTime.Value.ConvertUtcDateToLocal(timeZone);

                // The culture comes from the person service, not from the thread language the
                // caller has switched to. The date pattern therefore follows the person's stored
                // language.
                IFormatProvider dateTimeFormat = serviceInstance.personService.GetLanguage(personId).DateTimeFormat;
                return localizedDate.ToString("G", dateTimeFormat);
            }

            /// <summary>
            /// Default immediate-mail body. It has three parts: the kind-specific lead line, the
            /// ticket's full field table localized to the recipient's zone and language, and a link
            /// sentence when a web app URL is configured.
            /// </summary>
            protected virtual string MakeMailBody(string mainMessage, int ticketId, int? personId)
            {
                var sb = new StringBuilder();
                sb.AppendLine(mainMessage);

                var timeZone = TimeZoneWithFallback(personId);
                var language = serviceInstance.personService.GetLanguage(personId);
                // Notification data is requested with the LCID of the recipient's language, the
                // same language later passed to GetTicketTable.
                var model = serviceInstance.ticketRepository.GetNotificationInfo(ticketId, language.LCID);

                // The false flag and the absence of an extra argument here are the only
                // differences from the first-reaction override, which also passes its formatted
                // deadline.
                var ticketTable = serviceInstance.notificationHelperService.GetTicketTable(model, TicketField.AllFields, timeZone, language, false);
                sb.Append(ticketTable);

                var webAppUrl = serviceInstance.propertyRepository.WebAppUrl.Value;
                // Without a configured URL, the link sentence is left out entirely.
                if (!string.IsNullOrEmpty(webAppUrl))
                {
                    // AppendFormat fills the resource's {0} with the URL and {1} with the ticket
                    // id, then a trailing space follows.
                    sb.AppendFormat(Localization.ForMoreDetailsSeeColonBrParamHdTicketAspxParam + " ", webAppUrl, ticketId);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Provider for rules that have an internal-target expiry. It covers both requests and a
        /// ticket's current task; each row marks which through IsCurrentTask.
        /// </summary>
        private class InternalTargetRule : AlertDataProvider
        {
            public InternalTargetRule(SlaAlertRuleService slaAlertRuleServiceInstance, tSlaAlertRule alertRule)
                : base(slaAlertRuleServiceInstance, alertRule) { }

            public override double? GetExpireHours()
            {
                return RoundExpireHours(alertRule.InternalTargetExpireHours);
            }

            /// <summary>
            /// True selects the task alert type and false the request alert type. Task alerts and
            /// request alerts on one ticket are therefore stored and duplicate-checked separately.
            /// </summary>
            public override int GetAlertTypeId(bool isCurrentTask)
            {
                return isCurrentTask == false
                    ? (int)AlertType.RequestInternalTargetDueDate
                    : (int)AlertType.TaskInternalTargetDueDate;
            }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                // The display-only query receives only the rule id, while the summary query below
                // receives the whole rule object.
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInternalTarget(alertRule.id);
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                // Projection through MakeBaseInfo is lazy: texts are rendered when the caller
                // enumerates, once per enumeration.
                return serviceInstance.slaAlertRuleRepository
                    .GetExpiredTicketsInternalTargetSummary(alertRule)
                    .Select(MakeBaseInfo);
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
            /// Renders every recipient-facing text for one row while the thread language is
            /// switched to the recipient's locale, so Localization properties return that language.
            /// Disposing the scope on return restores the previous language. Task rows use the task
            /// wording; request rows use the internal-target wording. Both mail variants embed the
            /// item's title and the due date.
            /// </summary>
            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInternalTargetSummary item)
            {
                string teamsNotificationMessage = "";
                using (LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId)))
                {
                    // The Teams text for a task row and for a request row each take only the
                    // formatted due date as argument {0}.
                    teamsNotificationMessage = string.Format(item.IsCurrentTask ? Localization.TicketTaskShortAlert : Localization.RequestInternaltargetShortAlert, FormatDateForUser(item.DueDate, item.liToPersonId));
                    // SummaryBodyLine has the shape "due (title) - ticket tag (solver) url".
                    // Example: due D, title Setup, ticket Printer, tag HD-7, no solver gives "D
                    // (Setup) - Printer HD-7 (without-solver text) url". An empty solver name is
                    // replaced by the localized WithoutSolver text.
                    var baseInfo = new AlertRecipientBaseInfo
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
                        NonsummaryMailBody = MakeMailBody(string.Format(item.IsCurrentTask ? Localization.NonsummaryMailBodyTaskRule : Localization.NonsummaryMailBodyInternalTargetRule, item.Title, FormatDateForUser(item.DueDate, item.liToPersonId)), item.iHdTicketId, item.liToPersonId),
                        SummaryBodyLine = string.Format(
                            "{0} ({1}) - {2} {3} ({4}) {5}",
                            FormatDateForUser(item.DueDate, item.liToPersonId),
                            item.Title,
                            item.sHdTicket,
                            item.sTag,
                            string.IsNullOrEmpty(item.sSolver)
                            ? Localization.WithoutSolver
                            : item.sSolver,
                            item.sPortalURL),

                        TeamsNotificationMessage = teamsNotificationMessage,
                        IsCurrentTask = item.IsCurrentTask,
                    };
                    return baseInfo;
                }
            }

            /// <summary>
            /// Starts from the shared row, then copies the deadline that triggered the alert. For
            /// task alerts it uses the current due date from the task service; otherwise it uses
            /// the ticket's InternalTargetDeadline, loaded by id.
            /// </summary>
            public override tSlaAlert GetSlaAlertLogObject(int ticketId, string toEmails, bool isCurrentTask)
            {
                var slaLogItem = base.GetSlaAlertLogObject(ticketId, toEmails, false);  // isCurrentTask = false for direct value set in InternalTargetDeadline (tHdTicket)
                if (isCurrentTask)
                {
                    slaLogItem.InternalTargetDeadline = serviceInstance.ticketTaskService.GetCurrentDueDate(ticketId);
                }
                else
                {
                    var item = serviceInstance.ticketRepository.GetById(ticketId);
                    slaLogItem.InternalTargetDeadline = item.InternalTargetDeadline;
                }
                return slaLogItem;
            }
        }

        /// <summary>
        /// Provider for rules that watch the ticket deadline. GetAlertTypeId returns the request
        /// due-date type whatever flag is passed, and no row from its mapping sets IsCurrentTask,
        /// so both email paths see false.
        /// </summary>
        private class DeadlineRule : AlertDataProvider
        {
            public DeadlineRule(SlaAlertRuleService slaAlertRuleServiceInstance, tSlaAlertRule alertRule)
                : base(slaAlertRuleServiceInstance, alertRule) { }

            public override double? GetExpireHours()
            {
                return RoundExpireHours(alertRule.fDeadlineExpireHours);
            }

            public override int GetAlertTypeId(bool param)
            {
                return (int)AlertType.RequestDueDate;
            }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                // Finds tickets for the display-only path from the rule id alone.
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsDeadline(alertRule.id);
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository
                    .GetExpiredTicketsDeadlineSummary(alertRule)
                    .Select(MakeBaseInfo);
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
            /// Same shape as the internal-target mapping, but every date is the ticket's
            /// dHdTicketDeadline and there is no title. The summary line has the shape "deadline -
            /// ticket tag (solver) url".
            /// </summary>
            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertDeadlineSummary item)
            {
                using (LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId)))
                {
                    // The Teams text carries the formatted deadline as its only argument.
                    string teamsNotificationMessage = string.Format(Localization.RequestDueDateFormatShortAlert, FormatDateForUser(item.dHdTicketDeadline, item.liToPersonId));
                    var baseInfo = new AlertRecipientBaseInfo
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
                        NonsummaryMailBody = MakeMailBody(string.Format(Localization.NonsummaryMailBodyDeadlineRule, FormatDateForUser(item.dHdTicketDeadline, item.liToPersonId)), item.iHdTicketId, item.liToPersonId),
                        SummaryBodyLine = string.Format(
                            "{0} - {1} {2} ({3}) {4}",
                            FormatDateForUser(item.dHdTicketDeadline, item.liToPersonId),
                            item.sHdTicket,
                            item.sTag,
                            string.IsNullOrEmpty(item.sSolver)
                            ? Localization.WithoutSolver
                            : item.sSolver,
                            item.sPortalURL),

                        TeamsNotificationMessage = teamsNotificationMessage,
                    };
                    return baseInfo;
                }
            }

            /// <summary>
            /// Reloads the ticket by id and copies its current dHdTicketDeadline into the log row.
            /// The row therefore records the deadline as it stands when the alert is logged.
            /// </summary>
            public override tSlaAlert GetSlaAlertLogObject(int ticketId, string toEmails, bool isCurrentTask = false)
            {
                var slaLogItem = base.GetSlaAlertLogObject(ticketId, toEmails, false);  // isCurrentTask = false for direct value set in dHdTicketDeadline (tHdTicket)
                var item = serviceInstance.ticketRepository.GetById(ticketId);
                slaLogItem.dHdTicketDeadline = item.dHdTicketDeadline;
                return slaLogItem;
            }
        }

        /// <summary>
        /// Provider for first-reaction rules. Its dates come from NextActionDeadline, and the log
        /// row stores that same ticket field as FirstReactionDeadline.
        /// </summary>
        private class FirstReactionRule : AlertDataProvider
        {
            public FirstReactionRule(SlaAlertRuleService slaAlertRuleServiceInstance, tSlaAlertRule alertRule)
                : base(slaAlertRuleServiceInstance, alertRule) { }

            public override double? GetExpireHours()
            {
                return RoundExpireHours(alertRule.FirstReactionExpireHours);
            }

            public override int GetAlertTypeId(bool param)
            {
                // Returns the first-reaction alert type for any flag.
                return (int)AlertType.RequestFirstReactionNotKept;
            }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsFirstReaction(alertRule.id);
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository
                    .GetExpiredTicketsFirstReactionSummary(alertRule)
                    .Select(MakeBaseInfo);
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

            /// <summary>
            /// Same layout as the deadline mapping, with NextActionDeadline as the date in the
            /// Teams text, the mail lead line and the summary line.
            /// </summary>
            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertFirstReactionSummary item)
            {
                using (LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId)))
                {
                    string teamsNotificationMessage = string.Format(Localization.RequestFirstResponseDeadlineShortAlert, FormatDateForUser(item.NextActionDeadline, item.liToPersonId));
                    var baseInfo = new AlertRecipientBaseInfo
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
                        NonsummaryMailBody = MakeMailBody(string.Format(Localization.NonsummaryMailBodyFirstReactionRule, FormatDateForUser(item.NextActionDeadline, item.liToPersonId)), item.iHdTicketId, item.liToPersonId),
                        SummaryBodyLine = string.Format(
                            "{0} - {1} {2} ({3}) {4}",
                            FormatDateForUser(item.NextActionDeadline, item.liToPersonId),
                            item.sHdTicket,
                            item.sTag,
                            string.IsNullOrEmpty(item.sSolver)
                            ? Localization.WithoutSolver
                            : item.sSolver,
                            item.sPortalURL),

                        TeamsNotificationMessage = teamsNotificationMessage,
                    };
                    return baseInfo;
                }
            }

            /// <summary>
            /// Reloads the ticket and copies its NextActionDeadline into the log row's
            /// FirstReactionDeadline.
            /// </summary>
            public override tSlaAlert GetSlaAlertLogObject(int ticketId, string toEmails, bool isCurrentTask = false)
            {
                var slaLogItem = base.GetSlaAlertLogObject(ticketId, toEmails, false);  // isCurrentTask = false for direct value set in FirstReactionDeadline NextActionDeadline (tHdTicket)
                var item = serviceInstance.ticketRepository.GetById(ticketId);
                slaLogItem.FirstReactionDeadline = item.NextActionDeadline;
                return slaLogItem;
            }

            /// <summary>
            /// Same body as the base version, except that GetTicketTable also receives the
            /// first-reaction deadline from the notification model, already formatted for the
            /// recipient. The table therefore shows it in the recipient's zone and culture.
            /// </summary>
            protected override string MakeMailBody(string mainMessage, int ticketId, int? personId)
            {
                var sb = new StringBuilder();
                sb.AppendLine(mainMessage);

                var timeZone = TimeZoneWithFallback(personId);
                var language = serviceInstance.personService.GetLanguage(personId);
                var model = serviceInstance.ticketRepository.GetNotificationInfo(ticketId, language.LCID);

                // The extra argument is an empty string when the model has no first-reaction
                // deadline, because FormatDateForUser returns "" for null.
                var ticketTable = serviceInstance.notificationHelperService.GetTicketTable(model, TicketField.AllFields, timeZone, language, false, FormatDateForUser(model.FirstReactionDeadline, personId));
                sb.Append(ticketTable);

                var webAppUrl = serviceInstance.propertyRepository.WebAppUrl.Value;
                if (!string.IsNullOrEmpty(webAppUrl))
                {
                    sb.AppendFormat(Localization.ForMoreDetailsSeeColonBrParamHdTicketAspxParam + " ", webAppUrl, ticketId);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Shared base for the inactivity kinds. They carry no expiry value and use alert type 0,
        /// so their ticket alerts store Param1 as null, and the display-only duplicate check
        /// compares against null. Sealing these two methods keeps every inactivity subclass on
        /// exactly these values.
        /// </summary>
        private abstract class InactiveBase : AlertDataProvider
        {
            protected InactiveBase(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule)
                : base(serviceInstance, alertRule) { }

            public sealed override double? GetExpireHours()
            {
                return null;
            }

            public sealed override int GetAlertTypeId(bool param)
            {
                return 0;
            }

            /// <summary>
            /// Default summary subject for all inactivity kinds; none of the subclasses shown
            /// replaces it.
            /// </summary>
            public override string GetSummaryMailSubject()
            {
                return Localization.SendSummaryAlertNotSolvedSubject;
            }

            public override string GetSummaryTeamsSubject()
            {
                    return "RequestSummaryInactiveShortAlert";
            }

            /// <summary>
            /// Builds a dateless summary line of the form "tag ticket (solver) url". A null or
            /// empty solver name is replaced by the localized WithoutSolver text. Example: tag
            /// HD-7, ticket Printer, solver S, url U gives "HD-7 Printer (S) U".
            /// </summary>
            protected string MakeSummaryBodyLine(string tag, string ticketName, string solverName, string portalUrl)
            {
                return string.Format(
                    "{0} {1} ({2}) {3}",
                    tag, 
                    ticketName, 
                    string.IsNullOrEmpty(solverName) 
                        ? Localization.WithoutSolver 
                        : solverName, 
                    portalUrl);
            }
        }

        /// <summary>
        /// Provider for rules about inactive applicants. Its mail and Teams wording depend on
        /// whether the rule's target role is the applicant role.
        /// </summary>
        private class InactiveApplicantRule : InactiveBase
        {
            public InactiveApplicantRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule)
                : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveRequesters(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                return Localization.FollowingRequestsAreNotBeingSolved;
            }

            /// <summary>
            /// When the rule's target role value is 9, only rows whose mapped sSolver is null or
            /// empty are returned. For any other value, every mapped row passes.
            /// </summary>
            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                var result = serviceInstance.slaAlertRuleRepository
                    .GetExpiredTicketsInactiveRequestersSummary(alertRule)
                    .Select(MakeBaseInfo);
                if (alertRule.liToRoleStringId == 9)
                {
                    return result.Where(r => string.IsNullOrEmpty(r.sSolver));
                }
                else
                {
                    return result;
                }
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using (LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId)))
                {
                    // Recipients targeted in the applicant role get the waiting-for-your-reply
                    // Teams text. Any other target role gets the not-being-solved text, and the
                    // mail lead line below is chosen by the same test.
                    string teamsNotificationMessage = alertRule.liToRoleStringId == (int)HdRole.Applicant ? Localization.RequestWaitingForYourReplyShortAlert : Localization.RequestNotBeingSolvedShortAlert;
                    var baseInfo = new AlertRecipientBaseInfo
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
                        NonsummaryMailBody = MakeMailBody(alertRule.liToRoleStringId == (int)HdRole.Applicant ? Localization.NonsummaryMailBodyInactiveRequestersRule : Localization.NonsummaryMailBodyRequestNotSolved, item.iHdTicketId, item.liToPersonId),
                        SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),

                        TeamsNotificationMessage = teamsNotificationMessage,
                    };
                    return baseInfo;
                }
            }

            /// <summary>
            /// Applicant mails replace the ticket table and link with the last message sent to the
            /// requester, which the act service renders in the recipient's zone and language.
            /// </summary>
            protected override string MakeMailBody(string mainMessage, int ticketId, int? personId)
            {
                var sb = new StringBuilder();
                sb.AppendLine(mainMessage);

                var timeZone = TimeZoneWithFallback(personId);
                var language = serviceInstance.personService.GetLanguage(personId);

                var lastMessage = serviceInstance.actService.GetLastMessageToRequester(ticketId, timeZone, language);
                sb.Append(lastMessage);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Provider for rules about inactive approvers. When the target role is approver, the texts
        /// say the request awaits approval; otherwise they say it is not being solved. The mail
        /// body uses the base ticket table and link.
        /// </summary>
        private class InactiveApproversRule : InactiveBase
        {
            public InactiveApproversRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule)
                : base(serviceInstance, alertRule) { }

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
                var result = serviceInstance.slaAlertRuleRepository
                    .GetExpiredTicketsInactiveApproversSummary(alertRule)
                    .Select(MakeBaseInfo);
                // Same filter as the applicant kind: with target role value 9, only rows without a
                // solver name remain.
                if (alertRule.liToRoleStringId == 9)
                {
                    return result.Where(r => string.IsNullOrEmpty(r.sSolver));
                }
                else
                {
                    return result;
                }
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using (LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId)))
                {
                    var teamsNotificationMessage = alertRule.liToRoleStringId == (int)HdRole.Approver ? Localization.ThisRequestWaitingForYourApprovalShortAlert : Localization.RequestNotBeingSolvedShortAlert;
                    var baseInfo = new AlertRecipientBaseInfo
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
                        NonsummaryMailBody = MakeMailBody(alertRule.liToRoleStringId == (int)HdRole.Approver ? Localization.NonsummaryMailBodyInactiveApproversRule : Localization.NonsummaryMailBodyRequestNotSolved, item.iHdTicketId, item.liToPersonId),
                        SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),

                        TeamsNotificationMessage = teamsNotificationMessage,
                    };
                    return baseInfo;
                }
            }
        }

        /// <summary>
        /// Provider for rules about inactive operators. When the rule targets the operator role
        /// itself, the summary heading and mail lead line use the no-log-records wording; otherwise
        /// they use the not-being-solved wording. The Teams text is the same for every row.
        /// </summary>
        private class InactiveOperatorsRule : InactiveBase
        {
            public InactiveOperatorsRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule)
                : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveOperators(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                // The summary heading is chosen per rule, not per recipient, because it depends
                // only on the rule's target role.
                return alertRule.liToRoleStringId == (int)HdRole.Operator ? Localization.SummaryMailBodyLogDoesNotContainAnyRecords : Localization.FollowingRequestsAreNotBeingSolved;
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository
                    .GetExpiredTicketsInactiveOperatorsSummary(alertRule)
                    .Select(MakeBaseInfo);
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using (LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId)))
                {
                    var teamsNotificationMessage = Localization.RequestNotBeingSolvedShortAlert;
                    var baseInfo = new AlertRecipientBaseInfo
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
                        NonsummaryMailBody = MakeMailBody(alertRule.liToRoleStringId == (int)HdRole.Operator ? Localization.NonsummaryMailBodyRequestDiaryNotSolved : Localization.NonsummaryMailBodyRequestNotSolved, item.iHdTicketId, item.liToPersonId),
                        SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),

                        TeamsNotificationMessage = teamsNotificationMessage,
                    };
                    return baseInfo;
                }
            }
        }

        /// <summary>
        /// Provider for rules about inactive solvers. It switches wording on the solver target
        /// role, mirroring the operator kind.
        /// </summary>
        private class InactiveSolverRule : InactiveBase
        {
            public InactiveSolverRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule)
                : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveSolvers(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                return alertRule.liToRoleStringId == (int)HdRole.Solver ? Localization.SummaryMailBodyLogDoesNotContainAnyRecords : Localization.FollowingRequestsAreNotBeingSolved;
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository
                    .GetExpiredTicketsInactiveSolversSummary(alertRule)
                    .Select(MakeBaseInfo);
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using (LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId)))
                {
                    var teamsNotificationMessage = Localization.RequestNotBeingSolvedShortAlert;
                    var baseInfo = new AlertRecipientBaseInfo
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
                        NonsummaryMailBody = MakeMailBody(alertRule.liToRoleStringId == (int)HdRole.Solver ? Localization.NonsummaryMailBodyRequestDiaryNotSolved : Localization.NonsummaryMailBodyRequestNotSolved, item.iHdTicketId, item.liToPersonId),
                        SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),

                        TeamsNotificationMessage = teamsNotificationMessage,
                    };
                    return baseInfo;
                }
            }
        }

        /// <summary>
        /// Provider that CreateAlertDataProvider selects for inactive-role value 99. Its wording
        /// switches on a target role value of 99, in the same way the operator and solver kinds
        /// switch on their own role.
        /// </summary>
        private class InactiveSolverGroupRule : InactiveBase
        {
            public InactiveSolverGroupRule(SlaAlertRuleService serviceInstance, tSlaAlertRule alertRule)
                : base(serviceInstance, alertRule) { }

            public override IEnumerable<SlaAlertExpiredTicket> GetExpiredTickets()
            {
                return serviceInstance.slaAlertRuleRepository.GetExpiredTicketsInactiveSolverGroups(alertRule.id);
            }

            public override string GetSummaryMailFirstLine()
            {
                return alertRule.liToRoleStringId == 99 ? Localization.SummaryMailBodyLogDoesNotContainAnyRecords : Localization.FollowingRequestsAreNotBeingSolved;
            }

            public override IEnumerable<AlertRecipientBaseInfo> GetExpiredTicketsWithRecipients()
            {
                return serviceInstance.slaAlertRuleRepository
                    .GetExpiredTicketsInactiveSolverGroupsSummary(alertRule)
                    .Select(MakeBaseInfo);
            }

            private AlertRecipientBaseInfo MakeBaseInfo(SlaAlertInactiveUsersSummary item)
            {
                using (LanguageUtil.ChangeThreadLanguageTemporarily(serviceInstance.LanguageWithFallback(item.iPersonLocaleId)))
                {
                    var teamsNotificationMessage = Localization.RequestNotBeingSolvedShortAlert;
                    var baseInfo = new AlertRecipientBaseInfo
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
                        NonsummaryMailBody = MakeMailBody(alertRule.liToRoleStringId == 99 ? Localization.NonsummaryMailBodyRequestDiaryNotSolved : Localization.NonsummaryMailBodyRequestNotSolved, item.iHdTicketId, item.liToPersonId),
                        SummaryBodyLine = MakeSummaryBodyLine(item.sTag, item.sHdTicket, item.sSolver, item.sPortalURL),

                        TeamsNotificationMessage = teamsNotificationMessage,
                    };
                    return baseInfo;
                }
            }
        }

        /// <summary>
        /// One rendered notification for a ticket and recipient pair, produced by a provider's
        /// MakeBaseInfo. Only the internal-target kind sets IsCurrentTask; rows from every other
        /// kind keep the default false.
        /// </summary>
        private class AlertRecipientBaseInfo
        {
            public int iHdTicketId { get; set; }
            public int? iPersonLocaleId { get; set; }
            public int liSlaAlertRuleId { get; set; }
            /// <summary>
            /// Nullable. Summary grouping puts all rows that lack a person id into one group.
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
            /// <summary>
            /// Plain-text body of the immediate mail; PlainTextToHtml also turns it into the HTML
            /// body.
            /// </summary>
            public string NonsummaryMailBody { get; set; }
            public string SummaryBodyLine { get; set; }
            /// <summary>
            /// Prepared Teams text for the immediate path. The summary path sends a resource name
            /// and ticket ids instead.
            /// </summary>
            public string TeamsNotificationMessage { get; set; }
            public bool IsCurrentTask { get; set; }
        }

        /// <summary>
        /// Length budget for mail subjects. Immediate subjects fit the ticket name plus " (tag)"
        /// within it; summary subjects are trimmed to it.
        /// </summary>
        private const int MessageLengthLimit = 150;

        /// <summary>
        /// Provides the transaction scopes that the display-only and immediate paths open for each
        /// ticket.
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

        public SlaAlertRuleService(
            IDbContext dbContext,
            ISlaAlertRuleRepository slaAlertRuleRepository, 
            ISlaAlertRepository slaAlertRepository,
            ITicketAlertRepository ticketAlertRepository,
            ITicketRepository ticketRepository,
            IOpeningHoursRepository openingHoursRepository,
            ISlaRepository slaRepository,
            IDbRepository dbRepository,
            IPersonService personService,
            IPropertyRepository propertyRepository,
            IMailQueueService mailQueueService,
            IActService actService,
            ITeamsNotificationService teamsNotificationService,
            IPersonRepository personRepository,
            INotificationHelperService notificationHelperService,
            IProfileValueService profileValueService,
            IPerformanceService performanceService,
            ITicketTaskService ticketTaskService
        )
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

        /// <summary>
        /// Entry point for one alert pass. Rules are loaded once and handled in three filtered
        /// sweeps, in a fixed order. Each rule is timed, and a performance record is written for it
        /// when the performance service asks for one.
        /// </summary>
        public void ProcessAndSendAlerts()
        {
            // One stopwatch serves every rule. Restart at the top of each rule resets it, even if
            // the previous rule threw before calling Stop.
            var sw = new Stopwatch();
            // The system person is recorded as the actor on every performance record of this pass.
            var systemPersId = personRepository.GetSystem().iPersonId;
            // These caches are shared by all immediate-email rules in this pass. Each SLA and each
            // opening-hours calendar is therefore evaluated at most once per pass.
            var slaOpeningHoursActiveCache = new Dictionary<int, bool>(); // key = slaId, value = IsSlaOpeningHoursActive
            var openingHoursActiveCache = new Dictionary<int, bool>(); // key = openingHoursId, value = IsCurrentlyActive

            Log.Trace("");

            var alertRules = slaAlertRuleRepository.GetAll();

            // Nejprve zpracujeme display only pravidla, aby se to promítlo co nejdříve
            foreach (var alertRule in alertRules.Where(rule => rule.SendByEmail == false))
            {
                try
                {
                    var startDateTime = DateTime.UtcNow;
                    var operationType = OperationType.AS_SlaAlertDisplayRecalc;

                    sw.Restart();

                    ProcessDisplayOnlyRule(alertRule);

                    sw.Stop();

                    // The rule id is attached as the only data item, so performance records can be
                    // traced back to a rule.
                    if ((performanceService.ShouldWriteRecord(operationType)) == true)
                    {
                        var data = new AppOperationData[1];
                        data[0] = new AppOperationData("AlertRuleId", alertRule.id);
                        performanceService.CreateAndAddPerfRecord(operationType, data, startDateTime, sw, null, systemPersId);
                    };
                }
                catch (Exception ex)
                {
                    // Catching per rule means a provider that cannot be created, or a failing
                    // query, skips only this rule.
                    Log.Error(ex, "Error during sending display only SLA alerts. Alert rule ID: {AlertRuleId}.", alertRule.id);
                }
            }

            // Immediate-email rules are those sent by email that have no summary send hour.
            foreach (var alertRule in alertRules.Where(rule => rule.SendByEmail == true && rule.fSummarySendHour == null))
            {
                try
                {
                    var startDateTime = DateTime.UtcNow;
                    var operationType = OperationType.AS_SlaNonsummaryRuleRecalc;

                    sw.Restart();

                    ProcessNonsummaryEmailRule(alertRule, slaOpeningHoursActiveCache, openingHoursActiveCache);

                    sw.Stop();

                    if ((performanceService.ShouldWriteRecord(operationType)) == true)
                    {
                        var data = new AppOperationData[1];
                        data[0] = new AppOperationData("AlertRuleId", alertRule.id);
                        performanceService.CreateAndAddPerfRecord(operationType, data, startDateTime, sw, null, systemPersId);
                    };
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during sending non-summary SLA alerts. Alert rule ID: {AlertRuleId}.", alertRule.id);
                }
            }

            // Summary rules have a send hour. ProcessSummaryEmailRule itself decides whether
            // today's summary is due, so it is called on every pass.
            foreach (var alertRule in alertRules.Where(rule => rule.SendByEmail == true && rule.fSummarySendHour != null))
            {
                try
                {
                    var startDateTime = DateTime.UtcNow;
                    var operationType = OperationType.AS_SlaSummaryRuleRecalc;

                    sw.Restart();

                    ProcessSummaryEmailRule(alertRule);

                    sw.Stop();

                    if ((performanceService.ShouldWriteRecord(operationType)) == true)
                    {
                        var data = new AppOperationData[1];
                        data[0] = new AppOperationData("AlertRuleId", alertRule.id);
                        performanceService.CreateAndAddPerfRecord(operationType, data, startDateTime, sw, null, systemPersId);
                    };
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during sending summary SLA alerts. Alert rule ID: {AlertRuleId}.", alertRule.id);
                }
            }
        }

        /// <summary>
        /// Raises ticket alerts without sending anything. For each expired ticket it writes an
        /// alert and a log row only if no alert with the same type, severity and expiry parameter
        /// already exists. Repeated passes therefore add no second alert for the same condition.
        /// </summary>
        private void ProcessDisplayOnlyRule(tSlaAlertRule alertRule)
        {
            Log.Trace("Processing display only SLA alert rule {AlertRuleId}", alertRule.id);

            var alertDataProvider = CreateAlertDataProvider(alertRule);

            var expiredTickets = alertDataProvider.GetExpiredTickets();
            // Computed once per rule, because the expiry value depends only on the rule.
            var param = alertDataProvider.GetExpireHours();

            foreach (var expiredTicketInfo in expiredTickets)
            {
                var ticketId = expiredTicketInfo.TicketId;
                bool isCurrentTask = expiredTicketInfo.IsCurrentTask;
                // The type depends on the row's task flag, so a task alert and a request alert on
                // one ticket are checked independently.
                var ticketAlertTypeId = alertDataProvider.GetAlertTypeId(isCurrentTask);

                var alertNotExists = ticketAlertRepository.ExistByParams(ticketId, ticketAlertTypeId, alertRule.TicketAlertSeverityId, param) == false;
                if (alertNotExists)
                {
                    // The alert and its log row are committed together. If either insert throws,
                    // the scope is disposed without a commit, and the exception reaches the
                    // per-rule catch, ending this rule's loop.
                    using (var scope = dbContext.GetScope())
                    {
                        scope.BeginTransaction();

                        WriteAlertToTicket(ticketId, alertRule, alertDataProvider, isCurrentTask);

                        // Passing an empty string rather than null makes LogAlert write the row
                        // with no recipients.
                        LogAlert(ticketId, string.Empty, alertRule, alertDataProvider, isCurrentTask);

                        scope.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Sends immediate notifications for a rule, but only while the rule's SLA is within its
        /// opening hours. Rows are grouped by ticket: each ticket gets one ticket alert, a message
        /// per recipient, and one log row listing all recipients, all within one transaction.
        /// </summary>
        private void ProcessNonsummaryEmailRule(tSlaAlertRule alertRule, Dictionary<int, bool> slaOpeningHoursActiveCache,
            Dictionary<int, bool> openingHoursActiveCache)
        {
            Log.Trace("Processing nonsummary email SLA alert rule {AlertRuleId}", alertRule.id);

            var alertDataProvider = CreateAlertDataProvider(alertRule);

            // Take into account SLA applicability on opening hours
            if (IsSlaOpeningHoursActive(alertRule.liSlaId, slaOpeningHoursActiveCache, openingHoursActiveCache))
            {
                var ticketsWithRecipients = alertDataProvider.GetExpiredTicketsWithRecipients();
                foreach (var recipientTickets in ticketsWithRecipients.GroupBy(item => item.iHdTicketId))
                {
                    using (var scope = dbContext.GetScope())
                    {
                        scope.BeginTransaction();
                   
                        // The first row of a ticket's group supplies the task flag for that
                        // ticket's alert and log row.
                        var isCurrentTask = recipientTickets.First()?.IsCurrentTask ?? false;
                        WriteAlertToTicket(recipientTickets.Key, alertRule, alertDataProvider, isCurrentTask);

                        string errorText = null;
                        // A failed send for one recipient does not stop the others. Only the last
                        // failure's text is kept and stored on the ticket's log row.
                        foreach (var recipient in recipientTickets)
                        {
                            try
                            {
                                MakeAndSendNonSummaryEmail(recipient, alertRule, alertDataProvider);
                            }
                            catch (Exception ex)
                            {
                                errorText = ex.ToString(); // pro kazdeho recipienta se pocita s tou samou Error hodnotou (az nakonec vyhodnotime)
                            }
                        }

                        // Recipient addresses are joined with "; " into the log row's sTo. The
                        // list includes recipients whose send failed or was skipped.
                        var toEmails = recipientTickets.Reduce("; ", recipient => recipient.sPersonEmail);
                        LogAlert(recipientTickets.Key, toEmails, alertRule, alertDataProvider, isCurrentTask, errorText);

                        // The commit happens even when sends failed, so the alert and a log row
                        // carrying the error text are kept.
                        scope.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Sends one recipient's Teams message and then, unless email is switched off for them,
        /// queues the immediate mail, all under the recipient's locale. If no person matches the
        /// email address, Teams may still reach liToPersonId, but no mail is queued.
        /// </summary>
        private void MakeAndSendNonSummaryEmail(AlertRecipientBaseInfo recipient, tSlaAlertRule alertRule, AlertDataProvider alertDataProvider)
        {
            using (LanguageUtil.ChangeThreadLanguageTemporarily(LanguageWithFallback(recipient.iPersonLocaleId)))
            {
                var emailPerson = personRepository.GetByEmailUnique(recipient.sPersonEmail);
                var ticket = ticketRepository.GetById(recipient.iHdTicketId);
                // Teams goes out before the email preference and addresses are checked, so it does
                // not depend on either.
                SendTeamsAlertNotification(emailPerson, recipient, ticket);

                if (emailPerson != null)
                {
                    var sendByEmailSettings = profileValueService.Get(emailPerson.iPersonId, "Software\\ALC\\Service Desk\\SendNotificationByEmail");
                    var sendByEmailSettingsValue = sendByEmailSettings?.IntValue;
                    // A missing profile value counts as enabled. Only an explicit 0 turns email
                    // off, since a null value is not equal to 0.
                    var sendByEmail = sendByEmailSettingsValue != 0;
                    if (sendByEmail)
                    {
                        // Budget for the ticket name. The subject is name + " (" + tag + ")", so
                        // the tag and three characters come off the limit: a 6-character tag
                        // leaves 141.
                        var ticketMaxLength = MessageLengthLimit - recipient.sTag.Length - 3;
                        var ticketTemp = recipient.sHdTicket;
                        if (ticketTemp.Length > ticketMaxLength)
                        {
                            ticketTemp = recipient.sHdTicket.TrimToLength(ticketMaxLength);
                        }
                        var fromMailAddress = MakeMailAddress(recipient.sHdSectionEmail);
                        var toMailAddress = MakeMailAddress(recipient.sPersonEmail, recipient.sPerson);
                        // An empty or unparseable sender or recipient address silently skips this
                        // mail; the Teams message has already gone.
                        if (fromMailAddress == null || toMailAddress == null)
                        {
                            return;
                        }
                        else
                        {
                            // HTML and plain-text bodies come from the same text, and the mail
                            // uses UTF-8 as its default charset.
                            var message = new MailMessage
                            {
                                DefaultCharset = Encoding.UTF8,
                                Subject = ticketTemp + " (" + recipient.sTag + ")",
                                BodyHtml = PlainTextToHtml(recipient.NonsummaryMailBody),
                                BodyText = recipient.NonsummaryMailBody,
                                From = fromMailAddress,
                                To = toMailAddress,
                            };
                            // The mail is handed to the queue service at standard priority. The
                            // caller records any exception thrown up to this point.
                            mailQueueService.Queue(message, MailQueuePriority.Standard);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts plain text for the HTML body. It HTML-encodes first and only then turns URLs
        /// into links, so the inserted link markup is not escaped. A pre block with pre-wrap keeps
        /// line breaks and wraps long lines. Null or empty text is returned unchanged.
        /// </summary>
        private string PlainTextToHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var encodedText = WebUtility.HtmlEncode(text);
            encodedText = StringLib.ReplaceURLWithHtmlLink(encodedText);

            return @$"
            <html>
                <head>
                    <meta charset=""utf-8"">
                    <style>{notificationHelperService.GetHtmlStyles()}</style>
                </head>
                <body>
                    <pre class=""base_font"" style=""white-space: pre-wrap;"">{encodedText}</pre>
                </body>
            </html>";
        }

        /// <summary>
        /// Sends a rule's daily per-person summaries at most once a day, after its UTC send hour.
        /// It then writes one log row per ticket and stamps the rule's last-sent time. Unlike the
        /// other two paths, it writes no ticket alert and does not check opening hours.
        /// </summary>
        private void ProcessSummaryEmailRule(tSlaAlertRule alertRule)
        {
            Log.Trace("Processing summary email SLA alert rule {AlertRuleId}", alertRule.id);

            // A rule never sent before uses MinValue, so the check below lets its first run
            // through at any hour.
            var lastSent = alertRule.dSummaryLastSent ?? DateTime.MinValue;
            var currentTime = DateTime.UtcNow;
            // The send hour is a fractional number of hours after UTC midnight: 7.5 gives 07:30
            // today. The deadline is the same time yesterday.
            var initHour = DateTime.UtcNow.Date + TimeSpan.FromHours(alertRule.fSummarySendHour.Value);
            var deadline = initHour.AddDays(-1);

            // && binds before ||. The pass is skipped when it is before today's send time and the
            // last send was at or after yesterday's, or when today's send has already happened.
            // With a 07:30 send time: at 06:00, after a send yesterday at 08:00, skip. At 08:00,
            // yesterday's 08:00 is before today's 07:30, so send. Later runs today skip. If the
            // last send is older than yesterday's 07:30, a run at 06:00 already sends.
            if (currentTime < initHour && lastSent >= deadline || lastSent >= initHour) // uplynul aktualni den + 24 hod.
            {
                return;
            }

            // The sender comes from the SLA alert setting, falling back to the standard sender
            // address.
            var summaryMailSender = propertyRepository.SlaAlert_FromEmail.Value;
            if (string.IsNullOrEmpty(summaryMailSender))
            {
                summaryMailSender = propertyRepository.MimerexStandardSenderAddress.Value;
            }
            // With no sender configured, the rule returns before dSummaryLastSent is updated, so
            // every later pass checks again.
            if (string.IsNullOrEmpty(summaryMailSender))
            {
                return;
            }

            var alertDataProvider = CreateAlertDataProvider(alertRule);

            var ticketsWithRecipients = alertDataProvider.GetExpiredTicketsWithRecipients();
            // One summary goes to each recipient person. Rows without a person id share one group
            // and are addressed by that group's first row.
            foreach (var recipientTickets in ticketsWithRecipients.GroupBy(item => item.liToPersonId))
            {
                MakeAndSendSummaryNotification(recipientTickets, alertRule, alertDataProvider, summaryMailSender);
            }

            // Log rows are written per ticket and list every recipient of that ticket, whether or
            // not each mail was queued.
            foreach (var recipientTickets in ticketsWithRecipients.GroupBy(item => item.iHdTicketId))
            {
                var toEmails = recipientTickets.Reduce("; ", group => group.sPersonEmail);
                var isCurrentTask = recipientTickets.First()?.IsCurrentTask ?? false;
                LogAlert(recipientTickets.Key, toEmails, alertRule, alertDataProvider, isCurrentTask);
            }

            // Stamped only after all sends and logs. An exception earlier leaves the previous
            // value in place.
            alertRule.dSummaryLastSent = DateTime.UtcNow;
            slaAlertRuleRepository.Update(alertRule);
        }

        /// <summary>
        /// Builds one person's summary. It first sends a Teams summary with all of the person's
        /// ticket ids. Then, if email is allowed and both addresses parse, it queues a mail with a
        /// heading, one line per ticket and the SLA name. Language, name and address all come from
        /// the group's first row.
        /// </summary>
        private void MakeAndSendSummaryNotification(IGrouping<int?, SlaAlertRuleService.AlertRecipientBaseInfo> recipientTickets, tSlaAlertRule alertRule, AlertDataProvider alertDataProvider, string summaryMailSender)
        {
            var firstRecipient = recipientTickets.First();
            var language = LanguageWithFallback(firstRecipient.iPersonLocaleId);
            using (LanguageUtil.ChangeThreadLanguageTemporarily(language))
            {
                var fromMailAddress = MakeMailAddress(summaryMailSender);
                var toMailAddress = MakeMailAddress(firstRecipient.sPersonEmail, firstRecipient.sPerson);
                var emailPerson = personRepository.GetByEmailUnique(firstRecipient.sPersonEmail);

                // Ticket ids keep the order of the group's rows, which matches the order of the
                // mail's summary lines.
                var idsForEmailPerson = recipientTickets.Select(m => m.iHdTicketId).ToList();
                SendTeamsAlertNotification(emailPerson, firstRecipient, idsForEmailPerson, alertDataProvider.GetSummaryTeamsSubject());

                if (emailPerson != null)
                {
                    var sendByEmailSettings = profileValueService.Get(emailPerson.iPersonId, "Software\\ALC\\Service Desk\\SendNotificationByEmail");
                    var sendByEmailSettingsValue = sendByEmailSettings?.IntValue;
                    var sendByEmail = sendByEmailSettingsValue != 0;
                    // An unusable address or an explicit email opt-out ends the method here, after
                    // the Teams summary has already been sent.
                    if (fromMailAddress == null || toMailAddress == null || sendByEmail == false)
                    {
                        return;
                    }
                    else 
                    { 
                        var tempSb = new StringBuilder();
                        tempSb.AppendLine(alertDataProvider.GetSummaryMailFirstLine());
                        tempSb.AppendLine();
                        // Each row contributes its prepared SummaryBodyLine in group order,
                        // between two blank lines.
                        foreach (var group in recipientTickets)
                        {
                            tempSb.AppendLine(group.SummaryBodyLine);
                        }
                        tempSb.AppendLine();
                        tempSb.Append(Localization.SLA);
                        tempSb.Append(": ");
                        // The SLA name is localized for the recipient's language, falling back to
                        // the base name when no localized record is returned.
                        var sla = slaRepository.GetByIdLocalized(alertRule.liSlaId, language);
                        tempSb.Append(sla?.LocalizedSla ?? slaRepository.GetById(alertRule.liSlaId).sSla);

                        // The subject is the kind's localized summary heading, cut to
                        // MessageLengthLimit.
                        var message = new MailMessage
                        {
                            DefaultCharset = Encoding.UTF8,
                            Subject = alertDataProvider.GetSummaryMailSubject().TrimToLength(MessageLengthLimit),
                            BodyHtml = PlainTextToHtml(tempSb.ToString()),
                            BodyText = tempSb.ToString(),
                            From = fromMailAddress,
                            To = toMailAddress,
                        };
                        mailQueueService.Queue(message, MailQueuePriority.Standard);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the ticket alert with the provider's type and expiry, the rule's severity and
        /// the current UTC time, then calls UpdateTicketAlert for the ticket. The display-only and
        /// immediate paths call this inside their transaction.
        /// </summary>
        private void WriteAlertToTicket(int ticketId, tSlaAlertRule alertRule, AlertDataProvider alertDataProvider, bool param)
        {
            var log = new TicketAlert
            {
                TicketId = ticketId,
                TicketAlertTypeId = alertDataProvider.GetAlertTypeId(param), 
                SeverityId = alertRule.TicketAlertSeverityId,
                Param1 = alertDataProvider.GetExpireHours(),
                Raised = DateTime.UtcNow,
            };
            ticketAlertRepository.Insert(log);

            ticketRepository.UpdateTicketAlert(ticketId);
        }

        /// <summary>
        /// Writes the log row, with the kind's deadline snapshot and the optional error text. A
        /// null recipient list skips logging; the display-only path passes an empty string so that
        /// it still logs.
        /// </summary>
        private void LogAlert(int ticketId, string toEmails, tSlaAlertRule alertRule, AlertDataProvider alertDataProvider, bool isCurrentTask, string errorText = null)
        {
            if (toEmails == null) 
                return;

            var slaAlert = alertDataProvider.GetSlaAlertLogObject(ticketId, toEmails, isCurrentTask);
            slaAlert.sError = errorText;
            slaAlertRepository.Insert(slaAlert);
        }

        /// <summary>
        /// Decides whether the SLA's opening hours are active now, with results cached per SLA and
        /// per opening-hours id. An SLA without opening hours counts as always active. Example:
        /// SLAs 1 and 2 share opening hours 5. The first call queries IsCurrentlyActive(5) and
        /// caches the result under both keys; the second call finds 5 already cached and only adds
        /// SLA 2.
        /// </summary>
        private bool IsSlaOpeningHoursActive(int slaId, Dictionary<int, bool> slaOpeningHoursActiveCache, Dictionary<int, bool> openingHoursActiveCache)
        {
            if (slaOpeningHoursActiveCache.TryGetValue(slaId, out var resultDict))
            {
                return resultDict;
            }

            var sla = slaRepository.GetById(slaId);

            if (sla.liOpeningHoursId != null)
            {
                if (openingHoursActiveCache.TryGetValue(sla.liOpeningHoursId.Value, out var resultOH))
                {
                    // A calendar already evaluated for another SLA is reused, and its result is
                    // cached under this SLA too.
                    slaOpeningHoursActiveCache[slaId] = resultOH;
                    return resultOH;
                }
                else
                {
                    var result = openingHoursRepository.IsCurrentlyActive(sla.liOpeningHoursId.Value);
                    openingHoursActiveCache[sla.liOpeningHoursId.Value] = result;
                    slaOpeningHoursActiveCache[slaId] = result;
                    return result;
                }
            }
            else
            {
                // With no opening hours attached, the SLA counts as always active, and that is
                // cached too.
                slaOpeningHoursActiveCache[slaId] = true;
                return true;
            }
        }

        /// <summary>
        /// Validates the address with System.Net.Mail.MailAddress, then converts it to the Rebex
        /// type that MailMessage uses. Empty input, or a parse failure signalled by FormatException
        /// or ArgumentException, yields null, which callers treat as "skip this mail".
        /// </summary>
        private MailAddress MakeMailAddress(string mailString, string mailStringDisplayName = null)
        {
            if (string.IsNullOrEmpty(mailString))
            {
                return null;
            }

            try
            {
                System.Net.Mail.MailAddress netMailAddress;
                // Without an explicit name, the parser keeps any display name written inside the
                // address string itself.
                if (string.IsNullOrEmpty(mailStringDisplayName))
                {
                    netMailAddress = new System.Net.Mail.MailAddress(mailString);
                }
                else
                {
                    netMailAddress = new System.Net.Mail.MailAddress(mailString, mailStringDisplayName);
                }

                return new MailAddress(netMailAddress.Address, netMailAddress.DisplayName);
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
        /// Culture for a person locale id. A null id uses the database's culture; otherwise
        /// CultureInfo.GetCultureInfo resolves the LCID, throwing CultureNotFoundException for an
        /// unknown id.
        /// </summary>
        protected CultureInfo LanguageWithFallback(int? personLocaleId)
        {
            return personLocaleId == null
                ? dbRepository.GetCultureInfo()
                : CultureInfo.GetCultureInfo(personLocaleId.Value);
        }

        /// <summary>
        /// Chooses the Teams recipient. A person found by email is used as given. Otherwise a
        /// nonzero liToPersonId is loaded, and the result is dropped to null if that person is a
        /// guest or a system person.
        /// </summary>
        private tPerson ReturnTeamsRecipient(tPerson person, int? recipientId)
        {
            var emailPerson = person;

            if (emailPerson == null && (recipientId != null && recipientId != 0))
            {
                emailPerson = personRepository.GetById(recipientId.Value);
                if ((emailPerson != null) && (emailPerson.bPersonGuest || emailPerson.bPersonSystem))
                {
                   return null;
                }
            }

            return emailPerson;
        }

        /// <summary>
        /// Immediate Teams message about one ticket, using the row's prepared text.
        /// </summary>
        private void SendTeamsAlertNotification(tPerson emailPerson, SlaAlertRuleService.AlertRecipientBaseInfo recipient, tHdTicket ticket)
        {
            var toTeamsPerson = ReturnTeamsRecipient(emailPerson, recipient.liToPersonId);
            if (toTeamsPerson != null)
            {
                teamsNotificationService.CheckAndSendSingle(toTeamsPerson, ticket, recipient.TeamsNotificationMessage, false);
            }
        }


        /// <summary>
        /// Teams summary listing several tickets; resourceName is the kind's summary resource name.
        /// </summary>
        private void SendTeamsAlertNotification(tPerson emailPerson, SlaAlertRuleService.AlertRecipientBaseInfo recipient, List<int> ticketIds, string resourceName)
        {
            var toTeamsPerson = ReturnTeamsRecipient(emailPerson, recipient.liToPersonId);
            if (toTeamsPerson != null)
            {
                teamsNotificationService.CheckAndSendSingleSummary(toTeamsPerson, ticketIds, resourceName);
            }
        }

        /// <summary>
        /// Picks the provider from the first expiry field that is set, in this order: internal
        /// target, deadline, first reaction. Only when all three are null does the inactive role
        /// decide. Value 99 selects the solver-group kind. Any other unmatched value throws, and
        /// the per-rule catch in ProcessAndSendAlerts logs it.
        /// </summary>
        private AlertDataProvider CreateAlertDataProvider(tSlaAlertRule alertRule)
        {
            if (alertRule.InternalTargetExpireHours != null)
            {
                return new InternalTargetRule(this, alertRule);
            }

            if (alertRule.fDeadlineExpireHours != null)
            {
                return new DeadlineRule(this, alertRule);
            }

            if (alertRule.FirstReactionExpireHours != null)
            {
                return new FirstReactionRule(this, alertRule);
            }

            switch (alertRule.liInactiveRoleStringId)
            {
                case (int)HdRole.Applicant:
                    return new InactiveApplicantRule(this, alertRule);
                case (int)HdRole.Approver:
                    return new InactiveApproversRule(this, alertRule);
                case (int)HdRole.Operator:
                    return new InactiveOperatorsRule(this, alertRule);
                case (int)HdRole.Solver:
                    return new InactiveSolverRule(this, alertRule);
                case 99:
                    return new InactiveSolverGroupRule(this, alertRule);
                default:
                    // A null role id appears as 0 in the message.
                    throw new Exception($"Alert rule type {alertRule.liInactiveRoleStringId ?? 0} not implemented.");
            }
        }
    }
}
