/*
 * Defines a kind of node relation, keyed by the generated id, with a name for each side, a
 * direction flag, a one-to-many flag and a behaviour.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NodeRelationType")]
    public partial class NodeRelationType
    {
        public virtual string BeginName { get; set; }

        public virtual int CreatedByPersonId { get; set; }

        /// <summary>
        /// The creation and modification times are nullable, while the person ids beside them are
        /// not.
        /// </summary>
        public virtual DateTime? CreatedOnDateTime { get; set; }

        public virtual bool Directional { get; set; }

        public virtual string EndName { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int InterfaceOrder { get; set; }

        public virtual int ModifiedByPersonId { get; set; }

        public virtual DateTime? ModifiedOnDateTime { get; set; }

        /// <summary>
        /// This NodeRelationTypeBehavior is a string column, not the class of that name. The int
        /// NodeRelationTypeBehaviorId next to it is a separate value.
        /// </summary>
        public virtual string NodeRelationTypeBehavior { get; set; }

        public virtual int NodeRelationTypeBehaviorId { get; set; }

        public virtual string NodeRelationTypeSensor { get; set; }

        public virtual bool OneToMany { get; set; }

        /// <summary>
        /// ValidForClasses is kept as one string.
        /// </summary>
        public virtual string ValidForClasses { get; set; }

        public virtual DateTime? Validon { get; set; }

        public virtual string ValidOnAlertMessage { get; set; }

        public virtual int Version { get; set; }
    }
}
