/*
 * Requester contact data carried by UpdateTicket. Everything except the ids is a free string, and
 * nothing here validates email or phone formats.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class TicketRequester
    {
        /// <summary>
        /// Id is nullable, so a payload can omit it and leave it null.
        /// </summary>
        [DataMember(Name = "id")]
        public int? Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "email2")]
        public string Email2 { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        [DataMember(Name = "phone2")]
        public string Phone2 { get; set; }

        [DataMember(Name = "mobilePhone")]
        public string MobilePhone { get; set; }

        [DataMember(Name = "department")]
        public string Department { get; set; }

        [DataMember(Name = "office")]
        public string Office { get; set; }

        [DataMember(Name = "workPosition")]
        public string WorkPosition { get; set; }

        [DataMember(Name = "organization")]
        public string Organization { get; set; }

        /// <summary>
        /// OrganizationId has no DataMember, so a serializer that honours DataContract neither
        /// reads nor writes it. As a non-nullable int, it stays 0 unless code sets it.
        /// </summary>
        public int OrganizationId { get; set; }

        [DataMember(Name = "otherContacts")]
        public string OtherContacts { get; set; }
    }
}
