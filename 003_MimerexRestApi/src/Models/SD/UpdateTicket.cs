/*
 * Carries the ticket fields that a client may send to change a ticket: name, custom items, SLA,
 * requester, device number, organization and internal target. It shares the priority, impact and
 * urgency fields with Ticket through the same base class. Every field is nullable or a reference,
 * so one left out of a request stays null. Requester uses TicketRequester, not the UserBase type
 * that Ticket uses.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class UpdateTicket : PriorityImpactUrgencyFields
    {
        #region Properties

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; }

        [DataMember(Name = "slaId")]
        public int? SlaId { get; set; }

        [DataMember(Name = "slaName")]
        public string SlaName { get; set; }

        [DataMember(Name = "requester")]
        public TicketRequester Requester { get; set; }

        [DataMember(Name = "deviceNumber")]
        public string DeviceNumber { get; set; }

        [DataMember(Name = "relatedOrganization")]
        public string RelatedOrganization { get; set; }

        [DataMember(Name = "internalTargetDate")]
        public DateTimeOffset? InternalTargetDate { get; set; }

        [DataMember(Name = "internalTarget")]
        public string InternalTarget { get; set; }
        #endregion
    }
}
