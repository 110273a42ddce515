/*
 * Declares CRUD for external articles, with boolean results for delete and update and a nullable
 * single read. It also declares chunk insert and delete by article id and reindex chunk lookup
 * between two model ids.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IExternalArticleRepository
{
	int Create(ExternalArticle article);
	bool Delete(ExternalArticle article);
	ExternalArticle? Get(int entityId);
	IEnumerable<ExternalArticle> GetAll();
	Task<IEnumerable<ExternalArticleSearchResult>> GetContentAsync(IEnumerable<ExternalArticleSearchResult> foundArticles, CancellationToken cancellationToken = default);
	/// <summary>
	/// Takes an embedding vector, a result count top, and a maxDistance bound. Its result type
	/// matches what GetContentAsync accepts and returns, so search results can be passed on for
	/// content.
	/// </summary>
	Task<IEnumerable<ExternalArticleSearchResult>> SemanticSearchAsync(float[] embedding, int top, double maxDistance, CancellationToken cancellationToken = default);
	bool Update(ExternalArticle article);
	void InsertChunks(int articleId, IEnumerable<ExternalArticleChunk> chunks);
	void DeleteChunks(int articleId);
	Task<IEnumerable<ExternalArticleChunk>> GetChunksToReindexAsync(int prevModelId, int newModelId, CancellationToken cancellationToken = default);
}
