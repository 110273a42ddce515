/*
 * Holds a dbo.tblInstTrial row. No property is a [Key], so Insert writes all four columns, and a
 * null ValidUntil is stored as NULL.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblInstTrial")]
    public partial class tblInstTrial
    {
        public virtual int lintComputerNodeId { get; set; }

        public virtual int lintProductId { get; set; }

        public virtual string txtDesc { get; set; }

        public virtual DateTime? ValidUntil { get; set; }
    }
}
