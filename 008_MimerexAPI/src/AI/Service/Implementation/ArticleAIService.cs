/*
 * Maintains and queries vector embeddings of articles. A changed article is queued as a background
 * job that deletes its stored chunks, re-chunks it and inserts new embeddings, each prefixed with
 * the article's title and annotation. Batch updates and model reindexing use the same prompt
 * format. Similarity searches embed the query text and use Azure AI Search when it is available,
 * otherwise falling back to the similar-entity repository. Every public method except the job
 * method checks the daily embedding-token limit and throws EmbeddingTokensLimitExceededException
 * when it is reached.
 */
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Repository;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Service;
using Mimerex.API.Setting.Hangfire;

namespace Mimerex.API.AI.Service.Implementation;

internal class ArticleAIService : ServiceBase, IArticleAIService
{
    private IBackgroundJobService backgroundJobService;
    private IArticleRepository articleRepo;
    private IArticleService articleService;
    private IAzureAISearchService azureAISearchService;
    private IVectorService vectorService;
    private ISimilarEntityRepository similarEntityRepository;
    private IAIAssistantUsageService aiAssistantUsageService;
    private IAssistantActivationService assistantActivationService;

    public ArticleAIService(
        IBackgroundJobService backgroundJobService,
        IArticleRepository articleRepository,
        IArticleService articleService,
        IAzureAISearchService azureAISearchService,
        IVectorService vectorService,
        ISimilarEntityRepository similarEntityRepository,
        IAIAssistantUsageService aiAssistantUsageService,
        IAssistantActivationService assistantActivationService)
    {
        this.backgroundJobService = backgroundJobService;
        this.articleRepo = articleRepository;
        this.articleService = articleService;
        this.azureAISearchService = azureAISearchService;
        this.vectorService = vectorService;
        this.similarEntityRepository = similarEntityRepository;
        this.aiAssistantUsageService = aiAssistantUsageService;
        this.assistantActivationService = assistantActivationService;
    }

    public void OnArticleChange(int articleId)
    {
        Log.Trace("{ArticleId}", articleId);

        if (!this.assistantActivationService.IsArticleVectorEnabled())
            return;

        // The limit is checked only here, when the job is queued, not when OnArticleChangeJobAsync
        // later runs.
        if (this.aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();

        this.backgroundJobService.BackgroundJobClient.Enqueue<IArticleAIService>(s => s.OnArticleChangeJobAsync(articleId, CancellationToken.None));
    }

    [JobExpiration(JobExpirationTimeout.Hour1)]
    public async Task OnArticleChangeJobAsync(int articleId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ArticleId}", articleId);

        await ComputeArticleVectorsAsync(articleId, cancellationToken);
    }

