/*
 * Ties a column (ColumnId) to a relation type, with an IsMandatory flag. There is no key, so
 * Dapper.Contrib's key-based methods do not apply.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NodeRelationTypeColumn")]
    public partial class NodeRelationTypeColumn
    {
        public virtual int ColumnId { get; set; }

        public virtual bool IsMandatory { get; set; }

        public virtual int NodeRelationTypeId { get; set; }
    }
}
