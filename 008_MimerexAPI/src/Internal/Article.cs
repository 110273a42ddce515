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
			ActionInvoker<SD.Service.Interfaces.IArticleService>.InvokeAction(
				service => service.CreateArticleChunks(articleId)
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
