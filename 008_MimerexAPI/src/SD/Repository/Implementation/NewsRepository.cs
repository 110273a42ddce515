/*
 * Reads and writes news data in SQL Server through Dapper. This covers the news rows, their
 * per-locale translations in NewsLoc, attached documents, the sections a news item is linked to,
 * the e-mail addresses of people tied to those sections, and the NewsChunk rows kept per embedding
 * model. Every method opens its own scope from dbContext.GetScope and passes the scope's
 * transaction to each command, so statements join whatever transaction that scope carries.
 * GetSectionIds returns ids in the shape that GetSectionRequesterEmails and GetSectionTeamEmails
 * take. DeleteNewsChunks followed by CreateNewsChunks replaces a news item's chunks.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Translations;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.SD.Repository.Interface;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Repository.Implementation;

internal class NewsRepository : RepositoryBase, INewsRepository
{
    public NewsRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Returns the whole News row for the id, or null when no row matches, because
    /// QueryFirstOrDefault yields the default for a missing row.
    /// </summary>
    public News Get(int newsId)
    {
        Log.Trace("{NewsId}", newsId);
        using (var connScope = dbContext.GetScope())
        {
            var model = connScope.Connection.QueryFirstOrDefault<News>(@"
                    SELECT * 
                    FROM News
                    WHERE id = @newsId", new
            {
                newsId
            }, connScope.Transaction);
            return model;
        }
    }

    /// <summary>
    /// Returns the subject, text and HTML of a news item in the requested locale when translation
    /// is switched on, falling back column by column to the original through COALESCE. The NewsLoc
    /// join only matches when the item's own locale differs from localeId, so asking for the
    /// original locale always gives the original text and IsAutomaticallyTranslated 0. Example: an
    /// item in locale 1, localeId 2, a NewsLoc row for locale 2 and the flag true give the
    /// translated columns, LocaleId 2 and flag 1. With the flag false the same call gives the
    /// original text, LocaleId 1 and 0.
    /// </summary>
    public NewsTranslationModel GetWithLocalization(int newsId, int localeId, bool isTranslationActivated)
    {
        Log.Trace("{NewsId} {LocaleId} {IsTranslationActivated}", newsId, localeId, isTranslationActivated);
        using (var connScope = dbContext.GetScope())
        {
            var model = connScope.Connection.QueryFirstOrDefault<NewsTranslationModel>(@"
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
                    WHERE n.id = @newsId", new
            {
                newsId,
                localeId,
                isTranslationActivated
            }, connScope.Transaction);
            return model;
        }
    }

    /// <summary>
    /// Groups the given addresses by the locale stored on the matching tPerson row, running one
    /// query per address. An address with no person row, or whose person has a null locale, goes
    /// under dbLocaleId, because both cases read back as a null int?. Example: a@x with locale 2
    /// and an unknown b@x with dbLocaleId 1 give {2: [a@x], 1: [b@x]}. A duplicate address is added
    /// to its list twice.
    /// </summary>
    public Dictionary<int, List<string>> GetParticipantsEmailLocale(List<string> participants, int dbLocaleId)
    {
        Log.Trace("{DbLocaleId}", dbLocaleId);
        var output = new Dictionary<int, List<string>>();
        foreach (var email in participants)
        {
            using (var connScope = dbContext.GetScope())
            {
                var personLocaleId = connScope.Connection.QueryFirstOrDefault<int?>(
                    @"SELECT [iPersonLocaleId]
                            FROM tPerson p
                            WHERE [sPersonEmail] = @email", new
                    {
                        email
                    }, connScope.Transaction);

                var personLocaleIdValue = personLocaleId.HasValue ? personLocaleId.Value : dbLocaleId;

                if (output.TryGetValue(personLocaleIdValue, out var value))
                {
                    value.Add(email);
                    continue;
                }

                output[personLocaleIdValue] = [email];
            }
        }

        return output;
    }

    /// <summary>
    /// Returns the tDocument rows attached to the news item, sorted by sDocument, by first copying
    /// the matching ids into the temp table #gt and then joining back on them.
    /// </summary>
    public IEnumerable<tDocument> GetDocuments(int newsId)
    {
        Log.Trace("{NewsId}", newsId);
        using (var connScope = dbContext.GetScope())
        {
            // Temp tables live for the database session, so a #gt left by an earlier batch on the
            // same connection would make create table fail; that is why it is dropped first.
            var model = connScope.Connection.Query<tDocument>(@"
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
                    ORDER BY T.sDocument", new
            {
                newsId
            }, connScope.Transaction, true);
            return model;
        }
    }

    /// <summary>
    /// Returns the non-null section ids linked to the news item. When there are none, it returns
    /// every section whose dHdSectionRemoved is null, so an item without section links is treated
    /// as covering all live sections. ToList materialises the result before the scope is disposed.
    /// </summary>
    public IEnumerable<int> GetSectionIds(int newsId)
    {
        Log.Trace("{NewsId}", newsId);
        var output = Enumerable.Empty<int>();
        using (var connScope = dbContext.GetScope())
        {
            output = connScope.Connection.Query<int>(@"
                    SELECT HdSectionId 
                    FROM NewsHdSection
                    WHERE NewsId = @newsId
				    AND HdSectionId IS NOT NULL", new
            {
                newsId
            }, connScope.Transaction, true);

            if (!output.Any())
            {
                output = GetAllSectionIds();
            }

            return output.ToList();
        }
    }

    /// <summary>
    /// Returns the ids of all sections not marked as removed, buffered so the rows are read before
    /// the scope closes.
    /// </summary>
    private IEnumerable<int> GetAllSectionIds()
    {
        Log.Trace("");
        using (var connScope = dbContext.GetScope())
        {
            var result = connScope.Connection.Query<int>(@"
                    SELECT iHdSectionId 
                    FROM tHdSection 
                    WHERE dHdSectionRemoved IS NULL", transaction: connScope.Transaction, buffered: true);

            return result;
        }
    }

    /// <summary>
    /// Returns the distinct addresses of people with SLA access to any of the given sections who
    /// are not removed, disabled or hidden, have PersonBehaviorId 1 and have an address. Because
    /// the where clause tests columns of p, access rows with no matching person are dropped.
    /// </summary>
    public IEnumerable<string> GetSectionRequesterEmails(IEnumerable<int> sections)
    {
        Log.Trace("");

        var output = new List<string>();

        // An empty IN list is a syntax error in SQL Server, so no sections means no query and an
        // empty result.
        if (!sections.Any())
        {
            return output;
        }

        using (var connScope = dbContext.GetScope())
        {
            // The integer ids are written straight into the IN list; sections 4 and 9 give in
            // (4,9).
            var model = connScope.Connection.Query<string>(
                $@"
                    select distinct p.sPersonEmail 
                    from vSlaAccess vsa
                    left join tPerson p on p.iPersonId = vsa.liSlaAccessPersonId
                    where vsa.liSlaAccessHdSectionId in ({string.Join(",", sections.ToArray())})
                    and p.dPersonRemoved is null 
                    and p.bPersonAccountDisabled = 0 
                    and p.bHidden = 0 
                    and p.PersonBehaviorId = 1 
                    and p.sPersonEmail is not null",
                    transaction: connScope.Transaction,
                    buffered: true);
            return model;
        }
    }

    /// <summary>
    /// Returns the distinct addresses of the managers, operators and solvers of the given sections,
    /// with the same person filters as GetSectionRequesterEmails. The union all keeps a person once
    /// per role, and select distinct collapses the repeats.
    /// </summary>
    public IEnumerable<string> GetSectionTeamEmails(IEnumerable<int> sections)
    {
        Log.Trace("");

        var output = new List<string>();

        if (!sections.Any())
        {
            return output;
        }

        using (var connScope = dbContext.GetScope())
        {
            var model = connScope.Connection.Query<string>($@"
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
                    transaction: connScope.Transaction,
                    buffered: true);
            return model;
        }
    }

    /// <summary>
    /// Loads only the columns a translation needs, mapping id onto NewsId; returns null when the id
    /// is unknown.
    /// </summary>
    public NewsModel GetLocalizationColumns(int id)
    {
        Log.Trace("{Id}", id);
        using (var connScope = dbContext.GetScope())
        {
            var model = connScope.Connection.QueryFirstOrDefault<NewsModel>(
                @"SELECT id as NewsId, Subject, Text, HtmlText, LocaleId FROM News WHERE id = @newsId",
                new
                {
                    newsId = id
                },
                transaction: connScope.Transaction);
            return model;
        }
    }

    /// <summary>
    /// Stores the model's subject, text and HTML as the translation for localeId. It updates the
    /// NewsLoc row for that news item and locale if one exists and inserts it otherwise, so
    /// repeated calls overwrite the row rather than add new ones.
    /// </summary>
    public void CreateTranslation(NewsModel model, int localeId)
    {
        Log.Trace("{Model} {LocaleId}", model, localeId);
        using (var connScope = dbContext.GetScope())
        {
            connScope.Connection.Execute(@"
                IF EXISTS (SELECT 1 FROM NewsLoc WHERE NewsId = @newsId AND LocaleId = @localeId)
                BEGIN
	                UPDATE NewsLoc SET [Subject] = @subject, [Text] = @text, [HtmlText] = @htmlText WHERE NewsId = @newsId AND LocaleId = @localeId
                END

                ELSE
	
                BEGIN
	                INSERT INTO NewsLoc (NewsId, LocaleId, [Subject], [Text], [HtmlText]) VALUES (@newsId, @localeId, @subject, @text, @htmlText)
                END
                ", new
            {
                newsId = model.NewsId,
                localeId,
                subject = model.Subject,
                text = model.Text,
                htmlText = model.HtmlText
            },
            transaction: connScope.Transaction);
        }
    }

    /// <summary>
    /// Removes every NewsLoc translation of the news item, across all locales.
    /// </summary>
    public void DeleteAllTranslations(int newsId)
    {
        Log.Trace("{NewsId}", newsId);
        using (var connScope = dbContext.GetScope())
        {
            connScope.Connection.Execute("DELETE FROM NewsLoc WHERE [NewsId] = @id", new
            {
                id = newsId
            },
            transaction: connScope.Transaction);
        }
    }

    /// <summary>
    /// Returns the stored translation for one news item and locale, or null when none exists.
    /// </summary>
    public NewsLoc GetNewsLoc(int newsId, int localeId)
    {
        using (var connScope = dbContext.GetScope())
        {
            var model = connScope.Connection.QueryFirstOrDefault<NewsLoc>("SELECT * FROM NewsLoc WHERE NewsId = @newsId AND LocaleId = @localeId",
                new
                {
                    newsId,
                    localeId
                }, connScope.Transaction);
            return model;
        }
    }

    /// <summary>
    /// Removes all NewsChunk rows of the news item, whatever their embedding model.
    /// </summary>
    public void DeleteNewsChunks(int newsId)
    {
        Log.Trace("{NewsId}", newsId);
        using (var connScope = dbContext.GetScope())
        {
            connScope.Connection.Execute("delete from NewsChunk where NewsId = @newsId",
            new
            {
                newsId
            },
            connScope.Transaction);
        }
    }

    /// <summary>
    /// Inserts each chunk with its own Dapper.Contrib statement, all inside this one scope and its
    /// transaction; an empty sequence inserts nothing.
    /// </summary>
    public void CreateNewsChunks(IEnumerable<NewsChunk> newsChunks)
    {
        Log.Trace("");
        using (var connScope = dbContext.GetScope())
        {
            foreach (var chunk in newsChunks)
            {
                connScope.Connection.Insert(chunk, connScope.Transaction);
            }
        }
    }

    /// <summary>
    /// Returns at most five ids of news items the person may see, optionally limited to
    /// filterNewsIds. A person counts as a requester of sections they have SLA access to, and as an
    /// agent of sections where they are a solver, operator, manager or exceptional solver; removed
    /// sections are ignored in both cases. An item with a section link whose HdSectionId is null is
    /// shown to any agent, and to any requester when ShowToRequesters is 1. Otherwise the person
    /// must hold the matching role in one of the item's linked sections.
    /// </summary>
    public async Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> filterNewsIds, CancellationToken cancellationToken)
    {
        Log.Trace("{PersonId}", personId);

        string filterSql = "";
        // A null or empty filter means no restriction. Otherwise the ids are comma-joined, so [3,
        // 7] becomes '3,7', handed to dbo.ftCommaListToTableIds, and the function's rows are
        // joined on N.id.
        if (filterNewsIds is not null && filterNewsIds.Any())
        {
            filterSql = "INNER JOIN dbo.ftCommaListToTableIds('" + String.Join(',', filterNewsIds) + "') AS f ON f.id = N.id";
        }

        var sql = $@"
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
{filterSql}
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

       

        using var connScope = dbContext.GetScope();
        return await connScope.Connection.QueryAsync<int>(new CommandDefinition(sql, new { personId }, connScope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Finds chunks embedded under prevModelId that have no row with the same NewsId and ChunkId
    /// under newModelId, ordered by news and chunk. Example: chunks (5,1) and (5,2) under model 1,
    /// with only (5,1) under model 2, give (5,2) for prevModelId 1 and newModelId 2.
    /// </summary>
    public async Task<IEnumerable<NewsChunk>?> GetChunksToReindexAsync(int prevModelId, int newModelId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{PrevModelId} {NewModelId}", prevModelId, newModelId);

        const string SQL = """
            select c1.NewsId, c1.ChunkId, c1.EmbeddingModelId, c1.Content
            from NewsChunk as c1
            left join NewsChunk as c2 on c1.NewsId = c2.NewsId
                and c1.ChunkId = c2.ChunkId
                and c2.EmbeddingModelId = @newModelId
            where c1.EmbeddingModelId = @prevModelId
                and c2.NewsId is null
            order by c1.NewsId, c1.ChunkId
            """;
        using var connScope = dbContext.GetScope();

        return await connScope.Connection.QueryAsync<NewsChunk>(new CommandDefinition(SQL, new { prevModelId, newModelId }, connScope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Runs Internal.spNewsForPerson for the user and tenant with inactive news included, then
    /// reports whether the requested id is among the ids it returns; the result is fully buffered
    /// before Contains checks it.
    /// </summary>
    public bool CanUserRead(int id, int? providerId, int userId)
    {
        Log.Trace("{Id} {ProviderId} {UserId}", id, providerId, userId);
        using (var connScope = dbContext.GetScope())
        {
            const int INCLUDE_NOT_ACTIVE = 1;

            var existsId = connScope.Connection.Query<int>("EXEC Internal.spNewsForPerson @personId, @currentTenantId, @includeNotActive",
                new
                {
                    personId = userId,
                    id,
                    currentTenantId = providerId,
                    includeNotActive = INCLUDE_NOT_ACTIVE
                }, connScope.Transaction, buffered: true)
                .Contains(id);

            return existsId;
        }
    }
}
