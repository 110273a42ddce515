/*
 * Data access for knowledge articles, written as Dapper SQL against tArticle, the ArticleLoc
 * translation table, KnowledgeFeedback ratings, ArticleChunk text chunks, the vKnowledgeRead view
 * and the ArticleHdSection link table. Every method opens its own scope from the injected
 * IDbContext, runs its statements on the scope's connection with the scope's transaction, and
 * disposes the scope on exit, so no state is kept between calls. Feedback is handled as separate
 * get, insert and update calls, so a caller reads first and then picks insert or update. Chunk
 * rows are keyed by embedding model, which is what the reindex query compares.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Linq;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.SD.Repository
{
    internal class ArticleRepository : RepositoryBase, IArticleRepository
    {
        public ArticleRepository(IDbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Returns null when no row has this id; only the six listed columns are read, so any other
        /// ArticleModel property keeps its default.
        /// </summary>
        public ArticleModel GetArticle(int id)
        {
            Log.Trace("{Id}", id);
            using (IConnectionScope scope = dbContext.GetScope())
                return scope.Connection.QueryFirstOrDefault<ArticleModel>(@"SELECT iArticleId, sArticle, mArticle, mArticleAnnotation, HtmlArticle, LocaleId FROM tArticle WHERE iArticleId = @id", new { id }, scope.Transaction);
        }

        /// <summary>
        /// Upsert keyed on the pair (ArticleId, LocaleId): an existing row is overwritten,
        /// otherwise one is added. The model's tArticle-style fields map as sArticle to Name,
        /// mArticle to Text, HtmlArticle to HtmlText and mArticleAnnotation to Annotation.
        /// </summary>
        public void CreateTranslation(ArticleModel model, int localeId)
        {
            Log.Trace("{Model} {LocaleId}", model, localeId);
            using (IConnectionScope scope = dbContext.GetScope())
                scope.Connection.Execute(@"
                IF EXISTS (SELECT 1 FROM ArticleLoc WHERE ArticleId = @articleId AND LocaleId = @localeId)
                BEGIN
	                UPDATE ArticleLoc SET [Name] = @name, [Text] = @text, [HtmlText] = @htmlText, [Annotation] = @annotation WHERE ArticleId = @articleId AND LocaleId = @localeId
                END

                ELSE
	
                BEGIN
	                INSERT INTO ArticleLoc (ArticleId, LocaleId, [Name], [Text], [HtmlText], [Annotation]) VALUES (@articleId, @localeId, @name, @text, @htmlText, @annotation)
                END
                ", new { articleId = model.iArticleId, localeId, name = model.sArticle, text = model.mArticle, htmlText = model.HtmlArticle, annotation = model.mArticleAnnotation }, scope.Transaction);
        }

        /// <summary>
        /// Returns null when the article has no row for that locale.
        /// </summary>
        public ArticleLoc GetArticleLoc(int articleId, int localeId)
        {
            Log.Trace("{ArticleId} {LocaleId}", articleId, localeId);
            using (IConnectionScope scope = dbContext.GetScope())
                return scope.Connection.QueryFirstOrDefault<ArticleLoc>(@"SELECT * FROM ArticleLoc WHERE ArticleId = @articleId AND LocaleId = @localeId", new { articleId, localeId }, scope.Transaction);
        }

        /// <summary>
        /// Removes the rows for every locale of the article at once, not just one translation.
        /// </summary>
        public void DeleteAllTranslations(int articleId)
        {
            Log.Trace("{ArticleId}", articleId);
            using (IConnectionScope scope = dbContext.GetScope())
                scope.Connection.Execute(@"DELETE FROM ArticleLoc WHERE [ArticleId] = @id", new { id = articleId }, scope.Transaction);
        }

        /// <summary>
        /// The article id is matched against the KnowledgeId column; null means this person has no
        /// rating stored for the article.
        /// </summary>
        public async Task<KnowledgeFeedback?> GetFeedbackAsync(int articleId, int personId, CancellationToken cancellationToken)
        {
            Log.Trace("{ArticleId} {PersonId}", articleId, personId);

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection
                .QueryFirstOrDefaultAsync<KnowledgeFeedback>(new CommandDefinition(@"
        SELECT KnowledgeId, PersonId, Rating
        FROM dbo.KnowledgeFeedback
        WHERE KnowledgeId = @KnowledgeId AND PersonId = @PersonId",
                new
                {
                    KnowledgeId = articleId,
                    PersonId = personId
                },
                scope.Transaction,
                cancellationToken: cancellationToken,
                flags: CommandFlags.Buffered
            ));
        }

        public async Task InsertFeedbackAsync(KnowledgeFeedback feedback, CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(@"
        INSERT INTO dbo.KnowledgeFeedback (KnowledgeId, PersonId, Rating)
        VALUES (@KnowledgeId, @PersonId, @Rating)",
                feedback,
                scope.Transaction,
                cancellationToken: cancellationToken,
                flags: CommandFlags.Buffered
            ));
        }

        /// <summary>
        /// Changes only Rating; when no row exists for the (KnowledgeId, PersonId) pair nothing is
        /// updated and nothing is inserted.
        /// </summary>
        public async Task UpdateFeedbackAsync(KnowledgeFeedback feedback, CancellationToken cancellationToken)
        {
            Log.Trace("");

            using IConnectionScope scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(@"
        UPDATE dbo.KnowledgeFeedback
        SET Rating = @Rating
        WHERE KnowledgeId = @KnowledgeId AND PersonId = @PersonId",
                feedback,
                scope.Transaction,
                cancellationToken: cancellationToken,
                flags: CommandFlags.Buffered
            ));
        }

        /// <summary>
        /// Deletes every person's rating for the article, which clears all feedback statistics kept
        /// for it.
        /// </summary>
        public async Task ResetStatisticsAsync(int articleId, CancellationToken cancellationToken)
        {
            Log.Trace("{ArticleId}", articleId);

            using IConnectionScope scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                @"DELETE FROM dbo.KnowledgeFeedback WHERE KnowledgeId = @KnowledgeId",
                new { KnowledgeId = articleId },
                scope.Transaction,
                cancellationToken: cancellationToken,
                flags: CommandFlags.Buffered
            ));
        }

        /// <summary>
        /// "top 1 1" yields a single 1 when the view has any row for the pair; Dapper maps it to
        /// true, and with no row QueryFirstOrDefault returns the default, false.
        /// </summary>
        public async Task<bool> CanReadAsync(int articleId, int? personId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{ArticleId} {PersonId}", articleId, personId);
            using IConnectionScope scope = dbContext.GetScope();

            return await scope.Connection
                .QueryFirstOrDefaultAsync<bool>(new CommandDefinition(
                    @"select top 1 1 from dbo.vKnowledgeRead where ArticleId = @articleId and PersonId = @personId",
                    new { personId, articleId },
                    scope.Transaction,
                    cancellationToken: cancellationToken,
                    flags: CommandFlags.Buffered));
        }

        /// <summary>
        /// Same lookup as GetArticle but limited to the four text columns; null when the id is
        /// unknown.
        /// </summary>
        public ArticleContentModel GetContent(int id)
        {
            Log.Trace("{Id}", id);
            using (IConnectionScope scope = dbContext.GetScope())
                return scope.Connection.QueryFirstOrDefault<ArticleContentModel>(@"SELECT sArticle, mArticle, mArticleAnnotation, HtmlArticle FROM tArticle WHERE iArticleId = @id", new { id }, scope.Transaction);
        }

        /// <summary>
        /// Inserts each chunk with its own Dapper.Contrib Insert in the shared scope; an empty
        /// sequence runs no statement.
        /// </summary>
        public void CreateArticleChunks(IEnumerable<ArticleChunk> articleChunks)
        {
            Log.Trace("");
            using IConnectionScope scope = dbContext.GetScope();
            foreach (ArticleChunk articleChunk in articleChunks)
            {
                scope.Connection.Insert(articleChunk, scope.Transaction);
            }
        }

        /// <summary>
        /// Deletes the article's chunks for all embedding models, not only the current one.
        /// </summary>
        public void DeleteArticleChunks(int articleId)
        {
            Log.Trace("{ArticleId}", articleId);
            using IConnectionScope scope = dbContext.GetScope();
            scope.Connection.Execute("DELETE FROM ArticleChunk WHERE ArticleId = @articleId", new { articleId }, scope.Transaction);
        }

        public (string title, string? annotation) GetArticleTitleAndAnnotation(int articleId)
        {
            Log.Trace("{ArticleId}", articleId);
            using var scope = dbContext.GetScope();
            // The value tuple is filled by column position, title first. When no row matches, the
            // default tuple comes back, so both elements are null.
            var result = scope.Connection.QueryFirstOrDefault<(string, string?)>(
                "SELECT sArticle AS title, mArticleAnnotation AS annotation FROM tArticle WHERE iArticleId = @articleId",
                new { articleId }, scope.Transaction);
            return result;
        }

        public async Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> filterArticleIds, CancellationToken cancellationToken)
        {
            Log.Trace("{PersonId}", personId);
            // Empty filter leaves the query unrestricted, so a null or empty id list means every
            // readable article is considered.
            string filter = "";
            // The ids are joined with commas into the argument of dbo.ftCommaListToTableIds and
            // its id column is joined to the article id; ids 3, 8 give '3,8'.
            if (filterArticleIds != null && filterArticleIds.Any())
                filter = $"INNER JOIN dbo.ftCommaListToTableIds('{string.Join(',', filterArticleIds)}') AS ids ON ids.id = a.iArticleId";

            // DISTINCT is needed because the read view can hold several rows for the same article
            // and person.
            string sql = $@"
SELECT DISTINCT a.iArticleId
FROM tArticle AS a
{filter}
INNER JOIN vKnowledgeRead r ON r.ArticleId = a.iArticleId AND r.PersonId = @personId
";
            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, new { personId }, scope.Transaction, cancellationToken: cancellationToken, flags: CommandFlags.Buffered));
        }

        public async Task<IEnumerable<ArticleChunk>> GetChunksToReindexAsync(int prevModelId, int newModelId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PrevModelId} {NewModelId}", prevModelId, newModelId);
            // Anti-join: lists chunks stored under the previous model that have no row with the
            // same article and chunk id under the new model. For example, if article 7 has chunks
            // 0, 1 and 2 under model 1 and chunk 0 already exists under model 2, chunks 1 and 2
            // are returned.
            string sql = @"select c1.ArticleId, c1.ChunkId, c1.EmbeddingModelId, c1.Content
from ArticleChunk as c1
left join ArticleChunk as c2 on c1.ArticleId = c2.ArticleId
    and c1.ChunkId = c2.ChunkId
    and c2.EmbeddingModelId = @newModelId
where c1.EmbeddingModelId = @prevModelId
    and c2.ArticleId is null
order by c1.ArticleId, c1.ChunkId";

            using IConnectionScope scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<ArticleChunk>(new CommandDefinition(
                sql,
                new { prevModelId, newModelId },
                scope.Transaction,
                cancellationToken: cancellationToken,
                flags: CommandFlags.Buffered));
        }

        public async Task<int> CreateAsync(tArticle article, CancellationToken cancellationToken)
        {
            Log.Trace("{Article}", article);
            // The token is checked only here, because InsertAsync takes no token.
            cancellationToken.ThrowIfCancellationRequested();
            using IConnectionScope scope = dbContext.GetScope();
            // Dapper.Contrib InsertAsync returns the identity value of the new row, which becomes
            // the article id.
            return await scope.Connection.InsertAsync(article, scope.Transaction);
        }

        public async Task AssignArticleToServicesAsync(int articleId, IEnumerable<int> serviceIds, CancellationToken cancellationToken)
        {
            Log.Trace("{ArticleId} {ServiceIds}", articleId, serviceIds);
            // A null or empty list skips the database entirely.
            if (serviceIds != null && serviceIds.Any())
            {
                // All links go into a single multi-row INSERT. For article 5 and services 2 and 3
                // this builds "insert into ArticleHdSection (ArticleId, SectionId) values (5,2),
                // (5,3)".
                System.Text.StringBuilder sb = new System.Text.StringBuilder($"insert into ArticleHdSection (ArticleId, SectionId) values ");
                for (int i = 0; i < serviceIds.Count(); i++)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append($"({articleId},{serviceIds.ElementAt(i)})");
                }
                using IConnectionScope scope = dbContext.GetScope();
                await scope.Connection.ExecuteAsync(new CommandDefinition(sb.ToString(), null, scope.Transaction, cancellationToken: cancellationToken, flags: CommandFlags.Buffered));
            }
        }
    }
}
