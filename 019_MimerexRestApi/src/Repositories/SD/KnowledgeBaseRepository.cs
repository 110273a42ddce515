/*
 * Reads knowledge base articles that the current person may read, and can merge them with articles
 * found by an external Microsoft Graph search. GetByParamsAsync is the entry point: it runs the
 * database path (GetArticlesFromDbAsync, which uses BuildQuery, GetSearchPart and MapResults),
 * then appends external articles from GetExternalArticles and rewrites the totals. The database
 * path enriches the mapped rows in sequence: time zone conversion, then attachments, then optional
 * services. Person id, locale and time zone come from PersonPrincipal on every call. The
 * enrichment steps are deferred Select projections over Dapper's buffered list, so each
 * enumeration reruns them on the same article objects.
 */
using System.Data;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using static Mimerex.Global.ModuleInfo;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Auth;
using Mimerex.RestApi.Infrastructure.Helpers;
using ObjectExtensions = Mimerex.RestApi.Infrastructure.Helpers.ObjectExtensions;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;
using Dapper;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Mimerex.RestApi.Repositories.SD;

/// <summary>
/// Each query opens its own scope from the base repository's dbContext; the injected services are
/// used only for external search logging, delegated tokens and service custom columns.
/// </summary>
public class KnowledgeBaseRepository : BaseRepository, IKnowledgeBaseRepository
{
    /// <summary>
    /// Supplies the delegated Microsoft Graph token that external search needs.
    /// </summary>
    private readonly IDelegatedTokenService delegatedTokenService;
    private readonly ITenantService tenantService;
    private readonly IColumnRepository columnRepository;

    public KnowledgeBaseRepository(
        IDbContext dbContext,
        IDelegatedTokenService tokenService,
        ITenantService tenantService,
        IColumnRepository columnRepository) : base(dbContext)
    {
        delegatedTokenService = tokenService;
        this.tenantService = tenantService;
        this.columnRepository = columnRepository;
    }

    /// <summary>
    /// Counts matching rows in the read view for this article and person; an empty result gives 0
    /// through FirstOrDefault, so the answer is false.
    /// </summary>
    public bool CanReadKnowledge(int knowledgeId, int userId)
    {
        using var scope = dbContext.GetScope();
        var queryResult = scope.Connection.Query<int>("select count(*) from dbo.vKnowledgeRead " +
                                                      "where ArticleId = @knowledgeId and PersonId = @userId",
            new { userId, knowledgeId }, scope.Transaction);
        var count = queryResult.FirstOrDefault();
        return count > 0;
    }

    /// <summary>
    /// When the filter text holds "isExternal eq true", only external articles are returned. When
    /// it holds "isExternal eq false", only database articles are returned. Otherwise both are
    /// returned, with external ones after database ones.
    /// </summary>
    public async Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetByParamsAsync(ODataQueryParams prms,
        IEnumerable<int> similarArticleIds, CancellationToken cancellationToken)
    {
        // Starts empty so that an external-only request still has a sequence to count and
        // concatenate.
        var articles = Array.Empty<QueryResult<KnowledgeBaseArticle>>() as IEnumerable<QueryResult<KnowledgeBaseArticle>>;
        // This is a plain case-insensitive substring test on the raw filter text, not a parsed
        // filter.
        if (prms.Filter == null || !prms.Filter.ContainsIgnoreCase("isExternal eq true"))
        {
            articles = await GetArticlesFromDbAsync(prms, similarArticleIds, cancellationToken);
        }

        // get external articles only if there is no filter for isExternal false
        if (prms.Filter == null || !prms.Filter.ContainsIgnoreCase("isExternal eq false"))
        {
            // Enumerates the deferred database sequence, which reruns its attachment and service
            // projections on the same objects.
            var dbArticlesCount = articles.Count();
            // External articles fill the rest of the page. For example, Top 10 with 4 database
            // rows asks for 6 external ones. The database query fetches Top + 1 rows, so 11 rows
            // gives -1, and the external search is skipped. Top 0 means no limit and passes 0
            // through.
            var externalArticlesTop = prms.Top == 0 ? 0 : prms.Top - dbArticlesCount;
            if (prms.Top == 0 || externalArticlesTop > 0)
            {
                var externalArticles = await GetExternalArticles(prms, externalArticlesTop, cancellationToken);
                // The total becomes the count of rows actually returned on this page, replacing
                // the SQL window total. For example, 5 database rows and 3 external ones give 8 on
                // every item.
                var totalCount = dbArticlesCount + externalArticles.Count();
                // Mutation sticks because the projections return the same buffered objects on each
                // enumeration.
                foreach (var article in articles)
                {
                    article.Total = totalCount;
                }

                articles = articles.Concat(externalArticles.Select(a =>
                    new QueryResult<KnowledgeBaseArticle> { Result = a, Total = totalCount }));
            }
        }

        return articles;
    }

