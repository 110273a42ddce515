/*
 * Plain data holder for an article: an integer id, four string fields and an optional locale id.
 */
namespace Mimerex.API.Common.Model
{
	public class ArticleModel
	{
		public int iArticleId { get; set; }
		public string sArticle { get; set; }
		public string mArticle { get; set; }
		public string mArticleAnnotation { get; set; }
		public string HtmlArticle { get; set; }
		public int? LocaleId { get; set; }
	}
}
