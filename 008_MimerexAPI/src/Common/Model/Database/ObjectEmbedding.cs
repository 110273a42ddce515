/*
 * Dapper.Contrib maps only this table's generated key Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ObjectEmbedding")]
    public partial class ObjectEmbedding
    {
        [Key]
        public virtual int Id { get; set; }
    }
}
