/*
 * Update payload for a ticket, with priority fields from PriorityImpactUrgencyFields plus name,
 * custom items, SLA, requester contact data, device and target fields. Reference and date members
 * are nullable, so fields the client does not send stay null.
 */
using Mimerex.RestApi.Models.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class UpdateTicket : PriorityImpactUrgencyFields
    {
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


        /// <summary>
        /// AdditionalProperties has no DataMember, so a serializer that honours DataContract does
        /// not fill it from the payload, and it stays null unless code assigns it.
        /// </summary>
        public IDictionary<string, object> AdditionalProperties { get; set; }
    }
}
