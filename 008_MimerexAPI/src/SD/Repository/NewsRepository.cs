/*
 * Reads and writes news items and their per-locale translations, attached documents, text chunks
 * and the help desk sections a news item targets, all through Dapper against SQL Server. Each
 * method opens its own scope from the injected context, runs its SQL on that scope's connection
 * and transaction, and disposes the scope when it returns. Section lookups feed the email queries:
 * GetSectionIds yields ids, falling back to every live section, and the two email methods expand
 * those ids into distinct recipient addresses. Chunk methods support re-embedding: old chunks are
 * deleted, new ones inserted, and GetChunksToReindexAsync lists chunks still missing under a newer
 * embedding model.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Translations;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using AngleSharp.Text;
using Dapper;
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Repository
{
    using News = Mimerex.API.Common.Model.Database.News;
    internal class NewsRepository : RepositoryBase, INewsRepository
    {
        public NewsRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }

        public News Get(int newsId)
        {
            Log.Trace("{NewsId}", newsId);

            using var scope = dbContext.GetScope();

            return scope.Connection.QueryFirstOrDefault<News>(@"
                    SELECT * 
                    FROM News
                    WHERE id = @newsId",
                new { newsId },
                scope.Transaction);
        }

        public NewsTranslationModel GetWithLocalization(int newsId, int localeId, bool isTranslationActivated)
        {
            Log.Trace("{NewsId} {LocaleId} {IsTranslationActivated}", newsId, localeId, isTranslationActivated);

            using var scope = dbContext.GetScope();

            return scope.Connection.QueryFirstOrDefault<NewsTranslationModel>(@"
                    SELECT
	                    CASE
		                    WHEN @isTranslationActivated = 1 THEN COALESCE(nloc.[Subject], n.[Subject])
		                    ELSE n.[Subject]
	                    END AS [Subject],
	                    CASE
		                    WHEN @isTranslationActivated = 1 THEN COALESCE(nloc.[Text], n.[Text])
		                    ELSE n.[Text]
	                    END AS [Text],
	                    CASE
		                    WHEN @isTranslationActivated = 1 THEN COALESCE(nloc.[HtmlText], n.[HtmlText])
		                    ELSE n.[HtmlText]
	                    END AS [HtmlText],
	                    CASE
		                    WHEN @isTranslationActivated = 1 AND nloc.[LocaleId] IS NOT NULL THEN nloc.[LocaleId]
		                    ELSE n.[LocaleId]
	                    END AS [LocaleId],
                        CASE
		                    WHEN @isTranslationActivated = 1 AND nloc.NewsId IS NOT NULL THEN 1
		                    ELSE 0
	                    END AS [IsAutomaticallyTranslated]
                    FROM News n
                    LEFT JOIN NewsLoc nloc ON nloc.NewsId = n.id AND nloc.LocaleId = @localeId AND n.LocaleId != @localeId
                    WHERE n.id = @newsId",
            new { newsId, localeId, isTranslationActivated },
            scope.Transaction);
        }

        /// <summary>
        /// Groups participant emails by the locale of the person owning each address, using
        /// dbLocaleId when no tPerson row matches or its locale is NULL. Example: a has locale 3, b
        /// has no person row, dbLocaleId 1 gives {3: [a], 1: [b]}. A new scope and query run per
        /// email, and an address listed twice is added twice.
        /// </summary>
        public Dictionary<int, List<string>> GetParticipantsEmailLocale(List<string> participants, int dbLocaleId)
        {
            Log.Trace("{DbLocaleId}", dbLocaleId);

            var res = new Dictionary<int, List<string>>();

            foreach (var email in participants)
            {
                using var scope = dbContext.GetScope();

                int? localeId = scope.Connection.QueryFirstOrDefault<int?>(@"SELECT [iPersonLocaleId]
                            FROM tPerson p
                            WHERE [sPersonEmail] = @email", new { email }, scope.Transaction);

                // If several tPerson rows share an email, QueryFirstOrDefault takes the first one
                // returned.
                int id = localeId is null ? dbLocaleId : localeId.Value;

                //pokud existuje
                if (res.TryGetValue(id, out var list))
                {
                    list.Add(email);
                }
                else
                {
                    res[id] = [email];
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the documents linked to the news ordered by name. The temp table is dropped
        /// first if it exists so a second call on the same connection does not fail on create.
        /// Buffering loads every row before the scope is disposed.
        /// </summary>
        public IEnumerable<tDocument> GetDocuments(int newsId)
        {
            Log.Trace("{NewsId}", newsId);

            using var scope = dbContext.GetScope();

            return scope.Connection.Query<tDocument>(@"
                    if object_id('tempdb..#gt') is not null
	                    drop table #gt

                    create table #gt (iDocumentId int primary key)
                    insert #gt (iDocumentId)
                    SELECT iDocumentId
                    FROM tDocument
                    WHERE NewsId = @newsId

                    SELECT *
                    FROM tDocument T
                    JOIN #gt ON #gt.iDocumentId = T.iDocumentId
                    ORDER BY T.sDocument",
                new { newsId },
                scope.Transaction,
                true);
        }

        /// <summary>
        /// Returns the sections a news item targets, ignoring NULL section rows, or every
        /// non-removed section when none are left.
        /// </summary>
        public IEnumerable<int> GetSectionIds(int newsId)
        {
            Log.Trace("{NewsId}", newsId);

            IEnumerable<int> result = [];

            using var scope = dbContext.GetScope();

            result = scope.Connection.Query<int>(@"
                    SELECT HdSectionId 
                    FROM NewsHdSection
                    WHERE NewsId = @newsId
				    AND HdSectionId IS NOT NULL",
                new { newsId },
                scope.Transaction,
                true);

            // pokud neni asociovana zadna sekce, musim provest pruscikem na vsechny support groupy
            if (!result.Any())
            {
                result = GetAllSectionIds();
            }

            // ToList materializes the buffered result so callers can enumerate it more than once.
            return result.ToList();
        }

        /// <summary>
        /// Section ids whose removal date is NULL, buffered so the rows are read before the scope
        /// closes.
        /// </summary>
        private IEnumerable<int> GetAllSectionIds()
        {
            Log.Trace("");
            var result = Enumerable.Empty<int>();

            using var scope = dbContext.GetScope();

            result = scope.Connection.Query<int>(@"
                    SELECT iHdSectionId 
                    FROM tHdSection 
                    WHERE dHdSectionRemoved IS NULL",
                transaction: scope.Transaction,
                buffered: true);

            return result;
        }

        /// <summary>
        /// Returns distinct emails of people with SLA access to any given section. The ids are
        /// ints, so joining them gives a plain list such as "4,9". An empty input returns early,
        /// because the IN clause would otherwise be empty and invalid SQL. The WHERE conditions on
        /// p drop access rows with no matching person.
        /// </summary>
        public IEnumerable<string> GetSectionRequesterEmails(IEnumerable<int> sections)
        {
            Log.Trace("");

            var result = new List<string>();

            // nemohu volat query, protoze nemuzu parametrizovat do IN (subselect) -> provedu na jedne radce na rovinu sql
            if (!sections.Any())
            {
                return result;
            }

            using var scope = dbContext.GetScope();

            return scope.Connection.Query<string>(@$"
                    select distinct p.sPersonEmail 
                    from vSlaAccess vsa
                    left join tPerson p on p.iPersonId = vsa.liSlaAccessPersonId
                    where vsa.liSlaAccessHdSectionId in ({string.Join(",", sections.ToArray())})
                    and p.dPersonRemoved is null 
                    and p.bPersonAccountDisabled = 0 
                    and p.bHidden = 0 
                    and p.PersonBehaviorId = 1 
                    and p.sPersonEmail is not null",
                transaction: scope.Transaction,
                buffered: true);
        }

        /// <summary>
        /// Same person filters and early return as GetSectionRequesterEmails, but recipients are
        /// the managers, operators and solvers of the sections. UNION ALL keeps duplicates and
        /// DISTINCT on the email removes them.
        /// </summary>
        public IEnumerable<string> GetSectionTeamEmails(IEnumerable<int> sections)
        {
            Log.Trace("");

            var result = new List<string>();

            // nemohu volat query, protoze nemuzu parametrizovat do IN (subselect) -> provedu na jedne radce na rovinu sql
            if (!sections.Any())
            {
                return result;
            }

            using var scope = dbContext.GetScope();

            return scope.Connection.Query<string>(@$"
                    select distinct p.sPersonEmail
	                    from (
	                    select PersonId as PersonId
	                    from HdSectionManager
	                    where HdSectionId in ({string.Join(",", sections.ToArray())})
	                    union all
	                    select PersonId as PersonId
	                    from vHdSectionOperator
	                    where HdSectionId in ({string.Join(",", sections.ToArray())})
	                    union all
	                    select PersonId as PersonId
	                    from HdSectionSolver
	                    where HdSectionId in ({string.Join(",", sections.ToArray())})) st
                    left join tPerson p on  p.iPersonId = st.PersonId
                    where p.dPersonRemoved is null and p.bPersonAccountDisabled = 0 and p.bHidden = 0 and p.PersonBehaviorId = 1 and p.sPersonEmail is not null",
                transaction: scope.Transaction,
                buffered: true);
        }

        /// <summary>
        /// Loads only the translatable columns, aliasing id to NewsId so the result can be passed
        /// straight to CreateTranslation.
        /// </summary>
        public NewsModel GetLocalizationColumns(int id)
        {
            Log.Trace("{Id}", id);

            using var scope = dbContext.GetScope();

            return scope.Connection.QueryFirstOrDefault<NewsModel>(@"SELECT id as NewsId, Subject, Text, HtmlText, LocaleId FROM News WHERE id = @newsId",
                    new { newsId = id },
                    scope.Transaction);
        }

        /// <summary>
        /// Translation create, update
        /// </summary>
        public void CreateTranslation(NewsModel model, int localeId)
        {
            // Upsert keyed on (NewsId, localeId): an existing NewsLoc row is overwritten,
            // otherwise one is inserted. The locale comes from the parameter; the model's own
            // LocaleId is not used.
            Log.Trace("{Model} {LocaleId}", model, localeId);

            using var scope = dbContext.GetScope();
            scope.Connection.Execute(@"
                IF EXISTS (SELECT 1 FROM NewsLoc WHERE NewsId = @newsId AND LocaleId = @localeId)
                BEGIN
	                UPDATE NewsLoc SET [Subject] = @subject, [Text] = @text, [HtmlText] = @htmlText WHERE NewsId = @newsId AND LocaleId = @localeId
                END

                ELSE
	
                BEGIN
	                INSERT INTO NewsLoc (NewsId, LocaleId, [Subject], [Text], [HtmlText]) VALUES (@newsId, @localeId, @subject, @text, @htmlText)
                END
                ",
                new { model.NewsId, localeId, model.Subject, model.Text, model.HtmlText },
                scope.Transaction);
        }

        /// <summary>
        /// Removes the rows for every locale of the news; the News row itself is untouched.
        /// </summary>
        public void DeleteAllTranslations(int newsId)
        {
            Log.Trace("{NewsId}", newsId);

            using var scope = dbContext.GetScope();
            scope.Connection.Execute(@"DELETE FROM NewsLoc WHERE [NewsId] = @id",
                new { id = newsId },
                scope.Transaction);
        }

        /// <summary>
        /// Returns null when no translation exists for that news and locale pair.
        /// </summary>
        public NewsLoc GetNewsLoc(int newsId, int localeId)
        {
            using var scope = dbContext.GetScope();

            return scope.Connection.QueryFirstOrDefault<NewsLoc>(
                 @"SELECT * FROM NewsLoc WHERE NewsId = @newsId AND LocaleId = @localeId",
                new { newsId, localeId },
                scope.Transaction);
        }

        public void DeleteNewsChunks(int newsId)
        {
            Log.Trace("{NewsId}", newsId);

            using var scope = dbContext.GetScope();
            scope.Connection.Execute(@"delete from NewsChunk where NewsId = @newsId",
                new { newsId },
                scope.Transaction);
        }

        /// <summary>
        /// Inserts one row per chunk through Dapper.Contrib within a single scope; an empty
        /// sequence inserts nothing.
        /// </summary>
        public void CreateNewsChunks(IEnumerable<NewsChunk> newsChunks)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();
            foreach (var itemChunk in newsChunks)
            {
                scope.Connection.Insert(itemChunk, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns at most five ids of news the person may see, with no ORDER BY, so which five is
        /// not fixed. A NewsHdSection row with a NULL section marks the news as global: it is
        /// visible when ShowToRequesters is set and the person has any requester section, or when
        /// the person is an agent in any section. Otherwise one of the news' sections must be among
        /// the person's requester sections with ShowToRequesters set, or among the person's agent
        /// sections. News with no NewsHdSection rows never match. Removed sections count for
        /// neither role.
        /// </summary>
        public async Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int>? filterNewsIds, CancellationToken cancellationToken)
        {
            Log.Trace("{PersonId}", personId);

            string pomFilter = "";

            // A null or empty filter adds no join, so every news row is considered.
            if (filterNewsIds != null && filterNewsIds.Any())
            {
                pomFilter = "INNER JOIN dbo.ftCommaListToTableIds('" + string.Join(',', filterNewsIds) + "') AS f ON f.id = N.id";
            }

            string sql =
                $@"
;WITH SectionRoles AS (
    SELECT HdSectionId AS iHdSectionId, PersonId FROM HdSectionSolver
    UNION
    SELECT HdSectionId AS iHdSectionId, PersonId FROM vHdSectionOperator
    UNION
    SELECT HdSectionId AS iHdSectionId, PersonId FROM HdSectionManager
    UNION
    SELECT SectionId AS iHdSectionId, PersonId FROM vHdSectionExceptionalSolver
),
PersonRequesterSections AS (
    SELECT iHdSectionId
    FROM vSlaAccess
    LEFT JOIN tHdSection HDS ON HDS.iHdSectionId = liSlaAccessHdSectionId
    WHERE HDS.dHdSectionRemoved IS NULL AND liSlaAccessPersonId = @personId
),
PersonAgentSections AS (
    SELECT SR.iHdSectionId
    FROM SectionRoles SR
    LEFT JOIN tHdSection HDS ON HDS.iHdSectionId = SR.iHdSectionId
    WHERE HDS.dHdSectionRemoved IS NULL AND SR.PersonId = @personId
)
SELECT DISTINCT TOP(5)
    N.id AS EntityId
FROM News AS N
{pomFilter}
WHERE 
    (
        CASE
            WHEN EXISTS (SELECT 1 FROM NewsHdSection WHERE NewsId = N.id AND HdSectionId IS NULL) THEN
                CASE
                    WHEN N.ShowToRequesters = 1 AND EXISTS (
                        SELECT 1 FROM PersonRequesterSections
                    ) THEN 1
                    WHEN EXISTS (SELECT 1 FROM PersonAgentSections) THEN 1
                    ELSE 0
                END
            ELSE
                CASE
                    WHEN N.ShowToRequesters = 1 AND EXISTS (
                        SELECT 1 FROM NewsHdSection WHERE NewsId = N.id AND HdSectionId IN (SELECT iHdSectionId FROM PersonRequesterSections)
                    ) THEN 1
                    WHEN EXISTS (
                        SELECT 1 FROM NewsHdSection WHERE NewsId = N.id AND HdSectionId IN (SELECT iHdSectionId FROM PersonAgentSections)
                    ) THEN 1
                    ELSE 0
                END
        END
    ) = 1
";
            using var scope = dbContext.GetScope();

            return await scope.Connection.QueryAsync<int>(
                new CommandDefinition(
                    sql,
                    new { personId },
                    scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Anti-join listing chunks stored under prevModelId that have no row with the same NewsId
        /// and ChunkId under newModelId. Example: news 7 has chunks 1 and 2 under model 1 and only
        /// chunk 1 under model 2, so only chunk 2 is returned. Results are ordered by news, then
        /// chunk.
        /// </summary>
        public async Task<IEnumerable<NewsChunk>> GetChunksToReindexAsync(int prevModelId, int newModelId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PrevModelId} {NewModelId}", prevModelId, newModelId);

            const string sqlCommand = @$"select c1.NewsId, c1.ChunkId, c1.EmbeddingModelId, c1.Content
from NewsChunk as c1
left join NewsChunk as c2 on c1.NewsId = c2.NewsId
    and c1.ChunkId = c2.ChunkId
    and c2.EmbeddingModelId = @newModelId
where c1.EmbeddingModelId = @prevModelId
    and c2.NewsId is null
order by c1.NewsId, c1.ChunkId";

            using var scope = dbContext.GetScope();

            return await scope.Connection.QueryAsync<NewsChunk>(
                new CommandDefinition(
                    sqlCommand,
                    new { prevModelId, newModelId },
                    scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Asks the stored procedure for every news id the user may read in the given tenant,
        /// including inactive news, then checks whether id is among them.
        /// </summary>
        public bool CanUserRead(int id, int? providerId, int userId)
        {
            Log.Trace("{Id} {ProviderId} {UserId}", id, providerId, userId);

            using var scope = dbContext.GetScope();

            const int includeNotActive = 1;
            var ids = scope.Connection.Query<int>(@"EXEC Internal.spNewsForPerson @personId, @currentTenantId, @includeNotActive", new { personId = userId, id, currentTenantId = providerId, includeNotActive },
                scope.Transaction,
                buffered: true);

            return ids.Contains(id);
        }
    }
}
