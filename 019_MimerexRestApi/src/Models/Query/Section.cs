/*
 * Holds one section row with its contact details and its tree position through the parent, root
 * and target section identifiers. It also carries the owning process, the request tag prefix and
 * suffix, the time zone, the language and two URLs.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class Section : QueryModelBase
    {
        /// <summary>
        /// _x002D_ escapes a hyphen, so the wire name is E-mail while the property is Email.
        /// </summary>
        [DataMember(Name="E_x002D_mail")]
        public virtual string Email { get; set; }
        [DataMember(Name="Folder")]
        public virtual bool Folder { get; set; }
        [DataMember(Name="Link_x0020_on_x0020_the_x0020_homepage")]
        public virtual int LinkOnTheHomepage { get; set; }
        [DataMember(Name="Name")]
        public virtual string Name { get; set; }
        /// <summary>
        /// The name with its tree path is stored as a separate string. The class does not build it
        /// from Name and ParentSectionId, so the two can disagree.
        /// </summary>
        [DataMember(Name="Name_x0020__x0028_including_x0020_the_x0020_path_x0020_in_x0020_tree_x0029_")]
        public virtual string NameIncludingThePathInTree { get; set; }
        [DataMember(Name="ParentSectionId")]
        public virtual System.Nullable<int> ParentSectionId { get; set; }
        [DataMember(Name="Phone")]
        public virtual string Phone { get; set; }
        [DataMember(Name="Preferred_x0020_language")]
        public virtual string PreferredLanguage { get; set; }
        /// <summary>
        /// ProcessId is a plain int while the section identifiers are nullable, so a row without a
        /// process reads as 0.
        /// </summary>
        [DataMember(Name="ProcessId")]
        public virtual int ProcessId { get; set; }
        [DataMember(Name="Request_x0020_tag_x0020_prefix")]
        public virtual string RequestTagPrefix { get; set; }
        [DataMember(Name="Request_x0020_tag_x0020_suffix")]
        public virtual string RequestTagSuffix { get; set; }
        [DataMember(Name="RootSectionId")]
        public virtual System.Nullable<int> RootSectionId { get; set; }
        [DataMember(Name="TargetSectionId")]
        public virtual System.Nullable<int> TargetSectionId { get; set; }
        [DataMember(Name="Time_x0020_zone")]
        public virtual string TimeZone { get; set; }
        [DataMember(Name="AdminUrl")]
        public virtual string AdminUrl { get; set; }
        [DataMember(Name="CatalogUrl")]
        public virtual string CatalogUrl { get; set; }
    }
}
