/*
 * A plain property bag with no behaviour. Several values come as an id next to its display text:
 * the section and SLA ids sit beside TicketService and TicketSla, and Urgency, Impact and Priority
 * sit beside UrgencyName, ImpactName and PriorityName.
 */
using System;

namespace Mimerex.API.SD.Model;

/// <summary>
/// A ticket's data as notifications show it, localized to one locale (ITicketRepository.GetNotificationInfo).
/// </summary>
public class NotificationModel
{
    public int TicketId { get; set; }
    public DateTime TickedCreated { get; set; }
    public string DeviceCode { get; set; }
    public string TicketMessageTag { get; set; }
    public string TicketTitle { get; set; }
    /// <summary>
    /// Both deadlines are nullable, so code that formats them must handle a ticket without a value.
    /// </summary>
    public DateTime? TicketDeadline { get; set; }
    public DateTime? FirstReactionDeadline { get; set; }
    public string TicketSla { get; set; }
    public string TicketService { get; set; }
    public string TicketServicePhone { get; set; }
    public string TicketServiceProcess { get; set; }
    public int liHdTicketHdSectionId { get; set; }
    public int liHdTicketSlaId { get; set; }
    /// <summary>
    /// These are column value ids, the same kind of id that new tickets take from the default
    /// impact, urgency and priority values; the readable texts are the Name properties below.
    /// </summary>
    public int Urgency { get; set; }
    public int Impact { get; set; }
    public int Priority { get; set; }
    public int RelatedAccountId { get; set; }
    public string SolverGroup { get; set; }
    public string Solver { get; set; }
    public string UserName { get; set; }
    public string UserEmail { get; set; }
    public string UserPhone { get; set; }
    public string UserMobile { get; set; }
    public string UserAccount { get; set; }
    public string PriorityName { get; set; }
    public string ImpactName { get; set; }
    public string UrgencyName { get; set; }
    public string TicketStatus { get; set; }
}
