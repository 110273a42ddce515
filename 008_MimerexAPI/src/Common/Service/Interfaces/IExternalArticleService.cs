/*
 * Stores and searches external articles, typed as the database entity. Get, GetAll, Create and
 * Update are synchronous, and Create returns the new int id. Search, chunk update, delete and
 * reindexing are asynchronous and take optional cancellation tokens.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Service.Interfaces;
// The entity, not the static entry point Mimerex.API.Common.ExternalArticle of the enclosing namespace.
using ExternalArticle = Mimerex.API.Common.Model.Database.ExternalArticle;

public interface IExternalArticleService
{
    ExternalArticle Get(int id);

    IEnumerable<ExternalArticle> GetAll();

    Task<IEnumerable<ExternalArticleModel>> SearchAsync(
        ArticleSearchSetting settings,
        CancellationToken cancellationToken = default
    );

    int Create(ExternalArticle article);

    void Update(ExternalArticle article);

    Task UpdateChunksAsync(
        int articleId,
        IEnumerable<string> chunks,
        CancellationToken cancellationToken = default
    );

    Task DeleteAsync(ExternalArticle article, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reindexes chunks from prevModelId to newModelId, with each call bounded by maxCount, and
    /// returns a bool to the caller.
    /// </summary>
    Task<bool> ReindexChunksAsync(
        int prevModelId,
        int newModelId,
        int maxCount,
        CancellationToken cancellationToken = default
    );
}
