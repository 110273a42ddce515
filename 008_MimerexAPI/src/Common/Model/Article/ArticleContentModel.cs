namespace Mimerex.API.Common.Model.Article
{
    /// <summary>
    /// Represents content of article.
    /// </summary>
    public class ArticleContentModel
    {
        /// <summary>
        /// Plain text article.
        /// </summary>
        public string? sArticle { get; set; }
        /// <summary>
        /// Markdown formatted article.
        /// </summary>
        public string? mArticle { get; set; }
        /// <summary>
        /// Markdown annotation of the article.
        /// </summary>
        public string? mArticleAnnotation { get; set; }
        /// <summary>
        /// HTML formatted article.
        /// </summary>
        public string? HtmlArticle { get; set; }
    }
}
