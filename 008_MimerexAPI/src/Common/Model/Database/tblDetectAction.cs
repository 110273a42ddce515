/*
 * Holds a dbo.tblDetectAction row. No property is a [Key], so Insert writes all three as columns.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblDetectAction")]
    public partial class tblDetectAction
    {
        public virtual int lintDetectActionKindId { get; set; }

        public virtual int lintDetectId { get; set; }

        public virtual bool ManualRq { get; set; }
    }
}
