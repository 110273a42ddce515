/*
 * Describes one object linked to a request, as returned by a query. It holds the object's id,
 * kind, name and tree path alongside the request's name, number, service and SLA, each bound to an
 * XML-encoded column label.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query;

[DataContract]
public class RequestObject : QueryModelBase
{
    [DataMember(Name = "Object_x0020_id")] public virtual int ObjectId { get; set; }
    [DataMember(Name = "Object_x0020_kind")] public virtual string ObjectKind { get; set; }
    [DataMember(Name = "Object_x0020_name")] public virtual string ObjectName { get; set; }
    [DataMember(Name = "Overall_x0020_status")] public virtual string OverallStatus { get; set; }
    /// <summary>
    /// The tree path arrives as a single string and is not split into segments here.
    /// </summary>
    [DataMember(Name = "Path_x0020_in_x0020_tree")] public virtual string PathInTree { get; set; }
    [DataMember(Name = "Process")] public virtual string Process { get; set; }
    [DataMember(Name = "Request_x0020_name")] public virtual string RequestName { get; set; }
    /// <summary>
    /// ObjectId and RequestNumber are plain ints, so missing values read as 0. Only TicketClosedUTC
    /// can be null.
    /// </summary>
    [DataMember(Name = "Request_x0020_number")] public virtual int RequestNumber { get; set; }
    [DataMember(Name = "Request_x0020_tag_x0020_and_x0020_title")] public virtual string RequestTagAndTitle { get; set; }
    [DataMember(Name = "Service")] public virtual string Service { get; set; }
    [DataMember(Name = "SLA")] public virtual string SLA { get; set; }
    [DataMember(Name = "Ticket_x0020_closed_x0020__x0028_UTC_x0029_")] public virtual DateTimeOffset? TicketClosedUTC { get; set; }
}
