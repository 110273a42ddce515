namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// A person's name and contact details (RestApiProfile maps it to and from tPerson).
    /// </summary>
    [DataContract]
    public class UserBase
    {
        /// <summary>
        /// Null where a request names a person only by e-mail or name.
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

        [DataMember(Name = "otherContacts")]
        public string OtherContacts { get; set; }

        [DataMember(Name = "organizationId")]
        public int? OrganizationId { get; set; }

        /// <summary>
        /// The name of the organization (account) the person belongs to.
        /// </summary>
        [DataMember(Name = "organization")]
        public string Organization { get; set; }
    }
}