    /// <summary>
    /// Looks up one article with no similar-article ids. It returns the default (null) when the
    /// person cannot read the article or it does not exist, since the query joins the read view.
    /// </summary>
    public async Task<KnowledgeBaseArticle> GetByIdAsync(int articleId, CancellationToken cancellationToken)
    {
        var prms = new ODataQueryParams(articleId);

        var articles = await GetArticlesFromDbAsync(prms, [], cancellationToken);

        return articles.Select(a => a.Result).FirstOrDefault();
    }

    /// <summary>
    /// Runs the SQL from BuildQuery. Each row is split into the article and a dynamic tail that
    /// carries Total, and the article is then post-processed.
    /// </summary>
    private async Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetArticlesFromDbAsync(ODataQueryParams prms,
        IEnumerable<int> similarArticleIds, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // Adds the person parameters into the filter's own parameter dictionary when one exists,
        // so the filter placeholders and these names share one bag.
        var queryParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
        queryParams.Add("personId", PersonPrincipal.CurrentPersonId);
        queryParams.Add("localeId", PersonPrincipal.CurrentPersonLocaleOrDefault);
        var personLocaleId = PersonPrincipal.CurrentPersonLocaleOrDefault;

        var query = BuildQuery(prms, similarArticleIds);
        var commandDefinition = new CommandDefinition(query, queryParams, scope.Transaction,
            flags: CommandFlags.Buffered, cancellationToken: cancellationToken);

        // The "Separator" split sends every column before the constant Separator column into the
        // article. Separator, Total and SortOrder go into the dynamic object that MapResults
        // reads.
        var queryResult = await scope.Connection.QueryAsync<KnowledgeBaseArticle, dynamic, QueryResult<KnowledgeBaseArticle>>(
            commandDefinition,
            MapResults, "Separator");

        // change to person timezone
        // queryResults are enumerable so no additional query is executed here - same list of results
        if (PersonPrincipal.CurrentPersonTimezone != TimeZoneInfo.Utc && !prms.SkipTimeConversion)
        {
            var tzProperties = ObjectExtensions.GetDateTimeOffsetProperties<KnowledgeBaseArticle>();
            queryResult.ForAll(t => t.Result.ConvertUtcDateTimeToLocal(tzProperties));
        }

        // Loads attachments once for all ids, so they are not queried per article.
        var attachments = await GetAttachments(queryResult);

        // Deferred: the attachment filter is assigned whenever the sequence is enumerated, and
        // each time it scans the full attachment list.
        queryResult = queryResult.Select(a =>
        {
            a.Result.Attachments = attachments.Where(att => att.ArticleId == a.Result.Id);
            return a;
        });

        // Services are loaded only when the expand list names "service", since this needs extra
        // column metadata and another query.
        if (prms.Expand?.Contains("service") ?? false)
        {
            var allColumns = columnRepository.GetAll(personLocaleId, "tHdSectionCust", true);
            var serviceCustomSchema = CustomItemHelper.GetColumnTypeMap(columnRepository, "tHdSectionCust", personLocaleId, true);
            var articleIds = queryResult.Select(a => a.Result.Id);
            var servicesLookup = await GetServicesForArticlesAsync(articleIds, serviceCustomSchema, cancellationToken);
            queryResult = queryResult.Select(a =>
            {
                // Articles without linked services get an empty list rather than null.
                var services = servicesLookup.TryGetValue(a.Result.Id, out var list)
                    ? list
                    : new List<Service>();
                a.Result.Services = CustomItemHelper.PrepareCustomColumns(services, allColumns);
                return a;
            });
        }

        // ReSharper disable once MultipleEnumeration
        return queryResult;
    }

