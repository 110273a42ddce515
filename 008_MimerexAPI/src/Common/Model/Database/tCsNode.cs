/*
 * Maps dbo.tCsNode for Dapper.Contrib with only its generated key, intCsNodeId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tCsNode")]
    public partial class tCsNode
    {
        [Key]
        public virtual int intCsNodeId { get; set; }
    }
}
