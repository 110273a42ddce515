/*
 * Links a person identifier to a request identifier and adds the closing time of the request's
 * ticket. All three are nullable, so any of them can be absent in a row.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class RequestPersonRead : QueryModelBase
    {
        [DataMember(Name="PersonId")]
        public virtual System.Nullable<int> PersonId { get; set; }
        [DataMember(Name="RequestId")]
        public virtual System.Nullable<int> RequestId { get; set; }
        [DataMember(Name="Ticket_x0020_closed_x0020__x0028_UTC_x0029_")]
        public virtual System.Nullable<System.DateTimeOffset> TicketClosedUTC { get; set; }
    }
}
