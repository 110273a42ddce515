using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Service;
using Mimerex.API.Setting.Hangfire;
using System.Linq;
using Hangfire;
using System.Threading;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AI.Service.Interfaces;

namespace Mimerex.API.AI.Service
{
    /// <summary>
    /// Service for AI operations with news
    /// </summary>
    internal class NewsAIService : ServiceBase, INewsAIService
    {
        private readonly IAssistantActivationService _assistantActivationService;
        private readonly IBackgroundJobService _backgroundJobService;
        private readonly INewsRepository _newsRepository;
        private readonly INewsService _newsService;
        private readonly IAzureAISearchService _azureAISearchService;
        private readonly IVectorService _vectorService;
        private readonly ISimilarEntityRepository _similarEntityRepository;
        private readonly IAIAssistantUsageService _aiAssistantUsageService;
        private readonly IAssistantSettingsRepository _settingsRepository;
        private AssistantSettings _settings = null; // Can be used directly through the Settings property

        /// <summary>
        /// Loaded on first use and then cached for the lifetime of this instance, so settings
        /// edited after that are not seen by this instance.
        /// </summary>
        private AssistantSettings Settings => _settings ??= _settingsRepository.Get();

        public NewsAIService(IAssistantActivationService assistantActivationService, IBackgroundJobService backgroundJobService, INewsRepository newsRepository, INewsService newsService, IAzureAISearchService azureAISearchService, IVectorService vectorService, ISimilarEntityRepository similarEntityRepository, IAIAssistantUsageService aiAssistantUsageService, IAssistantSettingsRepository settingsRepository)
        {
            _assistantActivationService = assistantActivationService;
            _backgroundJobService = backgroundJobService;
            _newsRepository = newsRepository;
            _newsService = newsService;
            _azureAISearchService = azureAISearchService;
            _vectorService = vectorService;
            _similarEntityRepository = similarEntityRepository;
            _aiAssistantUsageService = aiAssistantUsageService;
            _settingsRepository = settingsRepository;
        }

        /// <summary>
        /// Run task to update news vector
        /// </summary>
        /// <param name="newsId">Id of news</param>
        public void OnNewsChanged(int newsId)
        {
            Log.Trace("{NewsId}", newsId);
            // When vector computation is switched off this is a silent no-op, not an error, so
            // callers reacting to news edits need no extra check.
            if (!_assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                return;
            }
            // The limit is checked before enqueueing so the caller gets the exception right away
            // instead of a job failing later in the background.
            if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }
            // The job is resolved from the container by interface when it runs, with
            // CancellationToken.None, so it cannot be cancelled through a token from here.
            _backgroundJobService.BackgroundJobClient.Enqueue<INewsAIService>(s => s.OnNewsChangedJobAsync(newsId, CancellationToken.None));
        }

        /// <summary>
        /// Update news vector
        /// </summary>
        /// <param name="newsId">Id of news</param>
        [JobExpiration(1)]
        public async Task OnNewsChangedJobAsync(int newsId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{NewsId}", newsId);
            // The delete-and-reinsert runs in the background job, not on the request that edited
            // the news.
            await ComputeNewsVectorsAsync(newsId, cancellationToken);
        }

