/*
 * Maps dbo.TicketRelationType for Dapper.Contrib: each relation type's begin and end names, plain
 * and localized, with its flags and menu order.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketRelationType")]
    public partial class TicketRelationType
    {
        /// <summary>
        /// The members carry explicit numbers, so casting 19 gives Parent and 21 gives Blocks,
        /// while any other int, 20 for example, casts to an unnamed value.
        /// </summary>
        public enum TicketRelationTypeId
        {
            Parent = 19,
            Blocks = 21
        }

        public virtual string BeginName { get; set; }

        public virtual int? CustomField1 { get; set; }

        public virtual bool Cyclic { get; set; }

        public virtual bool Directional { get; set; }

        public virtual string EndName { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual string LocalizedBeginName { get; set; }

        public virtual string LocalizedEndName { get; set; }

        public virtual int MenuOrder { get; set; }

        public virtual bool OneToMany { get; set; }

        public virtual int TicketRelationTypeBehaviorId { get; set; }
    }
}
