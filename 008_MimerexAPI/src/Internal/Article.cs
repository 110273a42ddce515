using Mimerex.API.Utils;

namespace Mimerex.API.Internal
{
	/// <summary>
	/// Static entry points that pass article IDs unchanged to IArticleService through
	/// ActionInvoker.
	/// </summary>
	public static class Article
	{
		public static void CreateArticleChunks(int articleId)
		{
			// The article AI service computes an article's chunks anew when the article changes.
			ActionInvoker<AI.Service.Interfaces.IArticleAIService>.InvokeAction(
				service => service.OnArticleChange(articleId)
			);
		}

		public static void DeleteArticleChunks(int articleId)
		{
			ActionInvoker<SD.Service.Interfaces.IArticleService>.InvokeAction(
				service => service.DeleteArticleChunks(articleId)
			);
		}
	}
}
