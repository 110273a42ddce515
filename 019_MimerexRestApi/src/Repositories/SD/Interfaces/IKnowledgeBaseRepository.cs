/*
 * Declares article queries with similar article ids, a single article read by id, and a
 * synchronous read-permission check for a user.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface IKnowledgeBaseRepository
{
    Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetByParamsAsync(ODataQueryParams queryParams, IEnumerable<int> similarArticleIds, CancellationToken cancellationToken);
    /// <summary>
    /// The nullable result lets callers handle a missing article.
    /// </summary>
    Task<KnowledgeBaseArticle?> GetByIdAsync(int articleId, CancellationToken cancellationToken);
    bool CanReadKnowledge(int knowledgeId, int userId);
}