    /// <summary>
    /// A Dapper dynamic row enumerates as key/value pairs. Total is null when the query emitted
    /// NULL because counting was off. It is also null when the key is absent, because the default
    /// pair has a null Value.
    /// </summary>
    private QueryResult<KnowledgeBaseArticle> MapResults(KnowledgeBaseArticle article, dynamic totalsDynamic)
    {
        IEnumerable<KeyValuePair<string, object>> totals = totalsDynamic;
        int? total = totals.Where(t => t.Key == "Total").FirstOrDefault().Value as int?;
        return new QueryResult<KnowledgeBaseArticle> { Result = article, Total = total };
    }

    /// <summary>
    /// Returns nothing unless all four are true: the global search module is active, the SharePoint
    /// flag and path are set, and the person has an Azure AD object id. Any exception is logged at
    /// Info level and yields an empty result, so external search failures never fail the whole
    /// request.
    /// </summary>
    private async Task<IEnumerable<KnowledgeBaseArticle>> GetExternalArticles(ODataQueryParams prms,
        int top, CancellationToken cancellationToken)
    {
        try
        {
            var isModuleActivated = API.Common.Activation.IsModuleActivated(ModuleId.KnowledgeBaseGlobalSearch);
            var isApVariableDefined = DbProperty.KnowledgeBase_Sharepoint_Enabled;
            var isSearchPathDefined = !string.IsNullOrEmpty(DbProperty.KnowledgeBase_Sharepoint_Path);
            var isObjectIdDefined =
                !string.IsNullOrEmpty(PersonPrincipal.CurrentPerson?.AzureAdObjectId);

            if (!isModuleActivated || !isApVariableDefined || !isSearchPathDefined || !isObjectIdDefined)
            {
                return Array.Empty<KnowledgeBaseArticle>();
            }

            // Without a delegated token there is no way to call Graph on the person's behalf, so
            // the result is empty.
            var authenticationProvider = await GetAuthenticationProviderAsync();
            if (authenticationProvider == null)
            {
                return Array.Empty<KnowledgeBaseArticle>();
            }

            var searchText = prms.SemanticSearch;
            // Semantic search text wins over the plain search term when both are present.
            bool isSemanticSearch = !string.IsNullOrWhiteSpace(searchText);

            var externalArticles = await ExternalArticle.SearchAsync(new ArticleSearchSetting
            {
                AuthenticationProvider = authenticationProvider,
                PersonId = PersonPrincipal.CurrentPersonId,
                SearchText = isSemanticSearch ? searchText : prms.Search,
                IsSemanticSearch = isSemanticSearch,
                TopCount = top,
                SearchInRoot = true,
            }, cancellationToken);

            // External results have no database id and get an empty attachment list, so later
            // matching by ArticleId never applies to them.
            return externalArticles.Select(a => new KnowledgeBaseArticle
            {
                Name = a.Name,
                Annotation = a.Annotation,
                Text = a.Text,
                ModifiedDate = a.Modified,
                Url = a.Url,
                External = true,
                Attachments = Array.Empty<AttachmentLink>()
            });
        }
        catch (Exception e)
        {
            tenantService.GetDiagnosticsLogger().Info(e, "Failed to get external articles for {personId}",
                PersonPrincipal.CurrentPersonId);
            return Array.Empty<KnowledgeBaseArticle>();
        }
    }

    /// <summary>
    /// Requests a delegated token for the Graph default scope. A non-empty token is wrapped in a
    /// bearer provider; a null or empty token yields null.
    /// </summary>
    private async Task<IAuthenticationProvider?> GetAuthenticationProviderAsync()
    {
        const string msGraphScope = "https://graph.microsoft.com/.default";
        if (await delegatedTokenService.GetDelegatedTokenAsync(msGraphScope) is { Length: > 0 } delegatedToken)
        {
            var accessTokenProvider = new TokenProvider(delegatedToken);
            return new Microsoft.Kiota.Abstractions.Authentication.BaseBearerTokenAuthenticationProvider(accessTokenProvider);
        }

        return null;
    }

