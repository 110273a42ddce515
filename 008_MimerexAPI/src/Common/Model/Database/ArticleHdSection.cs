/*
 * Dapper.Contrib table mapping for dbo.ArticleHdSection rows, pairing an optional article and
 * section under a database-generated key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ArticleHdSection")]
    public class ArticleHdSection
    {
        public virtual int? ArticleId { get; set; }
        [Key]
        public virtual int id { get; set; }
        public virtual int? SectionId { get; set; }
    }
}
