/*
 * Each id comes with its name as text (HdSection, Role, Person, Sla). All of these are nullable.
 * There is no key, so Dapper.Contrib can insert rows but has no key to get, update or delete them.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// One audit row of a change to SLA rights or to the inheritance of SLA rights of a section: each value next to its previous one (Old).
    /// </summary>
    [Table("dbo.SlaRightsLog")]
    public partial class SlaRightsLog
    {
        /// <summary>
        /// TimeStamp is the only value here that cannot be null.
        /// </summary>
        public virtual DateTime TimeStamp { get; set; }

        /// <summary>
        /// The editor is kept both as an id and as a name.
        /// </summary>
        public virtual int? ModifiedByPersonId { get; set; }

        public virtual string ModifiedByPerson { get; set; }

        public virtual int? HdSectionId { get; set; }

        public virtual string HdSection { get; set; }

        public virtual int? HdSectionIdOld { get; set; }

        public virtual string HdSectionOld { get; set; }

        public virtual int? RoleId { get; set; }

        public virtual string Role { get; set; }

        public virtual int? RoleIdOld { get; set; }

        public virtual string RoleOld { get; set; }

        public virtual int? PersonId { get; set; }

        public virtual string Person { get; set; }

        public virtual int? PersonIdOld { get; set; }

        public virtual string PersonOld { get; set; }

        /// <summary>
        /// The Access, Default and Inheritance flags are nullable bools, so each can hold null as
        /// well as true and false.
        /// </summary>
        public virtual bool? Access { get; set; }

        public virtual bool? AccessOld { get; set; }

        public virtual bool? Default { get; set; }

        public virtual bool? DefaultOld { get; set; }

        public virtual int? SlaId { get; set; }

        public virtual string Sla { get; set; }

        public virtual int? SlaIdOld { get; set; }

        public virtual string SlaOld { get; set; }

        public virtual bool? Inheritance { get; set; }

        public virtual bool? InheritanceOld { get; set; }
    }
}
