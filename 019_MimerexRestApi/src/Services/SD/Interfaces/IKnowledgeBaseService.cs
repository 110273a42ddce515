/*
 * Declares a read-permission check, article creation, article queries and a single article read.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Services.SD.Interfaces;

public interface IKnowledgeBaseService
{
    bool CanReadKnowledge(int knowledgeId, int userId);
    Task<KnowledgeBaseArticle> CreateAsync(CreateKnowledge article, CancellationToken cancellationToken);
    /// <summary>
    /// Takes no similar article ids, unlike the repository query.
    /// </summary>
    Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken);
    Task<KnowledgeBaseArticle?> GetByIdAsync(int articleId, CancellationToken cancellationToken);
}