    /// <summary>
    /// Loads the ids into a temporary table and joins documents on it. It returns each attachment
    /// with the article id that GetArticlesFromDbAsync uses for matching.
    /// </summary>
    private async Task<IEnumerable<AttachmentLink>> GetAttachments(IEnumerable<QueryResult<KnowledgeBaseArticle>> articles)
    {
        using var scope = dbContext.GetScope();

        var sql = @$"
                    {SqlQueryHelper.CreateAndFillTempTable("articles", articles.Select(n => n.Result.Id))}

                    select iDocumentId as Id, sDocument as Name, articles.id as ArticleId from tDocument d
                    join #articles articles on articles.id = d.liDocumentArticleId";

        var attachments = await scope.Connection.QueryAsync<AttachmentLink>(sql);

        return attachments;
    }

    private string BuildQuery(IQueryParams queryParams, IEnumerable<int> similarArticleIds)
    {
        // When the SQL filter restricts results to untranslated articles, the localization join is
        // dropped and base columns are used. isAutomaticallyTranslated then becomes a constant 0.
        var isAutomatedFilterval = queryParams.SqlFilter?.Sql?.Contains("[isAutomaticallyTranslated] = cast(0 as bit)", StringComparison.OrdinalIgnoreCase);
        var doesntContainAutomatedFilter = isAutomatedFilterval ?? false;
        // The translation join applies only when the article's own locale differs from the
        // person's. For example, with an article in locale 1, a person in locale 2 and an
        // ArticleLoc row for 2, the query returns the translated name and LocaleId 2, and
        // isAutomaticallyTranslated is 1.
        var localizationJoin = doesntContainAutomatedFilter ? "" : "LEFT JOIN ArticleLoc aloc ON aloc.ArticleId = k.iArticleId AND aloc.LocaleId = @localeId AND k.LocaleId != @localeId";
        var nameExpr = doesntContainAutomatedFilter ? "k.sArticle" : "COALESCE(aloc.Name, k.sArticle)";
        var annotationExpr = doesntContainAutomatedFilter ? "k.mArticleAnnotation" : "COALESCE(aloc.Annotation, k.mArticleAnnotation)";
        var textExpr = doesntContainAutomatedFilter ? "k.mArticle" : "COALESCE(aloc.Text, k.mArticle)";
        var htmlTextExpr = doesntContainAutomatedFilter ? "k.HtmlArticle" : "COALESCE(aloc.HtmlText, k.HtmlArticle)";
        var localeIdExpr = doesntContainAutomatedFilter ? "k.LocaleId" : "CASE WHEN aloc.LocaleId IS NOT NULL THEN aloc.LocaleId ELSE k.LocaleId END";
        var isAutomaticallyTranslatedExpr = doesntContainAutomatedFilter ? "0" : "CASE WHEN aloc.ArticleId IS NOT NULL THEN 1 ELSE 0 END";

        string? similarIdsTable = string.Empty;

        bool hasSimilarArticleIds = similarArticleIds.Any();
        var articleOrder = "k.[Order]";
        var similarIdsJoin = string.Empty;
        // With similar ids, the page is ordered by each id's position in the temp table instead of
        // the article's own order. Articles outside the list get a NULL order through the LEFT
        // JOIN.
        if (hasSimilarArticleIds)
        {
            // create a table with ids to be able to search them in global search
            // without them cannot know, if article is in the ids
            // without knowing the column that links the searched row and similar ids row, there is no way to sort them in subquery
            // external articles should be merged after results are processed
            similarIdsTable = SqlQueryHelper.CreateAndFillTempTable("articleIds", similarArticleIds);
            similarIdsJoin = "LEFT JOIN #articleIds a ON a.id = k.iArticleId";
            articleOrder = "a.orderNumber AS [Order]";
        }
        
        // Computes one row per article readable by @personId, using the same aliases the OData
        // filter refers to (name, isExternal, rating, seen, LocaleId and others). This lets the
        // outer WHERE filter on them.
        var subQuery = $@"
        SELECT DISTINCT k.iArticleId id,
            {nameExpr} AS name,
            {annotationExpr} AS annotation,
            {textExpr} AS text,
            {htmlTextExpr} AS textHtml,
            k.dArticleCreated createdDate,
            k.dArticleModified modifiedDate,
            k.Removed removedDate,
            k.liArticleAuthorPersonId authorId,
            k.ModifierPersonId modifiedById,
            k.Published showToRequester,
            {localeIdExpr} AS LocaleId,
            {isAutomaticallyTranslatedExpr} AS isAutomaticallyTranslated,
            CAST(0 as bit) AS isExternal,
			CAST(KF.Rating as bit) AS rating,
			CASE WHEN KF.PersonId IS NOT NULL THEN 1 ELSE 0 END AS seen,
            {articleOrder}
        FROM tArticle k
        {similarIdsJoin}
        JOIN vKnowledgeRead r ON k.iArticleId = r.ArticleId AND r.PersonId = @personId
        {localizationJoin}
		LEFT JOIN KnowledgeFeedback KF on k.iArticleId = KF.KnowledgeId and KF.PersonId = @personId
        WHERE {GetSearchPart(queryParams, hasSimilarArticleIds)}
    ";

        // The CTE filters and pages only ids. COUNT(*) OVER() runs before OFFSET, so Total counts
        // every filtered row, not just the page. It fetches Top + 1 rows; for example, Skip 20
        // with Top 10 gives OFFSET 20 ROWS FETCH NEXT 11 ROWS ONLY. The outer select then reloads
        // full columns per id and keeps the paging order through SortOrder.
        var query = $@"
        {similarIdsTable}

        WITH ArticleIds AS
        (
            SELECT id, Total, [Order] FROM
            (
                SELECT *, {(queryParams.Count ? "COUNT(*) OVER()" : "NULL")} as Total
                FROM
                (
                    {subQuery}
                ) AllRows
                WHERE {queryParams.SqlFilter?.Sql ?? "1=1"}
            ) AllRowsFiltered
            ORDER BY [Order]
            OFFSET {queryParams.Skip} ROWS{(queryParams.Top == 0 ? "" : $" FETCH NEXT {queryParams.Top + 1} ROWS ONLY")}
        )
        SELECT DISTINCT k.iArticleId id,
            {nameExpr} AS name,
            {annotationExpr} AS annotation,
            {textExpr} AS text,
            {htmlTextExpr} AS textHtml,
            k.dArticleCreated createdDate,
            k.dArticleModified modifiedDate,
            k.Removed removedDate,
            k.liArticleAuthorPersonId authorId,
            k.ModifierPersonId modifiedById,
            k.Published showToRequester,
            k.[Order],
            {localeIdExpr} AS LocaleId,
            {isAutomaticallyTranslatedExpr} AS isAutomaticallyTranslated,
			CASE WHEN KF.PersonId IS NOT NULL THEN 1 ELSE 0 END AS seen,
			CAST(KF.Rating as bit) AS rating,
            0 as Separator,
            aids.Total,
            aids.[Order] AS SortOrder
        FROM ArticleIds aids
        JOIN tArticle k ON aids.id = k.iArticleId
        {(doesntContainAutomatedFilter ? "" : "LEFT JOIN ArticleLoc aloc ON aloc.ArticleId = aids.id AND aloc.LocaleId = @localeId AND k.LocaleId != @localeId")}
		LEFT JOIN KnowledgeFeedback KF on k.iArticleId = KF.KnowledgeId and KF.PersonId = @personId
        ORDER BY SortOrder
    ";

        return query;
    }

