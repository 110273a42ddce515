/*
 * Adds a person's account, directory, status, absence and locale details to the contact fields of
 * UserBase, each serialized under the camel-case name its DataMember attribute gives. The using
 * directive brings in the wrapper type behind CustomItems.
 */
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// A person as the users routes show it: the columns UserRepository reads (aliases as the
    /// members' names) and the person's custom items.
    /// </summary>
    [DataContract]
    public class User : UserBase, ICustomItemEntity
    {
        [DataMember(Name = "objectId")]
        public int? ObjectId { get; set; }

        [DataMember(Name = "azureAdObjectId")]
        public string AzureAdObjectId { get; set; }

        /// <summary>
        /// Hides UserBase.Organization under the same data member name, so a value set through a
        /// UserBase reference lands in the base property, not this one.
        /// </summary>
        [DataMember(Name = "organization")]
        public string Organization { get; set; }

        [DataMember(Name = "sAMAccountName")]
        public string SAMAccountName { get; set; }

        [DataMember(Name = "login")]
        public string Login { get; set; }

        [DataMember(Name = "createdDate")]
        public DateTimeOffset? CreatedDate { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value serializes as false, while the nullable flags around it
        /// can stay null.
        /// </summary>
        [DataMember(Name = "isSystem")]
        public bool IsSystem { get; set; }

        [DataMember(Name = "isHidden")]
        public bool? IsHidden { get; set; }

        [DataMember(Name = "isShared")]
        public bool? IsShared { get; set; }

        [DataMember(Name = "isDisabled")]
        public bool IsDisabled { get; set; }

        [DataMember(Name = "isGuest")]
        public bool IsGuest { get; set; }

        [DataMember(Name = "isApp")]
        public bool? IsApp { get; set; }

        [DataMember(Name = "removedDate")]
        public DateTimeOffset? RemovedDate { get; set; }

        [DataMember(Name = "managerId")]
        public int? ManagerId { get; set; }

        [DataMember(Name = "substituteId")]
        public int? SubstituteId { get; set; }

        /// <summary>
        /// Both bounds are nullable and are carried as given; nothing here checks that From
        /// precedes To.
        /// </summary>
        [DataMember(Name = "outOfOfficeFrom")]
        public DateTimeOffset? OutOfOfficeFrom { get; set; }

        [DataMember(Name = "outOfOfficeTo")]
        public DateTimeOffset? OutOfOfficeTo { get; set; }

        [DataMember(Name = "personalNumber")]
        public string PersonalNumber { get; set; }

        [DataMember(Name = "localeId")]
        public int? LocaleId { get; set; }

        /// <summary>
        /// Serialized as timeZone, with the capital Z that the property name lacks.
        /// </summary>
        [DataMember(Name = "timeZone")]
        public string Timezone { get; set; }

        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        [DataMember(Name = "adGuid")]
        public string AdGuid { get; set; }

        [DataMember(Name = "sid")]
        public string SID { get; set; }

        [DataMember(Name = "adPath")]
        public string AdPath { get; set; }

        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; }
    }
}
