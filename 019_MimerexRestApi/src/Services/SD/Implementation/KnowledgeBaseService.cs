/*
 * Serves knowledge base article queries, optionally narrowed by semantic search. When
 * SemanticSearch is non-empty, the assistant returns up to 5 similar articles for the current
 * person, and their ids go to the repository along with the OData parameters. Otherwise an empty
 * id list is passed. Read permission checks are delegated to the repository.
 */
using Mimerex.API.AI;
using Mimerex.API.AI.Model;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.SD;
using Mimerex.RestApi.Services.Common.Implementation;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Services.SD.Implementation;

public class KnowledgeBaseService : BaseService, IKnowledgeBaseService
{
    private readonly IKnowledgeBaseRepository knowledgeBaseRepository;

    public KnowledgeBaseService(IKnowledgeBaseRepository knowledgeBaseRepository)
    {
        this.knowledgeBaseRepository = knowledgeBaseRepository;
    }

    public async Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken)
    {
        // Stays empty when no semantic text is given, so the repository then receives no
        // similarity ids.
        IEnumerable<int> similarArticlesId = System.Array.Empty<int>();
        var semanticSearch = queryParams.SemanticSearch;

        if (!string.IsNullOrEmpty(semanticSearch))
        {
            IEnumerable<SimilarEntityResult> similarIds = await Assistant.GetSimilarArticlesAsync(semanticSearch, PersonPrincipal.CurrentPersonId, 5, cancellationToken: cancellationToken);
            // Only the entity ids are kept. Any other data on the similarity results is not passed
            // on to the repository.
            similarArticlesId = similarIds.Select(a => a.EntityId);
        }

        //retrieve rows from DB and odata search
        IEnumerable<QueryResult<KnowledgeBaseArticle>> knowledgeBase = await knowledgeBaseRepository.GetByParamsAsync(queryParams, similarArticlesId, cancellationToken);

        return knowledgeBase;
    }

    /// <summary>
    /// The answer comes entirely from the repository, for the given article and user.
    /// </summary>
    public bool CanReadKnowledge(int knowledgeId, int userId)
    {
        return knowledgeBaseRepository.CanReadKnowledge(knowledgeId, userId);
    }
}
