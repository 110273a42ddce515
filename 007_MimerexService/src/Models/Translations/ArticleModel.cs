namespace Mimerex.Service.Models.Translations;

/// <summary>
/// Used for importing or exporting records containing multilingual data (articles).
/// </summary>
public class ArticleModel
{	
	/// <summary>
	/// One article with its text variants for a single locale; LocaleId may be null.
	/// </summary>
	public int iArticleId { get; set; }
	public string? sArticle { get; set; }
	public string? mArticle { get; set; }
	public string? mArticleAnnotation { get; set; }
	public string? HtmlArticle { get; set; }
	public int? LocaleId { get; set; }
}
