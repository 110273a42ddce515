/*
 * Describes one request row from a query that carries its time broken into calendar parts. It also
 * carries requester, service, SLA and solver details, each bound to an XML-encoded column label.
 * Only the exact Name strings link a property to its column, so a renamed property keeps working
 * but an edited Name does not. Nullable types mark columns that may be empty.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class RequestContinualResponse : QueryModelBase
{
    /// <summary>
    /// The date, hour, week, month, quarter and year columns are separate members, each filled on
    /// its own. The type never derives one from another, so a DateUTC and a MonthUTC that disagree
    /// are kept exactly as sent.
    /// </summary>
    [DataMember(Name = "Date_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? DateUTC { get; set; }
    [DataMember(Name = "Due_x0020_date_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? DueDateUTC { get; set; }
    [DataMember(Name = "Highest_x0020_request")] public virtual int? HighestRequest { get; set; }
    [DataMember(Name = "Highest_x0020_service")] public virtual string HighestService { get; set; }
    [DataMember(Name = "Hour_x0020__x0028_UTC_x0029_")] public virtual int? HourUTC { get; set; }
    [DataMember(Name = "Informed_x0020_by")] public virtual string InformedBy { get; set; }
    [DataMember(Name = "Internal_x0020_target")] public virtual string InternalTarget { get; set; }
    /// <summary>
    /// This label decodes to "Internal target (due date) (UTC)". It differs from the similarly
    /// named due-date label in Request, so the two Name strings cannot be copied between types.
    /// </summary>
    [DataMember(Name = "Internal_x0020_target_x0020__x0028_due_x0020_date_x0029__x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? InternalTargetDueDateUTC { get; set; }
    [DataMember(Name = "Month_x0020__x0028_UTC_x0029_")] public virtual int? MonthUTC { get; set; }
    [DataMember(Name = "Month_x0020_starting_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? MonthStartingUTC { get; set; }
    [DataMember(Name = "Organization_x0020__x0028_requester_x0029_")] public virtual string OrganizationRequester { get; set; }
    [DataMember(Name = "Process")] public virtual string Process { get; set; }
    [DataMember(Name = "Quarter_x0020__x0028_UTC_x0029_")] public virtual int? QuarterUTC { get; set; }
    [DataMember(Name = "Related_x0020_organization")] public virtual string RelatedOrganization { get; set; }
    [DataMember(Name = "Request_x0020_name")] public virtual string RequestName { get; set; }
    /// <summary>
    /// RequestNumber, RequesterID, ServiceID and SLAID are plain ints, so a missing value reads as
    /// 0. RequestersOrganizationID and SolverID are int? and keep null.
    /// </summary>
    [DataMember(Name = "Request_x0020_number")] public virtual int RequestNumber { get; set; }
    [DataMember(Name = "Request_x0020_tag_x0020_and_x0020_title")] public virtual string RequestTagAndTitle { get; set; }
    [DataMember(Name = "Requester")] public virtual string Requester { get; set; }
    [DataMember(Name = "Requester_x0020_ID")] public virtual int RequesterID { get; set; }
    [DataMember(Name = "Requesters_x0020_organization_x0020_ID")] public virtual int? RequestersOrganizationID { get; set; }
    [DataMember(Name = "Service")] public virtual string Service { get; set; }
    [DataMember(Name = "Service_x0020_ID")] public virtual int ServiceID { get; set; }
    [DataMember(Name = "SLA")] public virtual string SLA { get; set; }
    [DataMember(Name = "SLA_x0020_ID")] public virtual int SLAID { get; set; }
    [DataMember(Name = "Solver")] public virtual string Solver { get; set; }
    [DataMember(Name = "Solver_x0020_ID")] public virtual int? SolverID { get; set; }
    /// <summary>
    /// TimeHours is a non-nullable double, so an absent value reads as 0.0 and cannot be
    /// distinguished from a recorded zero.
    /// </summary>
    [DataMember(Name = "Time_x0020__x0028_hours_x0029_")] public virtual double TimeHours { get; set; }
    [DataMember(Name = "Week_x0020__x0028_UTC_x0029_")] public virtual int? WeekUTC { get; set; }
    [DataMember(Name = "Week_x0020_starting_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? WeekStartingUTC { get; set; }
    [DataMember(Name = "Year_x0020__x0028_UTC_x0029_")] public virtual int? YearUTC { get; set; }
}
