/*
 * Maps dbo.tTimeOffKind: a generated id and its name, sTimeOffKind.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tTimeOffKind")]
    public partial class tTimeOffKind
    {
        [Key]
        public virtual int iTimeOffKindId { get; set; }

        public virtual string sTimeOffKind { get; set; }
    }
}
