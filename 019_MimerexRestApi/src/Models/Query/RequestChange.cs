/*
 * Describes one request-change row from a query, binding each property to an XML-encoded column
 * label. For example, "Start_x0020__x0028_UTC_x0029_" decodes to "Start (UTC)". Matching happens
 * only on these Name strings, and nullable types mark columns that may come back empty.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class RequestChange : QueryModelBase
{
    [DataMember(Name = "Duration_x0020__x0028_hours_x0029_")] public virtual double? DurationHours { get; set; }
    /// <summary>
    /// Unlike DurationHours, this member, RunningSLAHours and SLAPausedHours are plain doubles. An
    /// absent value therefore reads as 0 and cannot be told apart from a real zero.
    /// </summary>
    [DataMember(Name = "Duration_x0020_in_x0020_operating_x0020_hours_x0020__x0028_hours_x0029_")] public virtual double DurationInOperatingHoursHours { get; set; }
    [DataMember(Name = "End_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? EndUTC { get; set; }
    [DataMember(Name = "Request_x0020_number")] public virtual int RequestNumber { get; set; }
    [DataMember(Name = "Running_x0020_SLA_x0020__x0028_hours_x0029_")] public virtual double RunningSLAHours { get; set; }
    [DataMember(Name = "Service_x0020_ID")] public virtual int? ServiceID { get; set; }
    [DataMember(Name = "SLA_x0020_ID")] public virtual int? SLAID { get; set; }
    [DataMember(Name = "SLA_x0020_paused_x0020__x0028_hours_x0029_")] public virtual double SLAPausedHours { get; set; }
    [DataMember(Name = "Solver_x0020_group")] public virtual string SolverGroup { get; set; }
    [DataMember(Name = "Solver_x0020_ID")] public virtual int? SolverID { get; set; }
    [DataMember(Name = "Start_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? StartUTC { get; set; }
    /// <summary>
    /// Status, solver, service and SLA ids are all int?, so a missing reference stays null.
    /// RequestNumber, by contrast, is a plain int and falls back to 0.
    /// </summary>
    [DataMember(Name = "Status_x0020_ID")] public virtual int? StatusID { get; set; }
    [DataMember(Name = "Ticket_x0020_closed_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? TicketClosedUTC { get; set; }
}
