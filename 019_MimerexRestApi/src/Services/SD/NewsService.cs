/*
 * Serves news queries for the current person. When the query carries a semantic-search prompt, it
 * first asks the AI assistant for news similar to that prompt and hands the returned entity ids to
 * the repository together with the query. Access checks go straight to the repository.
 */
using Mimerex.API.AI;
using Mimerex.API.AI.Model;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD.Interfaces;

namespace Mimerex.RestApi.Services.SD
{
    public class NewsService(INewsRepository newsRepository) : BaseService, INewsService
    {
        private INewsRepository newsRepository = newsRepository;

        public async Task<IEnumerable<QueryResult<CurrentNews>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken)
        {
            // Stays empty when there is no prompt, so the repository gets an empty id sequence and
            // never null.
            IEnumerable<int> relevantItemsSemantic = [];
            string? dbPrompt = queryParams.SemanticSearch;
            if (!string.IsNullOrEmpty(dbPrompt))
            {
                IEnumerable<SimilarEntityResult> result = await Assistant.GetSimilarNewsAsync(dbPrompt, PersonPrincipal.CurrentPersonId, 5, cancellationToken: cancellationToken);
                // Select is deferred, so the ids are read only when the repository enumerates the
                // sequence.
                relevantItemsSemantic = result.Select(s => s.EntityId);
            }

            IEnumerable<QueryResult<CurrentNews>> news = await newsRepository.GetByParamsAsync(queryParams, relevantItemsSemantic, cancellationToken);
            return news;
        }

        public bool HaveNewsAccess(int newsId, int userId)
        {
            return newsRepository.HaveNewsAccess(newsId, userId);
        }
    }
}
