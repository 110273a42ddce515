/*
 * Holds one article's id, its text fields, an optional HTML form and an optional locale id.
 */
namespace Mimerex.Service.Models.Common.Translations;

public class ArticleModel
{
    public int iArticleId { get; set; }
    public string sArticle { get; set; } = null!;
    public string? mArticle { get; set; }
    public string? mArticleAnnotation { get; set; }

    public string? HtmlArticle { get; set; }
    public int? LocaleId { get; set; }
}
