/*
 * Describes one log entry attached to a request, as returned by a query. It binds costs,
 * timestamps, type, subject and flags to XML-encoded column labels. For example,
 * "Log_x0020_record_x0020_type" decodes to "Log record type".
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class RequestLogRecord : QueryModelBase
{
    [DataMember(Name = "Cost_x0020__x002D__x0020_Distance_x0020_traveled_x0020__x0028_km_x0029_")] public virtual double? CostDistanceTraveledKm { get; set; }
    [DataMember(Name = "Cost_x0020__x002D__x0020_Time_x0020_traveled_x0020__x0028_hours_x0029_")] public virtual double? CostTimeTraveledHours { get; set; }
    [DataMember(Name = "Cost_x0020__x002D__x0020_Work_x0020__x0028_hours_x0029_")] public virtual double? CostWorkHours { get; set; }
    [DataMember(Name = "Cost_x0020__x0028_hours_x0029_")] public virtual double? CostHours { get; set; }
    [DataMember(Name = "Created_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? CreatedUTC { get; set; }
    /// <summary>
    /// This member is a bool, so an absent value reads as false.
    /// </summary>
    [DataMember(Name = "Exclude_x0020_from_x0020_invoice")] public virtual bool ExcludeFromInvoice { get; set; }
    [DataMember(Name = "FromPersonId")] public virtual int FromPersonId { get; set; }
    [DataMember(Name = "Log_x0020_record_x0020_type")] public virtual string LogRecordType { get; set; }
    [DataMember(Name = "Log_x0020_record_x0020_URL")] public virtual string LogRecordURL { get; set; }
    /// <summary>
    /// Despite the flag-like label, this is an int rather than a bool, so values other than 0 and 1
    /// pass through unchanged.
    /// </summary>
    [DataMember(Name = "Marked_x0020_as_x0020_important")] public virtual int MarkedAsImportant { get; set; }
    [DataMember(Name = "Operation")] public virtual string Operation { get; set; }
    [DataMember(Name = "Request_x0020_solution")] public virtual int RequestSolution { get; set; }
    /// <summary>
    /// RequestId is int?, so a log row with a null request reference stays null instead of pointing
    /// at id 0.
    /// </summary>
    [DataMember(Name = "RequestId")] public virtual int? RequestId { get; set; }
    [DataMember(Name = "Subject")] public virtual string Subject { get; set; }
    /// <summary>
    /// This member is declared out of alphabetical order. DataContractSerializer still orders
    /// output by member name when no Order is set, so moving the declaration does not change the
    /// output.
    /// </summary>
    [DataMember(Name = "Last_x0020_changed_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? LastChangedUTC { get; set; }
    [DataMember(Name = "Ticket_x0020_closed_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? TicketClosedUTC { get; set; }
}
