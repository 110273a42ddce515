/*
 * Maps dbo.tArticle for Dapper.Contrib: an article's title, text, HTML, annotation, author,
 * modifier, locale and order, with created, modified, published and removed times.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tArticle")]
    public partial class tArticle
    {
        public virtual string HtmlArticle { get; set; }

        [Key]
        public virtual int iArticleId { get; set; }

        public virtual string mArticle { get; set; }

        public virtual string mArticleAnnotation { get; set; }

        public virtual string sArticle { get; set; }

        public virtual int? liArticleAuthorPersonId { get; set; }

        public virtual DateTime? dArticleCreated { get; set; }

        public virtual DateTime? dArticleModified { get; set; }

        public virtual int? ModifierPersonId { get; set; }

        /// <summary>
        /// LocaleId and Order are nullable ints, so code sorting or filtering by them must decide
        /// where rows holding null fall.
        /// </summary>
        public virtual int? LocaleId { get; set; }

        public virtual int? Order { get; set; }

        public virtual DateTime? Published { get; set; }

        public virtual DateTime? Removed { get; set; }

        public virtual string HtmlArticleBinaryExt { get; set; }
    }
}
