/*
 * Holds a dbo.tblNodeParent row, a pair of node ids. Neither is a [Key], so Insert writes both.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblNodeParent")]
    public partial class tblNodeParent
    {
        public virtual int lintNodeId { get; set; }

        public virtual int lintParentNodeId { get; set; }
    }
}
