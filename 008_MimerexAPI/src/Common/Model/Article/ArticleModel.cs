namespace Mimerex.API.Common.Model.Article
{
    /// <summary>
    /// Represents an article.
    /// </summary>
    public class ArticleModel
    {
        /// <summary>
        /// ID of article.
        /// </summary>
        public int iArticleId { get; set; }
        /// <summary>
        /// Title of the article.
        /// </summary>
        public string sArticle { get; set; }
        /// <summary>
        /// Markdown formatted contend of the article.
        /// </summary>
        public string? mArticle { get; set; }
        /// <summary>
        /// Markdown formatted abstract of the article.
        /// </summary>
        public string? mArticleAnnotation { get; set; }
        /// <summary>
        /// HTML formatted contend of the article.
        /// </summary>
        public string? HtmlArticle { get; set; }
        /// <summary>
        /// Locale ID of the article.
        /// </summary>
        public int? LocaleId { get; set; }
    }
}
