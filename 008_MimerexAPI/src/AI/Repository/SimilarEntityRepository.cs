/*
 * Finds records similar to an embedding vector or to a list of external search results, and turns
 * them into tiles or id/similarity pairs for tickets, services, knowledge articles, news and
 * objects. Vector overloads compute cosine distance in the database with VECTOR_DISTANCE and keep
 * rows under a distance bound derived from a similarity percentage. Search-result overloads first
 * write the found ids and scores into a #similarEntities temporary table, then join that table to
 * the domain tables. The public ticket methods supply only their filter SQL and delegate to two
 * shared builders, which rely on GetDistanceSql and GetSimilarityTempTableSql. Thresholds, weights
 * and counts come from assistant settings, loaded lazily once per instance, and every public
 * method opens a connection scope from the database context and passes that scope's transaction to
 * each Dapper call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Utils;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Mappers;
using Mimerex.Context.DB;
using Dapper;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AI.Repository.Interfaces;

namespace Mimerex.API.AI.Repository;

/// <summary>
/// The database context goes to RepositoryBase and is also used directly to open connection scopes.
/// </summary>
internal class SimilarEntityRepository(
	IDbContext dbContext,
	IAssistantSettingsRepository settingsRepository)
	: RepositoryBase(dbContext), ISimilarEntityRepository
{
	private readonly IAssistantSettingsRepository _settingsRepository = settingsRepository;

	/// <summary>
	/// Caps similar-ticket lists and service tiles built from search results. Major incidents use a
	/// cap of 1, and recent incidents use a cap derived from settings.
	/// </summary>
	private const int MaxTicketCount = 5;

	private AssistantSettings? _settings;

	/// <summary>
	/// Read from the settings repository on first access and cached in _settings. Later changes to
	/// the stored settings are not seen by this instance.
	/// </summary>
	private AssistantSettings Settings => _settings ??= _settingsRepository.Get();

	public async Task<List<TicketTile>> GetTicketTiles(EntityVectors entityVectors, int personLocaleId, CancellationToken cancellationToken)
	{
		// Appended after FROM TicketEmbedding AS e. It joins the candidate ticket as t and
		// excludes the source ticket itself and removed tickets. It also keeps only tickets whose
		// section enables similar-ticket or solution search. GetTicketTilesByVectors binds @flag
		// to the vector kinds the source has, so a candidate needs at least one of them.
		string filterSql =
$@"
INNER JOIN tHdTicket AS t ON t.iHdTicketId = e.Id
INNER JOIN tHdSectionCust AS sc ON sc.liHdSectionId = t.liHdTicketHdSectionId
WHERE e.Id <> {entityVectors.Id}
    AND (e.PresentFlag & @flag) > 0
    AND t.dHdTicketRemoved IS NULL
    AND (sc.AssistantFindSimilarTickets = 1 OR sc.AssistantFindTicketsSolution = 1)";

		// No init SQL is needed here. The threshold is the configured similar-ticket similarity,
		// and at most MaxTicketCount tiles come back.
		return await GetTicketTilesByVectors(entityVectors, string.Empty, filterSql, personLocaleId, Settings.SimilarTickets.Similarity, MaxTicketCount, cancellationToken);
	}

	public async Task<List<TicketTile>> GetTicketTiles(IEnumerable<AzureAISearchResult> foundEntities, int personLocaleId, CancellationToken cancellationToken)
	{
		// Inserted after the builder's own join of tHdTicket as t, so it may refer to t. The
		// builder already drops removed tickets.
		string joinSql =
$@"
INNER JOIN tHdSectionCust AS sc ON sc.liHdSectionId = t.liHdTicketHdSectionId
    ";

		string whereCondition = "(sc.AssistantFindSimilarTickets = 1 OR sc.AssistantFindTicketsSolution = 1)";

		return await GetTicketTilesByIds(foundEntities, joinSql, whereCondition, personLocaleId, Settings.SimilarTickets.Similarity, MaxTicketCount, cancellationToken);
	}

	public async Task<List<TicketTile>> GetMajorIncidents(EntityVectors entityVectors, int personLocaleId, CancellationToken cancellationToken)
	{
		// Same shape as the similar-ticket filter, except that the candidate's SLA must be flagged
		// as a major incident instead of the section flags being checked.
		string filterSql =
$@"
INNER JOIN tHdTicket AS t ON t.iHdTicketId = e.Id
INNER JOIN tSlaCust as slac on slac.liSlaId = t.liHdTicketSlaId
WHERE e.Id <> {entityVectors.Id}
    AND (e.PresentFlag & @flag) > 0
    AND t.dHdTicketRemoved IS NULL
    AND slac.IsMajorIncident = 1";

		// With a 0 percent limit and a cap of 1, only the single most similar major incident is
		// returned.
		return await GetTicketTilesByVectors(entityVectors, string.Empty, filterSql, personLocaleId, similarityLimit: 0.0, 1, cancellationToken);
	}

	public async Task<List<TicketTile>> GetMajorIncidents(IEnumerable<AzureAISearchResult> foundEntities, int personLocaleId, CancellationToken cancellationToken)
	{
		string joinSql =
@"
INNER JOIN tSlaCust AS slac ON slac.liSlaId = t.liHdTicketSlaId
";

		string whereCondition = "slac.IsMajorIncident = 1";

		return await GetTicketTilesByIds(foundEntities, joinSql, whereCondition, personLocaleId, similarityLimit: 0.0, 1, cancellationToken);
	}

	public async Task<List<TicketTile>> GetRecentIncidents(EntityVectors entityVectors, int personLocaleId, CancellationToken cancellationToken)
	{
		// Declares @createdTime as the source ticket's creation time and @from as
		// RecentIncidentHours before it. GetTicketTilesByVectors places this text ahead of the
		// CTE, so the filter below can use both variables. Example: with 24 hours and a source
		// created at 10:00, candidates created from 10:00 the previous day up to 10:00 qualify.
		string initSql =
$@"
declare @createdTime datetime = (select dHdTicket from tHdTicket where iHdTicketId = {entityVectors.Id})
declare @from datetime = DATEADD(HOUR, -{Settings.MajorIncidentDetection.RecentIncidentHours}, @createdTime) 
";

		// Besides the time window, candidates must be non-removed tickets whose section's ticket
		// type matches the health impact condition in the join.
		string filterSql =
$@"
INNER JOIN tHdTicket AS t ON t.iHdTicketId = e.Id
INNER JOIN tHdSection as s on s.iHdSectionId = t.liHdTicketHdSectionId
INNER JOIN TicketType as tt on tt.id = s.TicketTypeId and tt.TicketTypeNodeHealthImpactId = 2 -- Incident 
WHERE e.Id <> {entityVectors.Id}
    AND (e.PresentFlag & @flag) > 0
    AND t.dHdTicketRemoved IS NULL
    AND (t.dHdTicket between @from and @createdTime)";

		// The cap is one more than the number of whole RecentIncidentScore steps in 100. Example:
		// a score of 30 gives (int)(100 / 30) + 1 = 3 + 1 = 4 tickets.
		int similarTickets = (int)(100.0 / Settings.MajorIncidentDetection.RecentIncidentScore) + 1;

		return await GetTicketTilesByVectors(entityVectors, initSql, filterSql, personLocaleId, Settings.MajorIncidentDetection.RecentIncidentSimilarity, similarTickets, cancellationToken);
	}

	public async Task<List<TicketTile>> GetRecentIncidents(IEnumerable<AzureAISearchResult> foundEntities, int ticketId, int personLocaleId, CancellationToken cancellationToken)
	{
		// The same window as the vector overload, from the source ticket's creation time.
		string initSql =
@"
declare @createdTime datetime = (select dHdTicket from tHdTicket where iHdTicketId = @ticketId)
declare @from datetime = DATEADD(HOUR, -@recentIncidentHours, @createdTime)
";
		string joinSql =
@"
INNER JOIN tHdSection as hs on hs.iHdSectionId = t.liHdTicketHdSectionId
INNER JOIN TicketType as tt on tt.id = hs.TicketTypeId and tt.TicketTypeNodeHealthImpactId = 2 -- Incident
";
		// Appended with AND after the builder's removed-ticket check.
		string whereCondition = "t.dHdTicket between @from and @createdTime";

		int similarTickets = (int)(100.0 / Settings.MajorIncidentDetection.RecentIncidentScore) + 1;

		return await GetTicketTilesByIds(foundEntities, joinSql, whereCondition, personLocaleId, Settings.MajorIncidentDetection.RecentIncidentSimilarity, similarTickets, cancellationToken, initSql, ticketId);
	}

	/// <summary>
	/// Ranks articles by their closest chunk. The CTE measures every chunk, limited to articles the
	/// person can read when personId is positive, and the outer query keeps the minimum distance
	/// per article. Example: chunks at distances 0.12 and 0.30 give the article a similarity of 100
	/// * (1 - 0.12) = 88.
	/// </summary>
	public async Task<List<KnowledgeTile>> GetKnowledgeArticles(
		float[] vector,
		int personId = 0,
		int count = 5,
		double? similarityPercent = null,
		CancellationToken cancellationToken = default)
	{
		string sql =
$@"
;WITH cte AS
(
    SELECT
        c.ArticleId,
        VECTOR_DISTANCE('cosine', c.ContentVector, @vector) AS Distance
    FROM ArticleChunk AS c
    {(personId > 0 ? "INNER JOIN vKnowledgeRead r ON r.ArticleId = c.ArticleId AND r.PersonId = @personId" : "")}
)
SELECT TOP(@count)
    a.iArticleId as Id,
    a.sArticle as [Name],
    a.mArticleAnnotation [Description],
    100 * (1 - MIN(cte.Distance)) AS Similarity
FROM cte
INNER JOIN tArticle AS a ON a.iArticleId = cte.ArticleId
WHERE cte.Distance < @maxDistance
GROUP BY a.iArticleId, a.sArticle, a.mArticleAnnotation
ORDER BY Similarity DESC, a.iArticleId
";

		// A null percentage falls back to the knowledge search similarity. Similarity.GetDistance
		// turns the percentage into the bound that is compared with cosine distance.
		similarityPercent ??= Settings.SimilarKnowledges.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return (await scope.Connection.QueryAsync<KnowledgeTile>(
			sql,
			new
			{
				vector,
				personId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken))
			.ToList();
	}

	/// <summary>
	/// Uses the search results' own scores instead of database distances. Results below the
	/// percentage are dropped while the temp table is built, and an empty list is returned when
	/// none remain. When personId is positive, the read-rights join is applied to the article.
	/// </summary>
	public async Task<List<KnowledgeTile>> GetKnowledgeArticles(
		IEnumerable<AzureAISearchResult> foundEntities,
		int personId = 0,
		int count = 5,
		double? similarityPercent = null,
		CancellationToken cancellationToken = default)
	{
		similarityPercent ??= Settings.SimilarKnowledges.SearchSimilarity;

		string tempTable = GetSimilarityTempTableSql(foundEntities, (double)similarityPercent);
		if (string.IsNullOrEmpty(tempTable))
		{
			return [];
		}

		string sql =
$@"
{tempTable}
SELECT TOP(@count)
    a.iArticleId as Id,
    a.sArticle as [Name],
    a.mArticleAnnotation [Description],
    se.Similarity
FROM #similarEntities AS se
INNER JOIN tArticle AS a ON a.iArticleId = se.Id
{(personId > 0 ? "INNER JOIN vKnowledgeRead r ON r.ArticleId = a.iArticleId AND r.PersonId = @personId" : "")}
ORDER BY se.Similarity DESC, se.Id
";

		using IConnectionScope scope = dbContext.GetScope();
		return (await scope.Connection.QueryAsync<KnowledgeTile>(
			sql,
			new
			{
				personId,
				count
			},
			scope.Transaction,
			cancellationToken: cancellationToken))
			.ToList();
	}

	/// <summary>
	/// Same ranking and thresholds as the vector overload of GetKnowledgeArticles, but it returns
	/// only article ids and similarities, without reading tArticle.
	/// </summary>
	public async Task<IEnumerable<SimilarEntityResult>> GetArticles(
		float[] vector,
		int personId = 0,
		int count = 5,
		double? similarityPercent = null,
		CancellationToken cancellationToken = default)
	{
		string sql =
$@"
;WITH cte AS
(
    SELECT
        c.ArticleId,
        VECTOR_DISTANCE('cosine', c.ContentVector, @vector) AS Distance
    FROM ArticleChunk AS c
    {(personId > 0 ? "INNER JOIN vKnowledgeRead r ON r.ArticleId = c.ArticleId AND r.PersonId = @personId" : "")}
)
SELECT TOP(@count)
    cte.ArticleId AS EntityId,
    100 * (1 - MIN(cte.Distance)) AS Similarity
FROM cte
WHERE cte.Distance < @maxDistance
GROUP BY cte.ArticleId
ORDER BY Similarity DESC, EntityId
";

		similarityPercent ??= Settings.SimilarKnowledges.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<SimilarEntityResult>(
			sql,
			new
			{
				vector,
				personId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken);
	}

	public async Task<IEnumerable<SimilarChunkResult>> GetArticleChunks(
	float[] vector,
	int personId = 0,
	int count = 5,
	double? similarityPercent = null,
	CancellationToken cancellationToken = default)
	{
		string sql =
$@"
;WITH cte AS
(
    SELECT
        c.*,
        VECTOR_DISTANCE('cosine', c.ContentVector, @vector) AS Distance
    FROM ArticleChunk AS c
    {(personId > 0 ? "INNER JOIN vKnowledgeRead r ON r.ArticleId = c.ArticleId AND r.PersonId = @personId" : "")}
)
SELECT TOP(@count)
    MIN(cte.Distance) OVER (PARTITION BY (cte.ArticleId)) AS MinDistance,
    cte.ArticleId AS EntityId,
    cte.ChunkId,
    cte.Content,
    100 * (1 - cte.Distance) AS Similarity
FROM cte
WHERE cte.Distance < @maxDistance
ORDER BY MinDistance, EntityId, cte.ChunkId
";

		similarityPercent ??= Settings.SimilarKnowledges.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<SimilarChunkResult>(
			sql,
			new
			{
				vector,
				personId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken);
	}

	public async Task<IEnumerable<SimilarEntityResult>> GetNews(
		float[] vector,
		int personId = 0,
		int count = 5,
		double? similarityPercent = null,
		CancellationToken cancellationToken = default)
	{
		// Without a person, the query keeps news whose ShowEndDate is in the future or absent,
		// ranked by their closest chunk, with no visibility check.
		string sql =
@"
;WITH Chunks AS
(
    SELECT
        c.NewsId,
        VECTOR_DISTANCE('cosine', c.ContentVector, @vector) AS Distance
    FROM NewsChunk AS c
)
SELECT TOP(@count)
    Chunks.NewsId AS EntityId,
    100 * (1 - MIN(Chunks.Distance)) AS Similarity
FROM Chunks
INNER JOIN News AS N ON N.id = Chunks.NewsId
WHERE Chunks.Distance < @maxDistance
    AND (N.ShowEndDate > GETUTCDATE() OR N.ShowEndDate IS NULL)
GROUP BY Chunks.NewsId
ORDER BY Similarity DESC, EntityId
";

		// For a positive personId the query is replaced by one that also checks visibility.
		// Requester sections come from SLA access, and agent sections come from the solver,
		// operator, manager and exceptional-solver sources. Both sets are filtered on
		// dHdSectionRemoved IS NULL.
		if (personId > 0)
		{
			// If the news has a NewsHdSection row with a null section, it is visible to a person
			// who has any agent section, or any requester section when ShowToRequesters is 1.
			// Otherwise one of the news' sections must be among the person's agent sections, or
			// among their requester sections when ShowToRequesters is 1. News without any
			// NewsHdSection rows takes the second branch and matches nothing.
			sql =
@"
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
),
Chunks AS
(
    SELECT
        c.NewsId,
        VECTOR_DISTANCE('cosine', c.ContentVector, @vector) AS Distance
    FROM NewsChunk AS c
)
SELECT TOP(@count)
    Chunks.NewsId AS EntityId,
    100 * (1 - MIN(Chunks.Distance)) AS Similarity
FROM Chunks
INNER JOIN News AS N ON N.id = Chunks.NewsId
WHERE Chunks.Distance < @maxDistance
    AND (N.ShowEndDate > GETUTCDATE() OR N.ShowEndDate IS NULL)
    AND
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
GROUP BY Chunks.NewsId
ORDER BY Similarity DESC, EntityId
";
		}

		// A null percentage falls back to the news search similarity.
		similarityPercent ??= Settings.SimilarNews.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<SimilarEntityResult>(
			sql,
			new
			{
				vector,
				personId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken);
	}

	/// <summary>
	/// Each object has one description embedding, so rows are compared directly without grouping.
	/// Only active nodes count, and a positive personId restricts results to nodes in the person's
	/// read-rights view.
	/// </summary>
	public async Task<IEnumerable<SimilarEntityResult>> GetObjects(
		float[] vector,
		int personId = 0,
		int count = 5,
		double? similarityPercent = null,
		CancellationToken cancellationToken = default)
	{
		string sql =
$@"
;WITH cte AS
(
    SELECT
        e.Id AS EntityId,
        VECTOR_DISTANCE('cosine', e.DescriptionVector, @vector) AS Distance
    FROM ObjectEmbedding AS e
    INNER JOIN tblNode AS n ON n.intNodeId = e.Id
    {(personId > 0 ? "INNER JOIN vPersonNodeRight_Read AS nr ON nr.liNodeId = n.intNodeId AND nr.liPersonId = @personId" : "")}
    WHERE n.IsActive = 1
)
SELECT TOP(@count)
    EntityId,
    100 * (1 - Distance) AS Similarity
FROM cte
WHERE Distance < @maxDistance
ORDER BY Similarity DESC, EntityId
";

		similarityPercent ??= Settings.SimilarAssets.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<SimilarEntityResult>(
			sql,
			new
			{
				vector,
				personId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken);
	}
	/// <summary>
	/// Candidate assets are nodes whose parent link points to userNodeId, skipping self-links, plus
	/// nodes whose PersonResponsibleForAsset equals it; UNION removes overlaps between the two.
	/// Unlike personId elsewhere, a userNodeId of 0 is not treated as "no filter" and is bound as
	/// is.
	/// </summary>
	public async Task<IEnumerable<SimilarEntityResult>> GetPersonsAssets(
	float[] vector,
	int userNodeId = 0,
	int count = 5,
	double? similarityPercent = null,
	CancellationToken cancellationToken = default)
	{
		string sql =
@"
;WITH userAssets AS (
    SELECT np.lintNodeId AS NodeId
    FROM tblNodeParent AS np
    WHERE np.lintParentNodeId = @userNodeId  AND np.lintNodeId != np.lintParentNodeId

    UNION

    SELECT nc.NodeId
    FROM NodeCust AS nc
    WHERE PersonResponsibleForAsset = @userNodeId
),
cte AS (
    SELECT DISTINCT
        e.Id AS EntityId,
        VECTOR_DISTANCE('cosine', e.DescriptionVector, @vector) AS Distance
    FROM ObjectEmbedding AS e
    INNER JOIN userAssets ON userAssets.NodeId = e.Id
    INNER JOIN tblNode AS n ON n.intNodeId = e.Id
    WHERE n.IsActive = 1
)
SELECT TOP(@count)
    EntityId,
    100 * (1 - Distance) AS Similarity
FROM cte
WHERE Distance < @maxDistance
ORDER BY Similarity DESC, EntityId
";

		similarityPercent ??= Settings.SimilarAssets.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<SimilarEntityResult>(
			sql,
			new
			{
				vector,
				userNodeId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken);
	}

	/// <summary>
	/// A person has access when an SLA access row exists for the service section or for its
	/// TargetHdSectionId. The two LEFT JOINs can multiply rows, and DISTINCT collapses them. Only
	/// services with a description vector present and a section that is not removed qualify.
	/// VectorType.Description is written into the SQL as its integer value.
	/// </summary>
	public async Task<IEnumerable<SimilarEntityResult>> GetServices(
		float[] vector,
		int personId = 0,
		int count = 5,
		double? similarityPercent = null,
		CancellationToken cancellationToken = default)
	{
		string sql =
$@"
;WITH cte AS
(
    SELECT DISTINCT
        e.Id AS EntityId,
        VECTOR_DISTANCE('cosine', e.DescriptionVector, @vector) AS Distance
    FROM ServiceEmbedding AS e
    INNER JOIN tHdSection AS s ON s.iHdSectionId = e.Id
{(personId > 0 ? @"
    LEFT JOIN vSlaAccess AS sa ON sa.liSlaAccessHdSectionId = s.iHdSectionId AND sa.liSlaAccessPersonId = @personId
    LEFT JOIN vSlaAccess AS sat ON sat.liSlaAccessHdSectionId = s.TargetHdSectionId AND sat.liSlaAccessPersonId = @personId
" : "")}
    WHERE
        (e.PresentFlag & {(int)VectorType.Description}) > 0
        AND s.dHdSectionRemoved IS NULL
        {(personId > 0 ? "AND (sa.liSlaAccessPersonId IS NOT NULL OR sat.liSlaAccessPersonId IS NOT NULL)" : "")}
)
SELECT TOP(@count)
    EntityId,
    100 * (1 - cte.Distance) AS Similarity
FROM cte
WHERE Distance < @maxDistance
ORDER BY Similarity DESC, EntityId
";

		similarityPercent ??= Settings.SimilarServices.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<SimilarEntityResult>(
			sql,
			new
			{
				vector,
				personId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken);
	}
	/// <summary>
	/// Compares the description vector of every ticket that is not removed. A positive personId
	/// limits results to tickets in the person's read view.
	/// </summary>
	public async Task<IEnumerable<SimilarEntityResult>> GetTickets(
	float[] vector,
	int personId = 0,
	int count = 5,
	double? similarityPercent = null,
	CancellationToken cancellationToken = default)
	{
		string sql =
$@"
;WITH cte AS
(
    SELECT
        e.Id AS EntityId,
        VECTOR_DISTANCE('cosine', e.DescriptionVector, @vector) AS Distance
    FROM TicketEmbedding AS e
    INNER JOIN tHdTicket AS t ON t.iHdTicketId = e.Id
    {(personId > 0 ? "INNER JOIN vHdTicketPersonRead AS r ON r.liHdTicketId = t.iHdTicketId AND r.liPersonId = @personId" : "")}
    WHERE
        (e.PresentFlag & {(int)VectorType.Description}) > 0
        AND t.dHdTicketRemoved IS NULL
)
SELECT TOP(@count)
    EntityId,
    100 * (1 - Distance) AS Similarity
FROM cte
WHERE Distance < @maxDistance
ORDER BY Similarity DESC, EntityId
";

		similarityPercent ??= Settings.SimilarTickets.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<SimilarEntityResult>(
			sql,
			new
			{
				vector,
				personId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken);
	}
	/// <summary>
	/// personId has no default and is always applied: the person must be the ticket's user or one
	/// of its request participants. The participant LEFT JOIN yields one row per participant, so
	/// DISTINCT keeps one row per ticket and distance.
	/// </summary>
	public async Task<IEnumerable<SimilarEntityResult>> GetRequestersTickets(
		float[] vector,
		int personId,
		int count = 5,
		double? similarityPercent = null,
		CancellationToken cancellationToken = default)
	{
		string sql =
$@"
;WITH Embeddings AS (
    SELECT DISTINCT
        e.Id,
        VECTOR_DISTANCE('cosine', e.DescriptionVector, @vector) AS Distance
    FROM TicketEmbedding AS e
    INNER JOIN tHdTicket AS t ON t.iHdTicketId = e.Id
    LEFT JOIN TicketRequestParticipant TRP ON TRP.TicketId = t.iHdTicketId
    WHERE 
        (e.PresentFlag & {(int)VectorType.Description}) > 0
        AND t.dHdTicketRemoved IS NULL
        AND (t.liHdTicketUserPersonId = @personId OR TRP.PersonId = @personId)
)
SELECT TOP(@count)
    Id AS EntityId,
    100 * (1 - Distance) AS Similarity
FROM Embeddings
WHERE Distance < @maxDistance
ORDER BY Similarity DESC, EntityId
";

		similarityPercent ??= Settings.SimilarTickets.SearchSimilarity;
		double similarityDistance = Similarity.GetDistance((double)similarityPercent);

		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QueryAsync<SimilarEntityResult>(
			sql,
			new
			{
				vector,
				personId,
				count,
				maxDistance = similarityDistance
			},
			scope.Transaction,
			cancellationToken: cancellationToken);
	}
	/// <summary>
	/// Expands each ticket into one copy per qualifying act. Qualifying acts belong to that ticket,
	/// are not removed, come from a non-system person, and have ActMarkId 2 or HTML containing
	/// '/Knowledge/'. Tickets without such acts drop out, and tickets with several such acts appear
	/// several times. One query runs per ticket, in input order, on a single scope.
	/// </summary>
	public async Task<List<TicketTile>> GetSolutionActs(IEnumerable<TicketTile> tickets, CancellationToken cancellationToken = default)
	{
		List<TicketTile> results = [];
		using IConnectionScope scope = dbContext.GetScope();

		foreach (var ticket in tickets)
		{
			string sql =
@"
                select a.iActId Id from tAct a
                    join tHdTicket t on a.liActHdTicketId = t.iHdTicketId
                    join tPerson as p on p.iPersonId = a.liActFromPersonId and p.bPersonSystem = 0
                where a.liActHdTicketId = @ticketId and a.dActRemoved is null and (a.ActMarkId = 2 or a.ActHtml like '%/Knowledge/%')";

			var solutionActIds = await scope.Connection.QueryAsync<int?>(sql,
				new
				{
					ticketId = ticket.Id
				},
				scope.Transaction,
				cancellationToken: cancellationToken);

			// A null result is treated as no acts.
			var solutionActIdsList = solutionActIds?.ToList()
				?? [];

			foreach (int? actId in solutionActIdsList)
			{
				// Each act gets its own clone; setting ActId on the input ticket would overwrite
				// it for every act.
				var solutionAct = ticket.CloneTicketTile();
				solutionAct.ActId = actId;

				results.Add(solutionAct);
			}
		}

		return results;
	}

	/// <summary>
	/// Returns up to count vectors from the named column, taken from the section's tickets with the
	/// highest ids first. Removed tickets are skipped, as are rows whose column is null or whose
	/// presence bit is not set. The column name is bracket-quoted, and GetPresentFlagFromColumnName
	/// derives its presence bit.
	/// </summary>
	public IEnumerable<float[]> GetTicketVectorsBySection(int sectionId, int count, string vectorColumnName)
	{
		Log.Trace("{SectionId}, {Count}", sectionId, count);

		int presentFlag = GetPresentFlagFromColumnName(vectorColumnName);

		string sql =
$@"select top (@count)
    e.{QuoteIdentifier(vectorColumnName)}
from tHdTicket as t
inner join TicketEmbedding e on t.iHdTicketId = e.Id
where t.liHdTicketHdSectionId = @sectionId
    and t.dHdTicketRemoved is null
    and (e.PresentFlag & {presentFlag}) > 0
    and e.{QuoteIdentifier(vectorColumnName)} is not null
order by t.iHdTicketId desc";

		using var scope = dbContext.GetScope();

		return scope.Connection.Query<float[]>(sql,
			new
			{
				sectionId,
				count
			},
			scope.Transaction);
	}

	/// <summary>
	/// Averages the column's vectors over all tickets whose section is serviceId. OPENJSON expands
	/// each vector into (dimension, value) rows, AVG gives each dimension's mean, and STRING_AGG
	/// ordered by dimension rebuilds a JSON array that is cast to VECTOR(1536). Example: values 1
	/// and 3 in the same dimension average to 2. Because of the cast, the stored vectors must have
	/// 1536 dimensions.
	/// </summary>
	public async Task<float[]> GetTicketMeanVector(string columnName, int serviceId, CancellationToken cancellationToken = default)
	{
		string sql =
		$@"
;WITH expanded AS (
    SELECT
        CONVERT(int, [key]) AS dim,
        CONVERT(real, [value]) AS val
    FROM dbo.TicketEmbedding AS e
    INNER JOIN tHdTicket t ON t.iHdTicketId = e.Id
    CROSS APPLY OPENJSON(e.{QuoteIdentifier(columnName)})
    WHERE e.{QuoteIdentifier(columnName)} IS NOT NULL AND t.liHdTicketHdSectionId = {serviceId}
),
means AS (
    SELECT 
        dim, 
        AVG(val) AS mean_val
    FROM expanded
    GROUP BY dim
)
SELECT CAST('[' +
    STRING_AGG(CAST(mean_val AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY dim) +
    ']' AS VECTOR(1536))
AS MeanVector
FROM means
";
		using IConnectionScope scope = dbContext.GetScope();
		return await scope.Connection.QuerySingleOrDefaultAsync<float[]>(
			sql,
			null,
			scope.Transaction,
			cancellationToken: cancellationToken);
	}
	/// <summary>
	/// Ranks at most five services by the weighted distance from GetDistanceSql, using the
	/// similar-ticket weights, and names them from the localized section view for the person's
	/// locale.
	/// </summary>
	public async Task<List<ServiceTile>> GetServiceTiles(EntityVectors entityVectors, int personLocaleId, int sectionId, CancellationToken cancellationToken = default)
	{
		(string distanceSql, VectorType distanceVectorUsage) = GetDistanceSql(entityVectors);
		// With no vectors there is no distance expression, so nothing is queried.
		if (distanceVectorUsage == VectorType.None)
		{
			return [];
		}

		string sql =
@$"
;WITH cte AS
(
    SELECT
        e.Id AS EntityId,
        {distanceSql} AS Distance
    FROM ServiceEmbedding AS e
    INNER JOIN tHdSection AS s ON s.iHdSectionId = e.Id
    WHERE s.dHdSectionRemoved is null
        AND (e.PresentFlag & @flag) > 0
)
SELECT TOP(@maxCount)
    100 * (1 - Distance) AS Similarity,
    cte.EntityId AS Id,
    s.LocalizedSection AS Name,
    s.LocalizedSectionDesc AS Description,
    s.LibraryIconId AS IconId,
    s.TileColor AS TileBackgroundColor,
    s.TileType as TileType
from cte
inner join vHdSectionLoc s on s.iHdSectionId = cte.EntityId and s.iHdSectionLocaleId = @localeId 
ORDER BY Similarity DESC, cte.EntityId
";

		using IConnectionScope scope = dbContext.GetScope();

		var result = (await scope.Connection.QueryAsync<ServiceTile>(
			sql,
			new
			{
				communicationVector = entityVectors.CommunicationVector,
				communicationWeight = Settings.SimilarTickets.CommunicationVectorWeight,
				fieldsVector = entityVectors.FieldsVector,
				fieldsWeight = Settings.SimilarTickets.FieldsVectorWeight,
				objectsVector = entityVectors.ObjectsVector,
				objectsWeight = Settings.SimilarTickets.ObjectsVectorWeight,
				flag = (int)distanceVectorUsage,
				localeId = personLocaleId,
				maxDistance = Similarity.GetDistance(0.0),
				maxCount = 5
			},
			scope.Transaction,
			cancellationToken: cancellationToken))
			.ToList();

		// If the current service is in the top five, only services strictly more similar than it
		// are kept; otherwise all five are returned. Example: A at 92, the current service at 85
		// and B at 80 give just A.
		var currentService = result.FirstOrDefault(s => s.Id == sectionId);
		if (currentService is null)
		{
			return result;
		}

		return result
			.Where(s => s.Id != sectionId && s.Similarity > currentService.Similarity)
			.ToList();

	}

	/// <summary>
	/// Builds tiles from search results with a 0 threshold, skips removed sections, and caps the
	/// list at MaxTicketCount.
	/// </summary>
	public async Task<List<ServiceTile>> GetServiceTiles(IEnumerable<AzureAISearchResult> foundEntities, int personLocaleId, CancellationToken cancellationToken = default)
	{
		string tempTable =
			GetSimilarityTempTableSql(foundEntities, 0);
		if (string.IsNullOrEmpty(tempTable))
		{
			return [];
		}

		string sql =
$@"
{tempTable}
SELECT TOP(@maxCount)
    se.Similarity,
    se.Id AS Id,
    s.LocalizedSection AS Name,
    s.LocalizedSectionDesc AS Description,
    s.LibraryIconId AS IconId,
    s.TileColor AS TileBackgroundColor,
    s.TileType as TileType
from #similarEntities AS se
inner join vHdSectionLoc s on s.iHdSectionId = se.Id and s.iHdSectionLocaleId = @localeId 
WHERE s.dHdSectionRemoved is null
ORDER BY se.Similarity DESC, se.Id
";

		using IConnectionScope scope = dbContext.GetScope();

		var result = (await scope.Connection.QueryAsync<ServiceTile>(
			sql,
			new
			{
				localeId = personLocaleId,
				maxCount = MaxTicketCount
			},
			scope.Transaction,
			cancellationToken: cancellationToken))
			.ToList();

		return result;
	}

	private static (string Sql, VectorType Flags) GetDistanceSql(EntityVectors entityVectors)
	{
		List<string> distanceSqlParts = [];
		List<string> weightParts = [];

		var flags = VectorType.None;

		if (entityVectors.CommunicationVector != null)
		{
			string weightialSql = "(e.PresentFlag & 1) * @communicationWeight";
			distanceSqlParts.Add($"{weightialSql} * VECTOR_DISTANCE('cosine', e.CommunicationVector, @communicationVector)");
			weightParts.Add(weightialSql);

			flags |= VectorType.Communication;
		}

		if (entityVectors.FieldsVector != null)
		{
			string weightialSql = $"((e.PresentFlag >> 1) & 1) * @fieldsWeight";
			distanceSqlParts.Add($"{weightialSql} * VECTOR_DISTANCE('cosine', e.FieldsVector, @fieldsVector)");
			weightParts.Add(weightialSql);

			flags |= VectorType.Fields;
		}

		if (entityVectors.ObjectsVector != null)
		{
			string weightialSql = $"((e.PresentFlag >> 2) & 1) * @objectsWeight";
			distanceSqlParts.Add($"{weightialSql} * VECTOR_DISTANCE('cosine', e.ObjectsVector, @objectsVector)");
			weightParts.Add(weightialSql);

			flags |= VectorType.Objects;
		}

		// Callers treat VectorType.None with an empty expression as "return nothing".
		if (distanceSqlParts.Count == 0)
		{
			return (string.Empty, flags);
		}

		return ($"({string.Join(" + ", distanceSqlParts)}) / ({string.Join(" + ", weightParts)})",
			flags);
	}

	/// <summary>
	/// Shared builder for vector searches on tickets. initSql goes first, then a CTE of
	/// TicketEmbedding rows restricted by filterSql with the weighted distance, then the tile
	/// columns joined from the ticket, people, account, localized state and localized section.
	/// filterSql supplies its own joins and WHERE inside the CTE, and the outer query's t is a
	/// separate join.
	/// </summary>
	private async Task<List<TicketTile>> GetTicketTilesByVectors(
		EntityVectors entityVectors,
		string initSql,
		string filterSql,
		int localeId,
		double similarityLimit,
		int maxCount,
		CancellationToken cancellationToken)
	{
		(string distanceSql, VectorType distanceVectorUsage) = GetDistanceSql(entityVectors);
		if (distanceVectorUsage == VectorType.None)
		{
			return [];
		}

		// The leading semicolon ends the initSql statements, because a WITH clause must follow a
		// terminated statement.
		string sql =
$@"
{initSql}
;WITH cte AS
(
    SELECT
        e.Id AS EntityId,
        {distanceSql} AS Distance
    FROM TicketEmbedding AS e
    {filterSql}
)
SELECT TOP(@maxCount)
    100 * (1 - Distance) AS Similarity,
    t.iHdTicketId AS Id,
    t.sHdTicket,
    t.sHdTicketMessageTag,
    CASE WHEN t.dHdTicketResolved IS null THEN 0 ELSE 1 END AS Resolved,
    pR.iPersonId AS TicketUserId,
    p.sPerson AS Solver,
    pR.sPerson AS Requester, 
    pR.PersonPortraitHash AS RequesterPortraitHash,
    acc.sAccount AS SolverAccount,
    s.LocalizedState AS [State],
    SL.LocalizedSection AS SectionName,
    SL.sHdSection AS ServiceName,
    SL.LibraryIconId AS ServiceIconId,
    SL.TileColor AS ServiceTileBackgroundColor,
    SL.TileType AS ServiceTileType
FROM cte
INNER JOIN tHdTicket AS t ON t.iHdTicketId = cte.EntityId
    LEFT JOIN vTicketStateLoc AS s ON s.id = t.TicketStateId and s.TicketStateLocaleId = @localeId
    LEFT JOIN vHdSectionLoc AS SL ON SL.iHdSectionId = t.liHdTicketHdSectionId and SL.iHdSectionLocaleId = @localeId
LEFT JOIN tPerson AS p ON p.iPersonId = t.liHdTicketSolverPersonId
LEFT JOIN tPerson AS pR ON pR.iPersonId = t.liHdTicketUserPersonId
LEFT JOIN tAccount AS acc ON acc.iAccountId = p.liAccountId
WHERE cte.Distance < @maxDistance
ORDER BY Similarity DESC, cte.EntityId
";

		using IConnectionScope scope = dbContext.GetScope();

		// All three vectors and their weights are always bound, even when null or absent from the
		// expression.
		return (await scope.Connection.QueryAsync<TicketTile>(sql,
			new
			{
				communicationVector = entityVectors.CommunicationVector,
				communicationWeight = Settings.SimilarTickets.CommunicationVectorWeight,
				fieldsVector = entityVectors.FieldsVector,
				fieldsWeight = Settings.SimilarTickets.FieldsVectorWeight,
				objectsVector = entityVectors.ObjectsVector,
				objectsWeight = Settings.SimilarTickets.ObjectsVectorWeight,
				flag = (int)distanceVectorUsage,
				localeId,
				maxDistance = Similarity.GetDistance(similarityLimit),
				maxCount
			},
			scope.Transaction,
			cancellationToken: cancellationToken))
			.ToList();
	}

	/// <summary>
	/// Shared builder for the search-result overloads. It emits the optional initSql, then the temp
	/// table script, then the tile query. joinSql sits right after the join of tHdTicket as t and
	/// before the localized joins, and whereCondition is ANDed after the removed-ticket check.
	/// ticketId and recentIncidentHours are always bound, but only the recent-incident initSql
	/// reads them.
	/// </summary>
	private async Task<List<TicketTile>> GetTicketTilesByIds(
		IEnumerable<AzureAISearchResult> foundEntities,
		string joinSql,
		string whereCondition,
		int localeId,
		double similarityLimit,
		int maxCount,
		CancellationToken cancellationToken,
		string initSql = "",
		int ticketId = 0)
	{
		// Entities under similarityLimit are left out here; if none remain, no SQL runs.
		string tempTable =
			GetSimilarityTempTableSql(foundEntities, similarityLimit);
		if (string.IsNullOrEmpty(tempTable))
		{
			return [];
		}

		string sql =
$@"
{initSql}
{tempTable}
SELECT TOP(@maxCount)
    se.Similarity,
    t.iHdTicketId AS Id,
    t.sHdTicket,
    t.sHdTicketMessageTag,
    CASE WHEN t.dHdTicketResolved IS null THEN 0 ELSE 1 END AS Resolved,
    pR.iPersonId AS TicketUserId,
    p.sPerson AS Solver,
    pR.sPerson AS Requester, 
    pR.PersonPortraitHash AS RequesterPortraitHash,
    acc.sAccount AS SolverAccount,
    s.LocalizedState AS [State],
    SL.LocalizedSection AS SectionName,
    SL.sHdSection AS ServiceName,
    SL.LibraryIconId AS ServiceIconId,
    SL.TileColor AS ServiceTileBackgroundColor,
    SL.TileType AS ServiceTileType
FROM #similarEntities AS se
INNER JOIN tHdTicket AS t ON t.iHdTicketId = se.Id
{joinSql}
    LEFT JOIN vTicketStateLoc AS s ON s.id = t.TicketStateId and s.TicketStateLocaleId = @localeId
    LEFT JOIN vHdSectionLoc AS SL ON SL.iHdSectionId = t.liHdTicketHdSectionId and SL.iHdSectionLocaleId = @localeId
LEFT JOIN tPerson AS p ON p.iPersonId = t.liHdTicketSolverPersonId
LEFT JOIN tPerson AS pR ON pR.iPersonId = t.liHdTicketUserPersonId
LEFT JOIN tAccount AS acc ON acc.iAccountId = p.liAccountId
WHERE t.dHdTicketRemoved IS NULL
{(string.IsNullOrEmpty(whereCondition) ? "" : $"AND {whereCondition}")}
ORDER BY se.Similarity DESC, se.Id
";

		using IConnectionScope scope = dbContext.GetScope();

		return (await scope.Connection.QueryAsync<TicketTile>(sql,
			new
			{
				localeId,
				maxCount,
				ticketId,
				recentIncidentHours = Settings.MajorIncidentDetection.RecentIncidentHours
			},
			scope.Transaction,
			cancellationToken: cancellationToken))
			.ToList();
	}

	/// <summary>
	/// Returns a script that creates #similarEntities and inserts one row per result scoring at
	/// least the threshold, or an empty string when none do. Duplicate entity ids give duplicate
	/// rows and therefore repeated tiles. Example: scores 91.5 and 40 with a threshold of 50 yield
	/// the single row (id, 91.5).
	/// </summary>
	private static string GetSimilarityTempTableSql(IEnumerable<AzureAISearchResult> foundEntities, double similarity)
	{
		if (foundEntities.Where(e => e.Similarity >= similarity).ToList().Count == 0)
		{
			return string.Empty;
		}

		StringBuilder values = new();

		values.AppendLine("CREATE TABLE #similarEntities (Id INT, Similarity FLOAT);");
		values.AppendLine("INSERT INTO #similarEntities (Id, Similarity) VALUES");

		// The first row is written without a comma, and every later row is prefixed with one.
		string separator = string.Empty;
		foreach (var entity in foundEntities.Where(e => e.Similarity >= similarity))
		{
			values.Append(separator);
			// Invariant culture keeps the decimal point as '.'. Otherwise 87.5 could be written as
			// 87,5, which SQL would read as two values.
			values.AppendLine(CultureInfo.InvariantCulture, $"({entity.Document.EntityId}, {entity.Similarity})");

			separator = ",";
		}

		return values.ToString();
	}

	/// <summary>
	/// Strips "Vector" from the column name and parses the rest as a VectorType name, so
	/// "FieldsVector" becomes Fields. This TryParse overload is case-sensitive. A failed parse
	/// leaves the value 0, so the caller's (PresentFlag &amp; 0) &gt; 0 filter matches no rows.
	/// </summary>
	private static int GetPresentFlagFromColumnName(string vectorColumnName)
	{
		Enum.TryParse(vectorColumnName.Replace("Vector", string.Empty), out VectorType usage);

		return (int)usage;
	}

	/// <summary>
	/// Wraps the name in brackets and doubles any ], so a]b becomes [a]]b]. A null name gives [].
	/// </summary>
	private static string QuoteIdentifier(string name) => $"[{name?.Replace("]", "]]")}]";
}
