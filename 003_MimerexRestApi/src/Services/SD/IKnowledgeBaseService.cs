/*
 * Queries knowledge base articles from ODataQueryParams with cancellation, returning
 * QueryResult-wrapped results.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.SD
{
    public interface IKnowledgeBaseService
    {
        Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken);
    }
}