    /// <summary>
    /// With no search term, the condition is a neutral " 1=1", and removed articles are not
    /// excluded here. A search term adds "Removed IS NULL" as well as the text match.
    /// </summary>
    private string GetSearchPart(IQueryParams queryParams, bool hasSimilarArticleIds = false)
    {
        var searchPart = " 1=1";
        if (!string.IsNullOrEmpty(queryParams.Search))
        {
            // Uses a full text search condition when it is enabled. Otherwise it builds
            // diacritic-insensitive LIKE tests that are joined with OR; the first test has no
            // leading operator.
            if (SqlQueryHelper.GetCachedFTSEnabled())
            {
                string[] searchColumns =
                    ["sArticle", "Name", "mArticleAnnotation", "Annotation", "mArticle", "Text", "HtmlText", "HtmlArticleBinary"];
                var ftsCondition = SqlHelpers.FTSBuildCondition(queryParams.Search, searchColumns, null);
                searchPart = " (" + ftsCondition + " )";
            }
            else
            {
                searchPart = string.Format(" (1 = 1 {0} {1} {2} {3} {4} {5} {6})",
                    StringLib.LikeFilterWoDiacritics("sArticle", queryParams.Search),
                    StringLib.LikeFilterWoDiacritics("Name", queryParams.Search, "OR"),
                    StringLib.LikeFilterWoDiacritics("mArticleAnnotation", queryParams.Search, "OR"),
                    StringLib.LikeFilterWoDiacritics("Annotation", queryParams.Search, "OR"),
                    StringLib.LikeFilterWoDiacritics("mArticle", queryParams.Search, "OR"),
                    StringLib.LikeFilterWoDiacritics("Text", queryParams.Search, "OR"),
                    StringLib.LikeFilterWoDiacritics("HtmlText", queryParams.Search, "OR"));
            }

            // Articles in the similar-id temp table pass even when their text does not match the
            // term, provided they are not removed.
            if (hasSimilarArticleIds)
            {
                searchPart = " Removed IS NULL AND ((" + searchPart + ") OR k.iArticleId IN (SELECT id FROM #articleIds))";
            }
            else
            {
                searchPart = " Removed IS NULL AND " + searchPart;
            }
        }

        return searchPart;
    }

