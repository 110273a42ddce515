/*
 * Carries an organization's identifiers, contact details, removal date and custom items as a JSON
 * data contract with no logic; OrganizationMapper converts it to the back-end account.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// Organization with two address blocks, both optional strings.
    /// </summary>
    [DataContract]
    public class Organization : ICustomItemEntity
    {
        #region Properties

        /// <summary>
        /// A plain int, so it is always written, as 0 when unset.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// CompanyId and VatId are strings, so leading zeros and letters in registration numbers
        /// are kept exactly as given.
        /// </summary>
        [DataMember(Name = "companyId")]
        public string CompanyId { get; set; }

        [DataMember(Name = "vatId")]
        public string VatId { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        [DataMember(Name = "phone2")]
        public string Phone2 { get; set; }

        /// <summary>
        /// Each phone and email member is a separate string, and nothing in this class checks its
        /// format.
        /// </summary>
        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "email2")]
        public string Email2 { get; set; }

        [DataMember(Name = "fax")]
        public string Fax { get; set; }

        [DataMember(Name = "website")]
        public string Website { get; set; }

        /// <summary>
        /// Both address blocks follow the same pattern of street, zip, city and country, so a field
        /// added to one block needs a twin in the other to keep them parallel.
        /// </summary>
        [DataMember(Name = "streetAddress1")]
        public string StreetAddress1 { get; set; }

        [DataMember(Name = "zipAddress1")]
        public string ZipAddress1 { get; set; }

        [DataMember(Name = "cityAddress1")]
        public string CityAddress1 { get; set; }

        [DataMember(Name = "countryAddress1")]
        public string CountryAddress1 { get; set; }

        [DataMember(Name = "streetAddress2")]
        public string StreetAddress2 { get; set; }

        [DataMember(Name = "zipAddress2")]
        public string ZipAddress2 { get; set; }

        [DataMember(Name = "cityAddress2")]
        public string CityAddress2 { get; set; }

        [DataMember(Name = "countryAddress2")]
        public string CountryAddress2 { get; set; }

        /// <summary>
        /// Private setter: this can only be set inside the class or by a serializer that writes
        /// private setters; callers cannot mark a record removed through this model.
        /// </summary>
        [DataMember(Name = "removedDate")]
        public DateTime? RemovedDate { get; private set; }

        /// <summary>
        /// Shared with ObjectLink, the other ICustomItemEntity type in this code.
        /// </summary>
        [DataMember(Name = "customItems")]
        public SD.CustomItemWrapper CustomItems { get; set; }
        #endregion
    }
}
