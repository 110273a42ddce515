/*
 * Maps dbo.tNode; only its generated key intNodeId is mapped.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tNode")]
    public partial class tNode
    {
        [Key]
        public virtual int intNodeId { get; set; }
    }
}
