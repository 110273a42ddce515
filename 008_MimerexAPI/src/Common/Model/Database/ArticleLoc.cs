/*
 * Dapper.Contrib row type for dbo.ArticleLoc, holding one article's name, text, HTML text and
 * annotation for one locale, keyed by a database-generated Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ArticleLoc")]
    public class ArticleLoc
    {
        public virtual string Annotation { get; set; }
        public virtual int ArticleId { get; set; }
        public virtual string HtmlText { get; set; }
        [Key]
        public virtual int Id { get; set; }
        public virtual int LocaleId { get; set; }
        public virtual string Name { get; set; }
        public virtual string Text { get; set; }
    }
}
