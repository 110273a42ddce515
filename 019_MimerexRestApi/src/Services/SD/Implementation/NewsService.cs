/*
 * Serves current-news queries in the same way as knowledge base articles. A non-empty
 * SemanticSearch is sent to the assistant, which returns up to 5 similar news items for the
 * current person. Their ids go to the repository with the OData parameters. Access checks for a
 * news item are delegated to the repository.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Mimerex.RestApi.Services.Common.Implementation;
using Mimerex.RestApi.Repositories.SD;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.API.AI;
using System.Linq;
using Mimerex.RestApi.Infrastructure;
using Mimerex.API.AI.Model;

namespace Mimerex.RestApi.Services.SD.Implementation;

public class NewsService : BaseService, INewsService
{
    private INewsRepository newsRepository;

    public NewsService(INewsRepository newsRepository)
    {
        this.newsRepository = newsRepository;
    }

    public async Task<IEnumerable<QueryResult<CurrentNews>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken)
    {
        IEnumerable<int> similarNewsId = System.Array.Empty<int>();
        var semanticSearch = queryParams.SemanticSearch;

        if (!string.IsNullOrEmpty(semanticSearch))
        {
            // The limit of 5 caps how many similar items the semantic step can supply to the
            // repository query.
            IEnumerable<SimilarEntityResult> similarIds = await Assistant.GetSimilarNewsAsync(semanticSearch, PersonPrincipal.CurrentPersonId, 5, cancellationToken: cancellationToken);
            similarNewsId = similarIds.Select(a => a.EntityId);
        }

        //retrieve rows from DB and odata search
        IEnumerable<QueryResult<CurrentNews>> news = await newsRepository.GetByParamsAsync(queryParams, similarNewsId, cancellationToken);

        return news;
    }

    /// <summary>
    /// Delegates to the repository for the given news item and user.
    /// </summary>
    public bool HaveNewsAccess(int newsId, int userId)
    {
        return newsRepository.HaveNewsAccess(newsId, userId);
    }
}
