/*
 * A connection setting keyed by the generated id. Its string? properties are marked as able to
 * hold null.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.SccmConnection")]
    public partial class SccmConnection
    {
        [Key]
        public virtual int id { get; set; }
        public virtual int? SccmConnectionKindId { get; set; }
        public virtual string? ConnectionString { get; set; }
        public virtual string? Url { get; set; }
        public virtual string? Username { get; set; }
    }
}
