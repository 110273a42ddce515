/*
 * Contract for querying knowledge base articles and for checking whether a given user may read
 * one.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.SD.Implementation
{
    public interface IKnowledgeBaseRepository
    {
        /// <summary>
        /// The query is asynchronous and cancellable, and takes similar-article ids alongside the
        /// OData parameters.
        /// </summary>
        Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetByParamsAsync(ODataQueryParams queryParams, IEnumerable<int> similarArticleIds, CancellationToken cancellationToken);

        bool CanReadKnowledge(int knowledgeId, int userId);
    }
}