    public async Task<int> UpdateArticlesAsync(IEnumerable<int> articleIds, DateTime endTime, CancellationToken cancellationToken = default)
    {
        Log.Trace("{EndTime}", endTime);

        // Example: for ids 5, 3, 9 with every insert succeeding, the result is 9. If endTime
        // passes before 9 is handled, 9 is returned unprocessed so a caller can resume there.
        var lastEntityId = -1;
        
        if (!this.assistantActivationService.IsArticleVectorEnabled())
            return lastEntityId;

        if (this.aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();
        
        foreach (var articleId in articleIds)
        {
            // endTime is compared with UtcNow, so it must be given in UTC.
            if (DateTime.UtcNow > endTime)
                return articleId;

            // A failed insert aborts the batch with -1, the same value returned when vectors are
            // disabled.
            if (!await ComputeArticleVectorsAsync(articleId, cancellationToken))
                return -1;

            // Tracks the maximum rather than the last id, so unordered input still reports the
            // highest processed article.
            if (lastEntityId < articleId)
                lastEntityId = articleId;
        }

        return lastEntityId;
    }

    public async Task<bool> ReindexChunksAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
    {
        if (this.aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();
        
        // Chunk rows returned for the model pair are grouped by article, and their stored Content
        // is re-embedded as is, without re-chunking the article.
        var chunks = (await this.articleRepo.GetChunksToReindexAsync(prevModelId, newModelId, cancellationToken)).GroupBy(c => c.ArticleId);
        int articleCount = chunks.Count();
        int count = 0;

        foreach (var chunkset in chunks)
        {
            int articleId = chunkset.Key;
            // Ordering by ChunkId hands the chunk texts to the insert in article order.
            var contents = chunkset.OrderBy(c => c.ChunkId).Select(c => c.Content);
            var (title, annotation) = this.articleRepo.GetArticleTitleAndAnnotation(articleId);

            string titleAndAnnotationPart = FormatTitleAndAnnotationPrompt(title, annotation);

            await this.vectorService.InsertChunksAsync(
                AzureAISearchEntityType.ArticleChunk,
                articleId,
                contents,
                t => FormatPromptForEmbedding(titleAndAnnotationPart, t),
                newModelId,
                cancellationToken);

            count++;
            // maxCount caps articles, not chunks. With maxCount 10 and 25 articles, 10 are
            // reindexed and true is returned to signal that more remain. A maxCount of 0 or less
            // still processes one article.
            if (count >= maxCount)
                break;
        }

        return count < articleCount;
    }

    private async Task<bool> ComputeArticleVectorsAsync(int articleId, CancellationToken cancellationToken)
    {
        // Old chunks are deleted before re-chunking, so recomputing an article does not keep
        // chunks from its previous text.
        this.articleRepo.DeleteArticleChunks(articleId);

        var chunks = this.articleService.GetArticleChunks(articleId);

        var (title, annotation) = this.articleRepo.GetArticleTitleAndAnnotation(articleId);
        string titleAndAnnotationPart = FormatTitleAndAnnotationPrompt(title, annotation);

        // Model id 0 is passed here, while reindexing passes newModelId. The boolean result is
        // what UpdateArticlesAsync uses to stop a batch.
        return await this.vectorService.InsertChunksAsync(
            AzureAISearchEntityType.ArticleChunk,
            articleId,
            chunks,
            t => FormatPromptForEmbedding(titleAndAnnotationPart, t),
            0,
            cancellationToken);
    }

    /// <summary>
    /// The search asks for the top 100 chunks; count limits the articles returned.
    /// </summary>
    public List<KnowledgeTile> GetSimilarKnowledgeArticles(string text, int personId = 0, int count = 5)
    {
        if (this.aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();

        var (embeddings, success) = vectorService.GetEmbedding(text, $"KnowledgeArticle.Search", null, 0);
        // A failed embedding yields an empty list rather than an exception.
        if (!success) return [];

        if (azureAISearchService.IsAvailable())
        {
            // Blocks on the async search through .Result. The chunk hits are reduced to the single
            // most similar chunk per article before being passed, with personId and count, to the
            // repository.
            var entities = azureAISearchService.SearchAsync(new AzureAISearchEntitySetting()
            {
                EntityType = AzureAISearchEntityType.ArticleChunk,
                Vector = embeddings,
                Top = 100,
            }).Result.GroupBy(e => e.Document.EntityId).Select(g =>
            {
                return g.OrderByDescending(e => e.Similarity).First();
            });

            return this.similarEntityRepository.GetKnowledgeArticles(entities, personId, count).Result;
        }

        // The fallback passes the embedding itself to the repository instead of search results.
        return this.similarEntityRepository.GetKnowledgeArticles(embeddings, personId, count).Result;
    }

    public async Task<IEnumerable<SimilarEntityResult>> GetSimilarArticlesAsync(string text, int personId = 0, int count = 5, double? similarityPercent = null, CancellationToken cancellationToken = default)
    {
        if (this.aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();
        
        var (embeddings, success) = vectorService.GetEmbedding(text, $"Article.Search", null, 0);
        if (!success)
            return Array.Empty<SimilarEntityResult>();

        if(azureAISearchService.IsAvailable())
        {
            // At least 100 chunks are fetched so that enough distinct articles remain after
            // grouping; with count 5, 100 chunks are fetched and then reduced to the best 5
            // articles.
            var foundEntities = await this.azureAISearchService.SearchAsync(new AzureAISearchEntitySetting()
            {
                EntityType = AzureAISearchEntityType.ArticleChunk,
                Vector = embeddings,
                SimilarityPercent = similarityPercent,
                Top = Math.Max(count, 100),
            }, cancellationToken);
            if (!foundEntities.Any())
                return Array.Empty<SimilarEntityResult>();

            // A personId of 0 or less skips access filtering. Otherwise only the ids the
            // repository returns for that person are kept.
            if(personId > 0)
            {
                var ids = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();
                var foundIds = await this.articleRepo.GetIdsByPersonAsync(personId, ids, cancellationToken);
                var allowedIds = foundIds.ToHashSet();

                foundEntities = foundEntities.Where(e => allowedIds.Contains(e.Document.EntityId));
            }

            // Each article is scored by its best chunk: chunks at 0.8 and 0.6 for the same article
            // give it 0.8.
            return foundEntities
                .GroupBy(e => e.Document.EntityId)
                .Select(g => new SimilarEntityResult { EntityId = g.Key, Similarity = g.Max(e => e.Similarity) })
                .OrderByDescending(r => r.Similarity)
                .Take(count);
        }

        // The fallback passes the same arguments to the repository's own vector search.
        return await this.similarEntityRepository.GetArticles(embeddings, personId, count, similarityPercent, cancellationToken);
    }

    public async Task<IEnumerable<SimilarChunkResult>> GetSimilarArticleChunksAsync(string text, int personId = 0, int count = 5, double? similarityPercent = null, CancellationToken cancellationToken = default)
    {
        if (this.aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
            throw new EmbeddingTokensLimitExceededException();
        
        var (embeddings, success) = vectorService.GetEmbedding(text, $"ArticleChunk.Search", null, 0);
        if (!success)
            return Array.Empty<SimilarChunkResult>();

        if (azureAISearchService.IsAvailable())
        {
            // Here Top is exactly count because chunks, not articles, are returned. Filtering by
            // person afterwards can leave fewer than count.
            var foundEntities = await this.azureAISearchService.SearchAsync(new AzureAISearchEntitySetting()
            {
                EntityType = AzureAISearchEntityType.ArticleChunk,
                Vector = embeddings,
                SimilarityPercent = similarityPercent,
                Top = count,
            }, cancellationToken);
            if (!foundEntities.Any())
                return Array.Empty<SimilarChunkResult>();

            if(personId > 0)
            {
                var ids = foundEntities.Select(e => e.Document.EntityId).Distinct().ToList();
                var foundIds = await this.articleRepo.GetIdsByPersonAsync(personId, ids, cancellationToken);
                var allowedIds = foundIds.ToHashSet();

                foundEntities = foundEntities.Where(e => allowedIds.Contains(e.Document.EntityId));
            }

            // Chunks are not grouped, so several results can share one EntityId.
            return foundEntities.Select(e => new SimilarChunkResult { EntityId = e.Document.EntityId, ChunkId = e.Document.ChunkId, Similarity = e.Similarity }).OrderByDescending(r => r.Similarity);
        }

        return await this.similarEntityRepository.GetArticleChunks(embeddings, personId, count, similarityPercent, cancellationToken);
    }

    private string FormatTitleAndAnnotationPrompt(string title, string annotation)
    {
        // Together with FormatPromptForEmbedding, the embedded text is "Title: t", CRLF,
        // "Annotation: a", CRLF, "Content: c". A null title or annotation becomes empty through
        // string concatenation.
        string text =
            "Title: " + title + "\r\n" +
            "Annotation: " + annotation;

        return text;
    }

    private string FormatPromptForEmbedding(string titleAndAnnotationPart, string content)
    {
        var prompt = titleAndAnnotationPart +
            "\r\nContent: " + content;

        return prompt;
    }

}