        /// <summary>
        /// Update news vectors
        /// </summary>
        /// <param name="newsIds">List of news Ids</param>
        /// <returns>True if all news were updated or the time ran out; false if at least one update was unsuccessful</returns>
        public async Task<bool> UpdateNewsAsync(IEnumerable<int> newsIds, DateTime endTime, CancellationToken cancellationToken = default)
        {
            Log.Trace("{EndTime}", endTime);
            // Returns false rather than true when computation is disabled, so callers cannot
            // mistake a skipped run for a finished one.
            if (!_assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                return false;
            }
            if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }
            bool success = true;
            foreach (int newsId in newsIds)
            {
                // The deadline is checked before each item, so one item already started can run
                // past endTime; stopping on time counts as success even if items remain.
                if (DateTime.UtcNow > endTime)
                {
                    return true;
                }
                if (!await ComputeNewsVectorsAsync(newsId, cancellationToken))
                {
                    success = false;
                }
                // A fixed pause between items; this blocks the thread instead of awaiting, and it
                // happens even after the last item.
                Thread.Sleep(100);                
            }
            return success;
        }

        /// <summary>
        /// Reindex chunks with previous embedding model
        /// </summary>
        /// <param name="maxCount">Max count of news to process</param>
        /// <returns>True if not all news waiting for reindexing were processed; false otherwise</returns>
        public async Task<bool> ReindexChunksAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
        {
            if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }

            // All chunks still on the previous model are loaded at once; maxCount only limits how
            // many news items are re-embedded, not how many rows are read.
            var chunks = await _newsRepository.GetChunksToReindexAsync(prevModelId, newModelId, cancellationToken);

            var grouped = chunks.GroupBy(c => c.NewsId);
            var newsCount = grouped.Count();

            int count = 0;
            foreach (var group in grouped)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                int newsId = group.Key;
                // Ordering by ChunkId keeps the chunks in their original order, so they are
                // inserted again in the same order as before.
                var chunkContents = group.OrderBy(c => c.ChunkId).Select(c => c.Content);

                // Get news subject from the database
                News news = _newsRepository.Get(newsId);
                string title = news.Subject;

                // The embedding is built from the subject plus the chunk, the same format used for
                // normal updates, so vectors made by the two paths can be compared.
                await _vectorService.InsertChunksAsync(AzureAISearchEntityType.NewsChunk, newsId, chunkContents, t => FormatPromtForContentVector(title, t), newModelId, cancellationToken);
                count++;
                if (count >= maxCount)
                {
                    break;
                }
            }

            // True means some news still waits on the previous model and the caller should run
            // this again; a cancelled run also returns true if any were left.
            return count < newsCount;
        }

        /// <summary>
        /// Calculate vectors for news
        /// </summary>
        /// <param name="newsId">Id of news</param>
        /// <returns>True if successful; false otherwise</returns>
        private async Task<bool> ComputeNewsVectorsAsync(int newsId, CancellationToken cancellationToken)
        {
            // Old chunks are deleted before new ones are made, so a news item has no chunks until
            // the insert succeeds; if it fails, the news stays without vectors.
            _newsRepository.DeleteNewsChunks(newsId);
            var chunks = _newsService.GetNewsChunks(newsId);

            // Get news subject from the database
            News news = _newsRepository.Get(newsId);
            string title = news.Subject;

            // Model id 0 is passed here, while reindexing passes the new model id explicitly.
            return await _vectorService.InsertChunksAsync(AzureAISearchEntityType.NewsChunk, newsId, chunks, t => FormatPromtForContentVector(title, t), 0, cancellationToken);
        }

        /// <summary>
        /// Format text from news subject and chunk for content vector
        /// </summary>
        /// <param name="content">Chunk from news</param>
        /// <returns>Formated promt</returns>
        private string FormatPromtForContentVector(string title, string content)
        {
            // For example, title "Outage" and chunk "VPN down" give "Title: Outage\r\nContent: VPN
            // down".
            string formatedPromt = "Title: " + title + "\r\n" + "Content: " + content;            
            return formatedPromt;
        }

        /// <summary>
        /// Finds similar news based on the vector of a generated text
        /// </summary>
        /// <param name="text">The text whose vector is generated</param>
        /// <param name="personId">Id of current person, used for conrolling permissions</param>
        /// <param name="count">Maximal count of found news</param>
        /// <param name="similarityPercent">Minimal similarity to be included in results</param>
        /// <returns>List of similar news</returns>
        public async Task<IEnumerable<SimilarEntityResult>> GetSimilarNewsAsync(string text, int personId, int count, double? similarityPercent = null, CancellationToken cancellationToken = default)
        {
            if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            {
                throw new EmbeddingTokensLimitExceededException();
            }

            // If the embedding fails, the result is an empty list rather than an exception.
            var (vector, b) = _vectorService.GetEmbedding(text, "News.Search", null, 0);
            if (!b)
            {
                return Array.Empty<SimilarEntityResult>();
            }

            if (_azureAISearchService.IsAvailable())
            {
                // Azure AI Search available
                similarityPercent ??= Settings.SimilarNews.SearchSimilarity;
                // Top limits results before the permission filter, so a user may get fewer than
                // count results even when more visible news exist.
                var foundEntities = await _azureAISearchService.SearchAsync(
                    new AzureAISearchEntitySetting
                    {
                        EntityType = AzureAISearchEntityType.NewsChunk,
                        Vector = vector,
                        SimilarityPercent = similarityPercent,
                        Top = count
                    }, cancellationToken);

                if (!foundEntities.Any())
                {
                    return Array.Empty<SimilarEntityResult>();
                }

                // A personId of zero or less skips the permission filter and returns all matches.
                if (personId > 0)
                {
                    // Find all news which person have access
                    var ids = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();
                    var foundNews = await _newsRepository.GetIdsByPersonAsync(personId, ids, cancellationToken);

                    // Filter foundEntities to remove news user cannot see
                    var allowedIds = foundNews.ToHashSet();
                    // This filter is deferred; it runs only when the returned sequence is
                    // enumerated.
                    foundEntities = foundEntities.Where(e => allowedIds.Contains(e.Document.EntityId));
                }
                return foundEntities.Select(e => new SimilarEntityResult
                {
                    EntityId = e.Document.EntityId,
                    Similarity = e.Similarity
                }).OrderByDescending(r => r.Similarity);
            }
            else
            {
                // Azure AI Search not available, use SQL server

                return await _similarEntityRepository.GetNews(vector, personId, count, similarityPercent, cancellationToken);
            }
        }
    }
}
