/*
 * Declares storage for knowledge articles: per-locale translations, per-person feedback,
 * statistics reset, read checks, content, and the chunks used for reindexing. Synchronous and
 * Task-returning members are mixed, and each async member takes a CancellationToken.
 */
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IArticleRepository
{
	void CreateTranslation(ArticleModel model, int localeId);
	void DeleteAllTranslations(int articleId);
	ArticleModel GetArticle(int id);
	ArticleLoc GetArticleLoc(int articleId, int localeId);
	Task<KnowledgeFeedback?> GetFeedbackAsync(int articleId, int personId, CancellationToken cancellationToken);
	Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> filterArticleIds, CancellationToken cancellationToken);
	Task InsertFeedbackAsync(KnowledgeFeedback feedback, CancellationToken cancellationToken);
	Task UpdateFeedbackAsync(KnowledgeFeedback feedback, CancellationToken cancellationToken);
	Task ResetStatisticsAsync(int articleId, CancellationToken cancellationToken);
	/// <summary>
	/// personId is nullable, so the read check can be made without a person, and the token is
	/// optional.
	/// </summary>
	Task<bool> CanReadAsync(int articleId, int? personId, CancellationToken cancellationToken = default);
	ArticleContentModel GetContent(int id);
	/// <summary>
	/// Chunks are created from a sequence of ArticleChunk values, while deletion takes only the
	/// article id.
	/// </summary>
	void CreateArticleChunks(IEnumerable<ArticleChunk> articleChunks);
	void DeleteArticleChunks(int articleId);
	(string title, string? annotation) GetArticleTitleAndAnnotation(int articleId);
	/// <summary>
	/// Takes a previous and a new model id, and the token is optional, unlike in the feedback
	/// methods.
	/// </summary>
	Task<IEnumerable<ArticleChunk>> GetChunksToReindexAsync(int prevModelId, int newModelId, CancellationToken cancellationToken = default);
	/// <summary>
	/// Returns an int, and the following method assigns an article id to a sequence of service ids.
	/// </summary>
	Task<int> CreateAsync(tArticle article, CancellationToken cancellationToken);
	Task AssignArticleToServicesAsync(int articleId, IEnumerable<int> serviceIds, CancellationToken cancellationToken);
}
