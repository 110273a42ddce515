/*
 * Keeps vector embeddings of knowledge articles current and searches them by text similarity. An
 * article change enqueues a Hangfire job that deletes the article's chunks and re-inserts them
 * with embeddings of a title, annotation and content prompt; batch updates and model reindexing
 * reuse the same chunk insertion. Every public entry point except the job checks the daily
 * embedding token limit and throws when it is reached. Searches embed the query text, then use
 * Azure AI Search when it is available and otherwise fall back to the similar-entity repository.
 */
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository.Interfaces;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Setting.Hangfire;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Hangfire;

namespace Mimerex.API.AI.Service;
internal class ArticleAIService(
    IBackgroundJobService backgroundJobService,
    IArticleRepository articleRepository,
    IArticleService articleService,
    IAzureAISearchService azureAISearchService,
    IVectorService vectorService,
    ISimilarEntityRepository similarEntityRepository,
    IAIAssistantUsageService aiAssistantUsageService,
    IAssistantActivationService assistantActivationService) : ServiceBase, IArticleAIService
{
    /// <summary>
    /// Number of chunk hits requested from Azure AI Search before they are reduced to one per
    /// article; several chunks of one article can occupy the hits, so far more are fetched than
    /// articles are wanted.
    /// </summary>
    private const int SIMILAR_KNOWLEDGE_ARTICLES_WORKLOAD_COUNT = 100;

    public void OnArticleChange(int articleId)
    {
        Log.Trace("{ArticleId}", articleId);

        // When article vectors are off, changes are ignored silently rather than throwing.
        if (!assistantActivationService.IsArticleVectorEnabled())
            return;

        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();

        // The work runs as a background job resolved through the interface, so only the article id
        // is stored with the job; the activation and limit checks above happen at enqueue time and
        // are not repeated when the job runs.
        backgroundJobService.BackgroundJobClient.Enqueue<IArticleAIService>(s => s.OnArticleChangeJobAsync(articleId, CancellationToken.None));
    }

    [JobExpiration(1)]
    public async Task OnArticleChangeJobAsync(int articleId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ArticleId}", articleId);
        await ComputeArticleVectorsAsync(articleId, cancellationToken);
    }

    public async Task<int> UpdateArticlesAsync(IEnumerable<int> articleIds, DateTime endTime, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EndTime}", endTime);

        // Return contract: -1 when vectors are off or a chunk insertion fails, the id of the first
        // unprocessed article when endTime passes, otherwise the highest processed id. For ids 5,
        // 7, 9: finishing gives 9, running out of time before 9 gives 9, a failure on 7 gives -1.
        var lastEntityId = -1;

        if (!assistantActivationService.IsArticleVectorEnabled())
            return lastEntityId;

        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();

        foreach (int articleId in articleIds)
        {
            // endTime is compared with UtcNow, so it must be a UTC time; the check runs only
            // before each article, so one article can run past the deadline.
            if (DateTime.UtcNow > endTime)
                return articleId;

            if (!await ComputeArticleVectorsAsync(articleId, cancellationToken))
                return -1;

            // Keeps the maximum, so the result holds even when ids arrive unsorted.
            if (lastEntityId < articleId)
                lastEntityId = articleId;
        }

        return lastEntityId;
    }

    public async Task<bool> ReindexChunksAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
    {
        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();

        var chunks = await articleRepository.GetChunksToReindexAsync(prevModelId, newModelId, cancellationToken);
        // Grouping by article lets each article's chunks be re-embedded together with its title
        // and annotation, and makes maxCount count articles rather than chunks.
        var grouped = chunks.GroupBy(c => c.ArticleId);
        var articleCount = grouped.Count();
        var count = 0;

        foreach (var articleChunks in grouped)
        {
            var articleId = articleChunks.Key;
            // Content is passed in ChunkId order; unlike ComputeArticleVectorsAsync, no chunks are
            // deleted first.
            var orderedChunks = articleChunks.OrderBy(c => c.ChunkId).Select(c => c.Content);
            var (title, annotation) = articleRepository.GetArticleTitleAndAnnotation(articleId);
            var titleAndAnnotationPart = FormatTitleAndAnnotationPrompt(title, annotation);

            // The success result of InsertChunksAsync is not checked here, so an article whose
            // insertion fails still counts toward maxCount.
            await vectorService.InsertChunksAsync(
                AzureAISearchEntityType.ArticleChunk,
                articleId,
                orderedChunks,
                t => FormatPromptForEmbedding(titleAndAnnotationPart, t),
                newModelId,
                cancellationToken);

            count++;
            // The counter is incremented before the check, so even a maxCount of 0 processes one
            // article.
            if (count >= maxCount)
                break;
        }

        // True means articles remain: with 25 articles and maxCount 10 the loop stops after 10 and
        // returns true; with 8 articles all are processed and it returns false.
        return count < articleCount;
    }

    private async Task<bool> ComputeArticleVectorsAsync(int articleId, CancellationToken cancellationToken)
    {
        //Delete all old chunks
        articleRepository.DeleteArticleChunks(articleId);
        var chunks = articleService.GetArticleChunks(articleId);
        var (title, annotation) = articleRepository.GetArticleTitleAndAnnotation(articleId);
        var titleAndAnnotationPart = FormatTitleAndAnnotationPrompt(title, annotation);

        // Passes model id 0, whereas ReindexChunksAsync passes newModelId; the returned flag is
        // what makes UpdateArticlesAsync stop with -1.
        return await vectorService.InsertChunksAsync(
            AzureAISearchEntityType.ArticleChunk,
            articleId,
            chunks,
            t => FormatPromptForEmbedding(titleAndAnnotationPart, t),
            0,
            cancellationToken);
    }

    public List<KnowledgeTile> GetSimilarKnowledgeArticles(string text, int personId = 0, int count = 5)
    {
        //Check usage of tokens
        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();

        var (vector, ok) = vectorService.GetEmbedding(text, "KnowledgeArticle.Search");

        // A failed embedding yields an empty list rather than an exception.
        if (!ok)
            return [];

        if (azureAISearchService.IsAvailable())
        {
            var entitySetting = new AzureAISearchEntitySetting
            {
                EntityType = AzureAISearchEntityType.ArticleChunk,
                Vector = vector!,
                Top = SIMILAR_KNOWLEDGE_ARTICLES_WORKLOAD_COUNT
            };
            // This method is synchronous, so it blocks on the asynchronous search with Result.
            var results = azureAISearchService.SearchAsync(entitySetting).Result;
            // Keeps only each article's best-scoring chunk: chunks of article 3 scoring 0.82 and
            // 0.77 collapse to the 0.82 hit; the count limit is applied by the repository call
            // below.
            var uniqueResults = results.GroupBy(e => e.Document.EntityId).Select(g => g.OrderByDescending(e => e.Similarity).First());
            return similarEntityRepository.GetKnowledgeArticles(uniqueResults, personId, count).Result;
        }

        // Fallback path: the repository searches with the raw vector and applies person and count
        // itself.
        return similarEntityRepository.GetKnowledgeArticles(vector!, personId, count).Result;
    }

    public async Task<IEnumerable<SimilarEntityResult>> GetSimilarArticlesAsync(string text, int personId = 0, int count = 5, double? similarityPercent = null, CancellationToken cancellationToken = default)
    {
        //Check usage of tokens
        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();

        var (vector, ok) = vectorService.GetEmbedding(text, "Article.Search");

        if (!ok)
            return [];

        if (azureAISearchService.IsAvailable())
        {
            var entitySetting = new AzureAISearchEntitySetting
            {
                EntityType = AzureAISearchEntityType.ArticleChunk,
                Vector = vector!,
                SimilarityPercent = similarityPercent,
                Top = Math.Max(count, SIMILAR_KNOWLEDGE_ARTICLES_WORKLOAD_COUNT)
            };
            var foundEntities = await azureAISearchService.SearchAsync(entitySetting, cancellationToken);

            if (!foundEntities.Any())
                return [];

            //Filter by person
            if (personId > 0)
            {
                // Collects each distinct article id once, so the repository is asked about each
                // article a single time.
                var articleIds = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();
                var ids = await articleRepository.GetIdsByPersonAsync(personId, articleIds, cancellationToken);
                var allowedIds = ids.ToHashSet();
                // Person filtering runs after the top hits are fetched, so fewer than count
                // results can come back.
                foundEntities = foundEntities.Where(e => allowedIds.Contains(e.Document.EntityId));
            }

            // Each article is scored by its best chunk, then the top count articles are returned;
            // the query is deferred and runs when the caller enumerates it.
            return foundEntities
                .GroupBy(e => e.Document.EntityId)
                .Select(g => new SimilarEntityResult
                {
                    EntityId = g.Key,
                    Similarity = g.Max(e => e.Similarity)
                })
                .OrderByDescending(r => r.Similarity)
                .Take(count);
        }

        return await similarEntityRepository.GetArticles(vector!, personId, count, similarityPercent, cancellationToken);
    }

    public async Task<IEnumerable<SimilarChunkResult>> GetSimilarArticleChunksAsync(string text, int personId = 0, int count = 5, double? similarityPercent = null, CancellationToken cancellationToken = default)
    {
        //Check usage of tokens
        if (aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();

        var (vector, ok) = vectorService.GetEmbedding(text, "ArticleChunk.Search");

        if (!ok)
            return [];

        if (azureAISearchService.IsAvailable())
        {
            var entitySetting = new AzureAISearchEntitySetting
            {
                EntityType = AzureAISearchEntityType.ArticleChunk,
                Vector = vector!,
                SimilarityPercent = similarityPercent,
                Top = count
            };
            var foundEntities = await azureAISearchService.SearchAsync(entitySetting, cancellationToken);

            if (!foundEntities.Any())
                return [];

            //Filter by person
            if (personId > 0)
            {
                var articleIds = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();
                var ids = await articleRepository.GetIdsByPersonAsync(personId, articleIds, cancellationToken);
                var allowedIds = ids.ToHashSet();
                foundEntities = foundEntities.Where(e => allowedIds.Contains(e.Document.EntityId));
            }

            // Several chunks of one article can appear, sorted best first; no further count limit
            // is applied after filtering.
            return foundEntities
                .Select(e => new SimilarChunkResult
                {
                    EntityId = e.Document.EntityId,
                    ChunkId = e.Document.ChunkId,
                    Similarity = e.Similarity
                })
                .OrderByDescending(r => r.Similarity);
        }

        return await similarEntityRepository.GetArticleChunks(vector!, personId, count, similarityPercent, cancellationToken);
    }

    private string FormatTitleAndAnnotationPrompt(string title, string annotation)
    {
        // Produces two CRLF-separated lines, e.g. "Title: Reset password" then "Annotation: Steps
        // to reset", shared by every chunk of one article.
        return $"Title: {title}\r\nAnnotation: {annotation}";
    }

    private string FormatPromptForEmbedding(string titleAndAnnotationPart, string content)
    {
        // Appends the chunk as a third line, so each embedded text is title, annotation and
        // content; changing this format changes the embeddings of newly inserted chunks.
        return $"{titleAndAnnotationPart}\r\nContent: {content}";
    }
}
