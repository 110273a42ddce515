/*
 * Defines internal data shapes for SLA alert processing: a small expired-ticket record and a base
 * summary row with ticket, recipient, locale, rule, solver and portal fields. Four subclasses each
 * add one kind of timing data: a ticket deadline, a next-action deadline, a summary send hour, or
 * an internal target's title, due date and current-task flag.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using System;
using System.Web;
using Database = Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model
{
   internal class SlaAlertExpiredTicket
    {
        public int TicketId { get; set; }
        public bool IsCurrentTask { get; set; }
    }

    internal class SlaAlertSummaryBase
    {
        public int iHdTicketId { get; set; }
        public int? iPersonLocaleId { get; set; }
        public int iSlaAlertRuleId { get; set; }
        public int? liToPersonId { get; set; }
        public string sHdSectionEmail { get; set; }
        public string sHdTicket { get; set; }
        public string sHdTicketUserEmail { get; set; }
        public string sPerson { get; set; }
        public string sPersonEmail { get; set; }
        public string sPortalURL { get; set; }
        public string sSolver { get; set; }
        /// <summary>
        /// sTag is the only string in this base declared nullable.
        /// </summary>
        public string? sTag { get; set; }
    }

    internal class SlaAlertDeadlineSummary : SlaAlertSummaryBase
    {
        public DateTime? dHdTicketDeadline { get; set; }
    }

    internal class SlaAlertFirstReactionSummary : SlaAlertSummaryBase
    {
        public DateTime? NextActionDeadline { get; set; }
    }

    internal class SlaAlertInactiveUsersSummary : SlaAlertSummaryBase
    {
        /// <summary>
        /// Stored as a nullable double rather than an integer, so a fraction of an hour fits.
        /// </summary>
        public double? fSummarySendHour { get; set; }
    }

    internal class SlaAlertInternalTargetSummary : SlaAlertSummaryBase
    {
        public string Title { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsCurrentTask { get; set; }
    }
}