    /// <summary>
    /// Returns services grouped by article id. An article linked to several services gets all of
    /// them, and a service linked to several articles appears in each list.
    /// </summary>
    private async Task<Dictionary<int, List<Service>>> GetServicesForArticlesAsync(IEnumerable<int> articleIds,
        IReadOnlyDictionary<string, string> serviceCustomSchema, CancellationToken cancellationToken)
    {
        const string customItemsAlias = "serviceCustomItems";

        // Empty input returns at once, so no temp table or query is built for zero ids.
        if (!articleIds.Any())
        {
            return new Dictionary<int, List<Service>>();
        }

        using var scope = dbContext.GetScope();

        // Only non-removed services that have a custom-column row are returned, because both joins
        // are inner joins.
        var sql = $@"
            {SqlQueryHelper.CreateAndFillTempTable("articleIds", articleIds)}

            SELECT
                ahs.ArticleId,
                s.iHdSectionId AS Id,
                s.sHdSection AS Name,
                s.sHdSectionShort AS NameShort,
                s.mHdSectionDesc AS Description,
                s.sHdSectionEmail AS Email,
                s.sHdSectionPhone AS Phone,
                s.bHdSectionFolder AS IsFolder,
                s.ShowInServiceCatalog AS IsShownInServiceCatalogue,
                s.liHdSectionParentHdSectionId AS ParentServiceId,
                s.TargetHdSectionId AS TargetServiceId,
                s.TileColor,
                s.LibraryIconId AS IconId,
                s.nHdSectionOrder AS [Order],
                s.sHdSectionHdTicketCustomWorkflowUrl AS CustomFormUrl,
                0 AS Separator
                {SqlQueryHelper.GetCachedCustomItemsString<Service>("tHdSectionCust", customItemsAlias, columnRepository, null, false)}
            FROM ArticleHdSection ahs
            JOIN tHdSection s ON s.iHdSectionId = ahs.SectionId
            JOIN tHdSectionCust {customItemsAlias} ON s.iHdSectionId = {customItemsAlias}.liHdSectionId
            JOIN #articleIds a ON a.id = ahs.ArticleId
            WHERE s.dHdSectionRemoved IS NULL";

        var result = new Dictionary<int, List<Service>>();
        var commandDefinition = new CommandDefinition(sql, null, scope.Transaction,
            flags: CommandFlags.Buffered, cancellationToken: cancellationToken);

        // The split on "Id,Separator" maps ArticleId to the int, Id through CustomFormUrl to the
        // Service, and Separator plus the custom columns to the dynamic object. The mapper fills
        // the dictionary as a side effect, and its returned ids are discarded.
        await scope.Connection.QueryAsync<int, Service, dynamic, int>(
            commandDefinition,
            (articleId, service, customItemsDynamic) =>
            {
                IEnumerable<KeyValuePair<string, object>> customItems = customItemsDynamic;
                service.CustomItems = new CustomItemWrapper(customItems, PersonPrincipal.CurrentPersonTimezone,
                    new List<string> { "liHdSectionId" }, customItemsAlias, serviceCustomSchema);

                // Creates the article's list on first sight, so later services for the same
                // article are appended to it.
                if (!result.TryGetValue(articleId, out var services))
                {
                    result[articleId] = services = new List<Service>();
                }

                services.Add(service);
                return articleId;
            }, "Id,Separator");

        return result;
    }
}
