/*
 * Holds only a ColumnId, with no key and no link to a rule on this type.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.RelatedTicketRuleColumn")]
    public partial class RelatedTicketRuleColumn
    {
        public virtual int ColumnId { get; set; }
    }
}
