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
    }
}
