/*
 * A relation from node BeginNodeId to node EndNodeId, of type NodeRelationTypeId, keyed by the
 * generated id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NodeRelation")]
    public partial class NodeRelation
    {
        public virtual int BeginNodeId { get; set; }

        public virtual int CreatedByPersonId { get; set; }

        public virtual DateTime CreatedDate { get; set; }

        public virtual int EndNodeId { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int NodeRelationTypeId { get; set; }

        /// <summary>
        /// The removal fields are nullable, so a row stays in the table with no removal recorded.
        /// The creation fields are required.
        /// </summary>
        public virtual int? RemovedByPersonId { get; set; }

        public virtual DateTime? RemovedDate { get; set; }

        public virtual bool RequiredRelationFieldAlert { get; set; }
    }
}
