/*
 * Records one change to SLA access rights as before-and-after pairs. Each of Access, Default,
 * HdSection, Person, Role and Sla has an Old counterpart, and each named entity carries a nullable
 * ID beside its display string. A non-nullable TimeStamp and the modifying person complete the
 * row. The class only stores the pairs and leaves comparing old with new to its users.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class SlaRightsLog : QueryModelBase
    {
        /// <summary>
        /// Access and Default are nullable bools, which gives three states: true, false, and null
        /// for a row without the value.
        /// </summary>
        [DataMember(Name="Access")]
        public virtual System.Nullable<bool> Access { get; set; }
        [DataMember(Name="AccessOld")]
        public virtual System.Nullable<bool> AccessOld { get; set; }
        [DataMember(Name="Default")]
        public virtual System.Nullable<bool> Default { get; set; }
        [DataMember(Name="DefaultOld")]
        public virtual System.Nullable<bool> DefaultOld { get; set; }
        [DataMember(Name="HdSection")]
        public virtual string HdSection { get; set; }
        /// <summary>
        /// The IDs are nullable, so either side of a pair can be empty. A null PersonOldID next to
        /// a set PersonID is stored as it is, without any check.
        /// </summary>
        [DataMember(Name="HdSection_x0020_ID")]
        public virtual System.Nullable<int> HdSectionID { get; set; }
        [DataMember(Name="HdSectionOld")]
        public virtual string HdSectionOld { get; set; }
        [DataMember(Name="HdSectionOld_x0020_ID")]
        public virtual System.Nullable<int> HdSectionOldID { get; set; }
        [DataMember(Name="ModifiedByPerson")]
        public virtual string ModifiedByPerson { get; set; }
        [DataMember(Name="ModifiedByPerson_x0020_ID")]
        public virtual System.Nullable<int> ModifiedByPersonID { get; set; }
        [DataMember(Name="Person")]
        public virtual string Person { get; set; }
        [DataMember(Name="Person_x0020_ID")]
        public virtual System.Nullable<int> PersonID { get; set; }
        [DataMember(Name="PersonOld")]
        public virtual string PersonOld { get; set; }
        [DataMember(Name="PersonOld_x0020_ID")]
        public virtual System.Nullable<int> PersonOldID { get; set; }
        [DataMember(Name="Role")]
        public virtual string Role { get; set; }
        [DataMember(Name="Role_x0020_ID")]
        public virtual System.Nullable<int> RoleID { get; set; }
        [DataMember(Name="RoleOld")]
        public virtual string RoleOld { get; set; }
        [DataMember(Name="RoleOld_x0020_ID")]
        public virtual System.Nullable<int> RoleOldID { get; set; }
        [DataMember(Name="Sla")]
        public virtual string Sla { get; set; }
        [DataMember(Name="Sla_x0020_ID")]
        public virtual System.Nullable<int> SlaID { get; set; }
        [DataMember(Name="SlaOld")]
        public virtual string SlaOld { get; set; }
        [DataMember(Name="SlaOld_x0020_ID")]
        public virtual System.Nullable<int> SlaOldID { get; set; }
        /// <summary>
        /// TimeStamp is the only non-nullable member here, so an absent time reads as
        /// default(DateTimeOffset).
        /// </summary>
        [DataMember(Name="TimeStamp")]
        public virtual System.DateTimeOffset TimeStamp { get; set; }
    }
}
