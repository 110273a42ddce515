/*
 * Declares one cancellable read of knowledge base articles, selected by OData query parameters,
 * with each article wrapped in a QueryResult.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;


namespace Mimerex.Rest.Api.Services.SD.Implementation
{
    public interface IKnowledgeBaseRepository
    {
       Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken);
    }
}
