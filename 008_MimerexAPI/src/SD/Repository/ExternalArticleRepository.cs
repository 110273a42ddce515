/*
 * Data access for external articles and their embedded text chunks: basic create, read, update and
 * delete through RepositoryBase helpers, chunk replacement, a reindex query, and two searches.
 * Both searches produce one row per chunk, carrying the article columns, the chunk's cosine
 * distance and the article's smallest distance. GetArticlesAsync then folds these rows into one
 * result per article with its chunks attached. SemanticSearchAsync computes distances in SQL from
 * an embedding vector. GetContentAsync takes distances that were already computed and only fetches
 * the matching article and chunk text.
 */
using System;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using Mimerex.API.Common.Repository;
using Dapper;
using System.Text;
using Mimerex.API.SD.Model;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.SD.Repository
{
    internal class ExternalArticleRepository : RepositoryBase, IExternalArticleRepository
    {
        public ExternalArticleRepository(IDbContext dbContext) : base(dbContext) { }

        public int Create(ExternalArticle article)
        {
            // The base helper's return value is cast to int and handed back as the new article's
            // id.
            return (int)Create<ExternalArticle>(article);
        }

        public ExternalArticle Get(int entityId)
        {
            return Get<ExternalArticle>(entityId);
        }

        public IEnumerable<ExternalArticle> GetAll()
        {
            Log.Trace("");
            // Dapper.Contrib GetAll loads every row of the ExternalArticle table.
            using (IConnectionScope scope = dbContext.GetScope())
                return scope.Connection.GetAll<ExternalArticle>(scope.Transaction);
        }

        public bool Update(ExternalArticle article)
        {
            return Update<ExternalArticle>(article);
        }

        public async Task<IEnumerable<ExternalArticleChunk>> GetChunksToReindexAsync(int prevModelId, int newModelId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PrevModelId} {NewModelId}", prevModelId, newModelId);
            // Same anti-join as the internal article chunks: chunks under the previous model that
            // have no copy with the same article and chunk id under the new model, ordered by
            // article and then chunk.
            string sql = @"select c1.ExternalArticleId, c1.ChunkId, c1.EmbeddingModelId, c1.Content
from ExternalArticleChunk as c1
left join ExternalArticleChunk as c2 on c1.ExternalArticleId = c2.ExternalArticleId
    and c1.ChunkId = c2.ChunkId
    and c2.EmbeddingModelId = @newModelId
where c1.EmbeddingModelId = @prevModelId
    and c2.ExternalArticleId is null
order by c1.ExternalArticleId, c1.ChunkId";

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<ExternalArticleChunk>(new CommandDefinition(
                sql,
                new { prevModelId, newModelId },
                scope.Transaction,
                cancellationToken: cancellationToken,
                flags: CommandFlags.Buffered));
        }

        public void DeleteChunks(int articleId)
        {
            Log.Trace("Delete chunks of article {ArticleId}", articleId);
            using IConnectionScope scope = dbContext.GetScope();
            scope.Connection.Execute("delete from ExternalArticleChunk where ExternalArticleId = @articleId",
                new
                {
                    articleId
                }, scope.Transaction);
        }

        public void InsertChunks(int articleId, IEnumerable<ExternalArticleChunk> chunks)
        {
            // Replaces the article's chunks: existing rows are deleted first, then each given
            // chunk is inserted. An empty sequence therefore leaves the article with no chunks.
            Log.Trace("Update chunks of article {ArticleId}", articleId);
            using IConnectionScope scope = dbContext.GetScope();
            scope.Connection.Execute("delete from ExternalArticleChunk where ExternalArticleId = @articleId",
                new
                {
                    articleId
                }, scope.Transaction);
            foreach (ExternalArticleChunk chunk in chunks)
            {
                scope.Connection.Insert(chunk, scope.Transaction);
            }
        }

        public bool Delete(ExternalArticle article)
        {
            return Delete<ExternalArticle>(article);
        }

        public async Task<IEnumerable<ExternalArticleSearchResult>> GetContentAsync(IEnumerable<ExternalArticleSearchResult> foundArticles,
            CancellationToken cancellationToken = default)
        {
            Log.Trace("");

            // Builds a VALUES list with one "(id, chunkId, distance)" row per chunk; each row
            // after the first is prefixed with a comma.
            StringBuilder sb = new StringBuilder();
            foreach (var article in foundArticles)
            {
                foreach (var chunk in article.Chunks)
                {
                    if (sb.Length > 0)
                        sb.Append("    ,");
                    // The invariant culture keeps a dot as the decimal separator, so 0.25 is never
                    // written as "0,25", which would split the SQL value.
                    sb.AppendLine($"({article.Id}, {chunk.ChunkId}, {chunk.CosineDistance.ToString(System.Globalization.CultureInfo.InvariantCulture)})");
                }
            }

            // With no chunks at all there would be no VALUES rows, so the query is skipped and an
            // empty result is returned.
            if (sb.Length == 0)
                return Enumerable.Empty<ExternalArticleSearchResult>();

            // The given (id, chunk, distance) triples are loaded into a temp table and joined back
            // to the chunk and article tables to fetch the text. MIN over each article's partition
            // gives MinCosineDistance, which is used for ordering.
            var sql = $@"
CREATE TABLE #t (Id int, ChunkId int, CosineDistance real)

INSERT INTO #t (Id, ChunkId, CosineDistance)
VALUES {sb}

;WITH cte AS
(
    SELECT
        c.*,
        t.CosineDistance
    FROM #t AS t
    INNER JOIN ExternalArticleChunk AS c ON c.ExternalArticleId = t.Id AND c.ChunkId = t.ChunkId
)
SELECT
    a.*,
    MIN(cte.CosineDistance) OVER (PARTITION BY (cte.ExternalArticleId)) AS MinCosineDistance,
    cte.ExternalArticleId,
    cte.ChunkId,
    cte.Content,
    cte.CosineDistance
FROM cte
INNER JOIN ExternalArticle AS a ON a.Id = cte.ExternalArticleId
ORDER BY MinCosineDistance
";

            // int.MaxValue keeps every article found; no top limit applies here.
            return await GetArticlesAsync(sql, new { }, int.MaxValue, cancellationToken);
        }

        public async Task<IEnumerable<ExternalArticleSearchResult>> SemanticSearchAsync(float[] embedding, int top, double maxDistance, CancellationToken cancellationToken = default)
        {
            Log.Trace("{Top} {MaxDistance} {EmbeddingLength}", top, maxDistance, embedding?.Length ?? 0);

            // Distances are computed for every chunk and only those strictly below maxDistance are
            // kept. The JSON text is cast to a 1536-dimension vector, so the embedding array must
            // have that length.
            const string sql = @"
DECLARE @searchVector vector(1536) = CAST(@jsonVector AS VECTOR(1536));

;WITH cte AS
(
    SELECT
        c.*,
        VECTOR_DISTANCE('cosine', c.ContentVector, @searchVector) AS CosineDistance
    FROM ExternalArticleChunk AS c
)
SELECT
    a.*,
    MIN(cte.CosineDistance) OVER (PARTITION BY (cte.ExternalArticleId)) AS MinCosineDistance,
    cte.ExternalArticleId,
    cte.ChunkId,
    cte.Content,
    cte.CosineDistance
FROM cte
INNER JOIN ExternalArticle AS a ON a.Id = cte.ExternalArticleId
WHERE cte.CosineDistance < @maxDistance
ORDER BY MinCosineDistance
";
            // The float array becomes JSON array text, the form the SQL casts into a vector.
            string jsonEmbedding = JsonConvert.SerializeObject(embedding);

            // top is applied later to whole articles, not to chunk rows.
            return await GetArticlesAsync(sql, new { jsonVector = jsonEmbedding, maxDistance }, top, cancellationToken);
        }

        private async Task<IEnumerable<ExternalArticleSearchResult>> GetArticlesAsync(
            string sql,
            object parameters,
            int top = int.MaxValue,
            CancellationToken cancellationToken = default)
        {
            // Each returned row produces a new article object, so this map keeps the first
            // instance per article id and collects all of that article's chunks on it.
            Dictionary<int, ExternalArticleSearchResult> articlesById = new();
            using IConnectionScope scope = dbContext.GetScope();

            // Split on ExternalArticleId: the columns before it (a.* and MinCosineDistance) map to
            // the article, and the columns from it onward map to the chunk. The query's own return
            // value is discarded, because the result is built in the map.
            await scope.Connection.QueryAsync<ExternalArticleSearchResult, ExternalArticleChunkResult, ExternalArticleSearchResult>(new CommandDefinition(
                sql, parameters, cancellationToken: cancellationToken, flags: CommandFlags.Buffered),
                (article, chunk) =>
                {
                    if (article == null) return null;

                    if (!articlesById.TryGetValue(article.Id, out var aggregate))
                    {
                        aggregate = article;
                        articlesById[article.Id] = aggregate;
                    }

                    if (chunk != null)
                        aggregate.Chunks.Add(chunk);

                    return aggregate;
                },
                "ExternalArticleId");

            // Sort by each article's best chunk distance, then take top articles. For example,
            // rows (A1, 0.2), (A1, 0.4) and (A2, 0.3) give A1 with two chunks and A2 with one, and
            // top 1 returns only A1.
            return articlesById.Values.OrderBy(a => a.MinCosineDistance).Take(top);
        }
    }
}
