using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// group model
    /// </summary>
    [DataContract]
    public class Group
    {
        /// <summary>
        /// unique id
        /// </summary>
        [DataMember(Name = "id")]
        public int? Id { get; set; }

        /// <summary>
        /// name
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// description
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// created date
        /// </summary>
        [DataMember(Name = "createdDate")]
        public DateTimeOffset? CreatedDate { get; set; }

        /// <summary>
        /// is active directory distribution group
        /// </summary>
        [DataMember(Name = "isADDistributionGroup")]
        public bool? IsADDistributionGroup { get; set; }

        /// <summary>
        /// active directory guid
        /// </summary>
        [DataMember(Name = "ADGuid")]
        public string ADGuid { get; set; }

        /// <summary>
        /// active directory path
        /// </summary>
        [DataMember(Name = "ADPath")]
        public string ADPath { get; set; }

        /// <summary>
        /// distribution email
        /// </summary>
        [DataMember(Name = "distributionEmail")]
        public string DistributionEmail { get; set; }

        /// <summary>
        /// last import from ad date
        /// </summary>
        [DataMember(Name = "lastImportFromADDate")]
        public DateTimeOffset? LastImportFromADDate { get; set; }

        /// <summary>
        /// created in ad date
        /// </summary>
        [DataMember(Name = "createdInADDate")]
        public DateTimeOffset? CreatedInADDate { get; set; }

        /// <summary>
        /// entra id object id
        /// </summary>
        [DataMember(Name = "aadObjectId")]
        public string AadObjectId { get; set; }

        /// <summary>
        /// system role name
        /// </summary>
        [DataMember(Name = "systemRoleName")]
        public string SystemRoleName { get; set; }

        /// <summary>
        /// users
        /// </summary>
        [DataMember(Name = "users")]
        public List<User> Users { get; set; }

        /// <summary>
        /// This property has no DataMember, so under the DataContract opt-in it is left out of
        /// data-contract serialization. Serializers that honour the attribute never send or read
        /// it.
        /// </summary>
        public IDictionary<string, object> DynamicProperties { get; set; }
    }
}
