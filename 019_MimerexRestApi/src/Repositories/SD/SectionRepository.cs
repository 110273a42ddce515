/*
 * Reads helpdesk sections, returned as Service records, from a SQL Server database through Dapper,
 * with each query run on the connection and transaction of a scope from dbContext. The main path
 * is GetByParamsAsync. It calls BuildQuery, which first checks the current person's global role
 * and, when a requester is given, gathers the section ids that requester may use into a temporary
 * table. The generated batch pages the filtered sections, and Dapper splits each row into the
 * service, its total and its custom items, which MapResults combines. The remaining public methods
 * are single-query lookups by name, icon, form columns, recent use or object class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Models;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;
using BehaviorId = Mimerex.API.Common.Model.Database.TicketStateBehavior.BehaviorId;
using Object = System.Object;
using Mimerex.RestApi.Models.SD;
using System.Collections;

namespace Mimerex.RestApi.Repositories.SD
{
    class SectionRepository : BaseRepository, ISectionRepository
    {
        /// <summary>
        /// Supplies the custom column definitions of tHdSectionCust, both for mapping results and
        /// for the custom-item SELECT lists built in BuildQuery.
        /// </summary>
        private IColumnRepository columnRepository;

        /// <summary>
        /// Used only by HasUserRightToReadServices to check the ServiceCatalog global role.
        /// </summary>
        private IPersonRightsService personRightsService;

        public SectionRepository(IDbContext dbContext, IColumnRepository columnRepository, IPersonRightsService personRightsService) :
            base(dbContext)
        {
            this.columnRepository = columnRepository;
            this.personRightsService = personRightsService;
        }

        public async Task<IEnumerable<QueryResult<Service>>> GetByParamsAsync(IQueryParams prms, IEnumerable<int> similarSectionIds, CancellationToken cancellationToken, int? requesterId, bool includeFolders = false)
        {
            // The SQL is built before a scope is opened here, but BuildQuery may already run its
            // own queries through GetAvailableServices to fill the temporary table.
            var query = await BuildQuery(prms, includeFolders, requesterId, similarSectionIds);

            using (var scope = dbContext.GetScope())
            {
                var localeId = PersonPrincipal.CurrentPersonLocaleOrDefault;

                // The parameters are added to the filter's own dictionary when one exists, so the
                // filter SQL and the generated query share @localeId and @search.
                IDictionary<string, object> dynParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                dynParams.Add("localeId", localeId);
                var tz = PersonPrincipal.CurrentPersonTimezone;
                var allColumns = columnRepository.GetAll(localeId, "tHdSectionCust", true);
                dynParams.Add("search", !string.IsNullOrEmpty(prms.Search) ? prms.Search : "");

                // splitOn "Separator" cuts each row at every column named Separator. The columns
                // before the first cut map to Service, the Separator and Total columns go to
                // totals, and the last Separator plus the custom columns go to customItems.
                var queryResult = await scope.Connection.QueryAsync<Service, dynamic, dynamic, QueryResult<Service>>(
                    new CommandDefinition(
                        query,
                        parameters: dynParams,
                        transaction: scope.Transaction,
                        cancellationToken: cancellationToken),
                    map: (service, totals, customItems) => MapResults(service, totals, customItems, tz, CustomItemHelper.GetColumnTypeMap(allColumns))
                    , splitOn: "Separator"
                );
                // The mapped rows are passed together with all custom column definitions, and the
                // output of this step is what the caller receives.
                var results = CustomItemHelper.PrepareCustomColumns(queryResult, allColumns);
                return results;
            }
        }

        /// <summary>
        /// Builds one paged result row. The total is read from the Total column, and the remaining
        /// dynamic columns are wrapped as custom items in the current person's time zone.
        /// </summary>
        private QueryResult<Service> MapResults(Service service, dynamic totalsDynamic, dynamic customItemsDynamic, TimeZoneInfo currentPersonTimezone, IReadOnlyDictionary<string, string> customSchema)
        {
            IEnumerable<KeyValuePair<string, object>> customItems = customItemsDynamic;
            IEnumerable<KeyValuePair<string, object>> totalsAndOrder = totalsDynamic;
            // Total is NULL when the query was built without a count, so the cast yields null. The
            // same happens if the key is absent, because FirstOrDefault then gives a pair whose
            // Value is null.
            var total = totalsAndOrder.Where(t => t.Key == "Total").FirstOrDefault().Value as int?;

            service.CustomItems = new CustomItemWrapper(customItems, currentPersonTimezone, new List<string>() { "liHdSectionId" }, CustTableName, customSchema);
            return new QueryResult<Service>()
            {
                Result = service,
                Total = total
            };
        }

        /// <summary>
        /// The answer comes from the rights service for the current person's id. BuildQuery uses it
        /// to decide whether email, phone and the custom-item columns and join are part of the SQL.
        /// </summary>
        public bool HasUserRightToReadServices(int personId)
        {
            return personRightsService.HaveGlobalRole(PersonPrincipal.CurrentPersonId, GlobalRoles.ServiceCatalog, true);
        }

        /// <summary>
        /// Produces one batch with up to three parts. An optional prefix creates and fills
        /// #foundServices, then a CTE picks the ids of one filtered, ordered page, then the final
        /// SELECT re-reads those sections in full. When a requester was given, the batch ends by
        /// dropping the table.
        /// </summary>
        private async Task<string> BuildQuery(IQueryParams queryParams,  bool includeFolders, int? requesterId, IEnumerable<int> similarSectionIds)
        {
            var rightToRead = HasUserRightToReadServices(PersonPrincipal.CurrentPersonId);

            // COUNT(*) OVER() runs after the filter but before OFFSET, so Total counts every
            // filtered row and not just the page. Paging fetches Top + 1 rows: with Skip 20 and
            // Top 10, rows 21 to 31 come back. OrderBy is used in both the CTE and the final
            // SELECT, so it must name columns valid in both. The filter SQL refers to the aliased
            // names of AllRows. When rightToRead is true, the inner join to tHdSectionCust keeps
            // only sections that have a custom row.
            var query = $@"
            {await ServiceCatalogueQueryPart(requesterId, includeFolders, queryParams.Search, similarSectionIds)}

            WITH ServiceIds AS 
            (
            SELECT id, Total FROM 
	            (
	            SELECT *, {(queryParams.Count ? $"COUNT(*) OVER()" : $"NULL")} as Total FROM
                   (
		            SELECT 
                        iHdSectionId id,
                        LocalizedSection [name],
                        LocalizedSectionShort nameShort,
                        LocalizedSectionDesc [description],
                        LocalizedSectionDescriptionHtml descriptionHtml,

                        {(rightToRead ? "sHdSectionEmail email,\r\n                        sHdSectionPhone phone," : string.Empty)}
                        
                        bHdSectionFolder isFolder,
                        ShowInServiceCatalog isShownInServiceCatalogue,
                        HomePage isHomePageLinksFolder,
                        TargetHdSectionId targetServiceId,
                        Keywords keywords,
                        liHdSectionParentHdSectionId parentServiceId,
                        TileColor tileColor,
                        LibraryIconId iconId,
                        nHdSectionOrder [Order],
                        sHdSectionNewHdTicketUrl customFormUrl
                        {(rightToRead ? SqlQueryHelper.GetCachedCustomItemsString<Service>("tHdSectionCust", CustTableName, columnRepository ) : string.Empty)}
                    FROM
                    {(requesterId.HasValue ? $"#foundServices fs JOIN vHdSectionLoc s ON fs.serviceId = s.iHdSectionId" : $"vHdSectionLoc s")}
                    {(rightToRead ? $"JOIN tHdSectionCust customItems on s.iHdSectionId = customItems.liHdSectionId": string.Empty)}
                    WHERE iHdSectionLocaleId = @localeId
		            ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"}
	            ) AllRowsFiltered
	            ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
            )
            SELECT iHdSectionId id, LocalizedSection [name], LocalizedSectionShort nameShort,  LocalizedSectionDesc [description], LocalizedSectionDescriptionHtml descriptionHtml,
                    {(rightToRead ? "sHdSectionEmail email, sHdSectionPhone phone," : string.Empty)}
                    bHdSectionFolder isFolder, ShowInServiceCatalog isShownInServiceCatalogue, HomePage isHomePageLinksFolder, Keywords keywords, liHdSectionParentHdSectionId parentServiceId,
                    TileColor tileColor, LibraryIconId iconId, nHdSectionOrder [Order], sHdSectionNewHdTicketUrl customFormUrl, TargetHdSectionId targetServiceId,
                0 as Separator, Total, 
                0 as Separator {(rightToRead ? SqlQueryHelper.GetCachedCustomItemsString<Service>("tHdSectionCust", CustTableName, columnRepository, skipClassId: false) : string.Empty)}
            FROM 
                ServiceIds 
	            JOIN vHdSectionLoc s on s.iHdSectionId = ServiceIds.id
                {(rightToRead ? $"JOIN tHdSectionCust customItems on s.iHdSectionId = customItems.liHdSectionId" : string.Empty)}
                WHERE iHdSectionLocaleId = @localeId
                ORDER BY {queryParams.OrderBy};
            {ServiceCatalogueDropTablePart(requesterId)}";

            return query;
        }

        /// <summary>
        /// A search only returns sections that match it. Without a search, the home page links are
        /// unioned in, and Union also removes duplicate ids.
        /// </summary>
        private async Task<IEnumerable<int>> GetAvailableServices(int requesterId, bool includeFolders, string searchQuery = null)
        {

            var serviceCatalogResult = await GetServicesWithRightToCreateTicket(requesterId, includeFolders, searchQuery);

            if (string.IsNullOrEmpty(searchQuery))
            {
                return serviceCatalogResult.Union(await GetHomePageLinks(requesterId));
            }

            return serviceCatalogResult;
        }

        /// <summary>
        /// A section qualifies when it or its target section appears in vSlaAccess for the
        /// requester. It must also be reachable through ftHdSectionAccess for the current person.
        /// Without a search, the current person must be an operator, solver, manager or irregular
        /// operator of the section for one of the requester's roles, or be the requester. With a
        /// search, the section must match the text and have EffectiveShowInServiceCatalog = 1.
        /// </summary>
        public async Task<IEnumerable<int>> GetServicesWithRightToCreateTicket(int requesterId, bool includeFolders, string searchQuery = null)
        {
            // When folders are excluded, plain sections are kept. A folder is kept only when its
            // short name or default ticket template differs from those of its target section Z,
            // including the case where exactly one of the two templates is null.
            var filterSlaAccessServiceCondition = includeFolders ? "" : @"AND (S.bHdSectionFolder = 0 OR
                                (S.bHdSectionFolder = 1 AND
                                 (S.sHdSectionShort != Z.sHdSectionShort
                                    OR
                                  S.DefaultTicketTemplateId != Z.DefaultTicketTemplateId)
                                 OR
                                 (S.DefaultTicketTemplateId is null AND Z.DefaultTicketTemplateId is not null)
                                 OR
                                 (S.DefaultTicketTemplateId is not null AND Z.DefaultTicketTemplateId is null)
                                 ))";

            // Removed sections and the home page section are excluded, and so are direct children
            // of the home page section. The subselects let the rule pass when a section has no
            // parent or when no home page section exists.
            var query = $@"SELECT DISTINCT  
	                S.iHdSectionId
                FROM
	                ftHdSectionAccess(@personId, @roles, 0) AvailableSections
	                join vSlaAccess SA on AvailableSections.SectionId = SA.liSlaAccessHdSectionId
	                INNER JOIN tHdSection S ON (S.iHdSectionId = SA.liSlaAccessHdSectionId OR S.TargetHdSectionId = SA.liSlaAccessHdSectionId) 
                    {(string.IsNullOrEmpty(searchQuery) ? @"
                        LEFT JOIN vHdSectionOperator SO ON SO.HdSectionId = SA.liSlaAccessHdSectionId AND SO.PersonId = @personId AND SO.RequesterRoleId IN (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId )
	                    LEFT JOIN HdSectionSolver SS ON SS.HdSectionId = SA.liSlaAccessHdSectionId AND SS.PersonId = @personId AND SS.RequesterRoleId IN (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId )
	                    LEFT JOIN HdSectionManager SM ON SM.HdSectionId = SA.liSlaAccessHdSectionId AND SM.PersonId = @personId AND SM.RequesterRoleId IN (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId )
	                    LEFT JOIN vHdSectionIrregularOperator IOP ON IOP.SectionId = SA.liSlaAccessHdSectionId AND IOP.PersonId = @personId AND IOP.RequesterRoleId IN (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId )
                    " : @"
                        LEFT JOIN HdSectionLoc SL ON SL.HdSectionId = S.iHdSectionId AND SL.LocaleId=@localeId
                        LEFT JOIN vHdSectionEffectiveShowInServiceCatalog SE on SE.iHdSectionId = S.iHdSectionId
                    ")}
	                LEFT JOIN vHdSectionLoc Z ON S.TargetHdSectionId = Z.iHdSectionId
                WHERE				
	                liSlaAccessPersonId = @requesterId AND
                    {this.GetSearchPart(searchQuery)}
	                {(string.IsNullOrEmpty(searchQuery) ? "(SO.PersonId IS NOT NULL OR SS.PersonId IS NOT NULL OR SM.PersonId IS NOT NULL OR IOP.PersonId IS NOT NULL OR @personId = @requesterId) AND" : "SE.EffectiveShowInServiceCatalog = 1 AND")}
	                S.dHdSectionRemoved is null AND S.HomePage != 1 AND
	                (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) is null)
	                {filterSlaAccessServiceCondition}";

            // The value passed as @roles starts at 71 and becomes 87 when the current person is
            // also the requester.
            var admin = 71;
            if (PersonPrincipal.CurrentPersonId == requesterId)
                admin += 16;

            using (var scope = dbContext.GetScope())
            {                
                return await scope.Connection.QueryAsync<int>(
                    sql: query,
                    param: new { personId = PersonPrincipal.CurrentPersonId, requesterId = requesterId, roles = admin, localeId = PersonPrincipal.CurrentPersonLocaleOrDefault },
                    transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no search. Otherwise it returns a parenthesised
        /// keyword-or-name condition that ends in AND, so it must be followed by another condition.
        /// In the query it is always followed by the EffectiveShowInServiceCatalog check.
        /// </summary>
        private string GetSearchPart(string searchQuery)
        {
            var sectionsWithSearch = string.Empty;
            if (!string.IsNullOrEmpty(searchQuery))
                sectionsWithSearch = $@"(1=1 {StringLib.LikeFilterWoDiacritics("SL.HdSectionKeywords", searchQuery)} {
                    StringLib.LikeFilterWoDiacritics("SL.HdSection", searchQuery, "OR")}) AND";
            return sectionsWithSearch;
        }

        /// <summary>
        /// Unions three sets. The first holds children of the home page section that the requester
        /// reaches directly through vSlaAccess. The second holds children whose target section the
        /// requester reaches. The third holds the home page section itself. The equality with the
        /// subquery needs at most one section flagged HomePage = 1.
        /// </summary>
        private async Task<IEnumerable<int>> GetHomePageLinks(int requesterId)
        {
            const string queryForHomePageLinks = @"SELECT hds.iHdSectionId
                        FROM tHdSection hds
                        join vSlaAccess sla on hds.iHdSectionId = sla.liSlaAccessHdSectionId
                        WHERE(hds.liHdSectionParentHdSectionId = (select iHdSectionId from tHdSection where HomePage = 1) ) AND hds.dHdSectionRemoved is null and sla.liSlaAccessPersonId = @requesterId
                        GROUP by iHdSectionId

                        UNION

                        SELECT hds.iHdSectionId
                        FROM tHdSection hds
                        join vSlaAccess sla on hds.TargetHdSectionId = sla.liSlaAccessHdSectionId
                        WHERE(hds.liHdSectionParentHdSectionId = (select iHdSectionId from tHdSection where HomePage = 1) ) AND hds.dHdSectionRemoved is null and sla.liSlaAccessPersonId = @requesterId
                        GROUP by iHdSectionId

                        UNION
                        
                        -- We want always return Links on home page folder
                        SELECT hds.iHdSectionId
                        FROM tHdSection hds
                        WHERE HomePage = 1 AND hds.dHdSectionRemoved is null
                        GROUP by iHdSectionId
                        ";

            using (var scope = dbContext.GetScope())
            {
                return await scope.Connection.QueryAsync<int>(sql: queryForHomePageLinks, new
                {
                    requesterId = requesterId
                },
                    transaction: scope.Transaction);
            }
        }
        
        /// <summary>
        /// Returns the drop statement only when a requester was given, matching
        /// ServiceCatalogueQueryPart, which creates #foundServices only in that case.
        /// </summary>
        private Object ServiceCatalogueDropTablePart(int? requesterId)
        {
            if (!requesterId.HasValue)
                return string.Empty;

            return $@"DROP TABLE #foundServices";
        }

        /// <summary>
        /// Returns nothing without a requester, and BuildQuery then reads vHdSectionLoc directly.
        /// Otherwise the requester's available ids and the similar section ids go into
        /// #foundServices, which BuildQuery joins. Each statement ends in a semicolon, which the
        /// following WITH of the CTE requires.
        /// </summary>
        private async Task<string> ServiceCatalogueQueryPart(int? requesterId, bool includeFolders, string searchQuery, IEnumerable<int> similiarSections)
        {
            if (!requesterId.HasValue)
                return string.Empty;

            var availableSections = (await GetAvailableServices(requesterId.Value, includeFolders, searchQuery)).ToList();
            if (!availableSections.Any())
            {
                availableSections.Add(0);
            }

            // The similar ids are appended even when the placeholder 0 was added, and duplicates
            // are removed. Available ids [] and similar ids [5, 5, 7] become [0, 5, 7]. For 2500
            // ids, three INSERTs of 1000, 1000 and 500 rows are written.
            availableSections.AddRange(similiarSections);
            availableSections = availableSections.Distinct().ToList();

            // Service ids are integers from the database or the caller, so they are written
            // straight into the INSERT; one row is produced per id, so an empty list would give
            // invalid SQL, which is why at least one id is always present. One INSERT takes at
            // most 1000 rows, so the ids go in blocks of 1000.
            return $@"
                CREATE TABLE #foundServices (serviceId int not null);
                " + string.Join(Environment.NewLine, availableSections.Chunk(1000).Select(block => "INSERT INTO #foundServices values " + string.Join(", ", block.Select(s => $"({s})")) + ";")) + @"
            ";

        }

        /// <summary>
        /// Matches the exact localized name in the given locale. When no row matches,
        /// ExecuteScalarAsync&lt;int&gt; yields 0, and when several rows match, the first value is
        /// returned.
        /// </summary>
        public async Task<int> GetIdByLocalizedName(string serviceName, int localeId)
        {
            const string query = @"select iHdSectionId from vHdSectionLoc WHERE LocalizedSection = @serviceName and iHdSectionLocaleId=@localeId";

            using (var scope = dbContext.GetScope())
            {
                return await scope.Connection.ExecuteScalarAsync<int>(query, new
                {
                    localeId = localeId,
                    serviceName = serviceName
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Dapper.Contrib's GetAsync loads the LibraryIcon row whose key equals iconId.
        /// </summary>
        public async Task<LibraryIcon> GetSectionIcon(int? iconId)
        {
            using (var scope = dbContext.GetScope())
            {
                return await scope.Connection.GetAsync<LibraryIcon>(iconId, scope.Transaction);
            }
        }

        /// <summary>
        /// Lists the columns of the new-ticket form for one section in the current person's locale,
        /// sorted by Order, leaving out removed columns. A row only appears when the section's
        /// ticket type has a state with the New behavior. IsSystem is 1 for a fixed set of column
        /// names, such as attachments, description and SLA.
        /// </summary>
        public async Task<IEnumerable<NewRequestColumn>> GetFormColumns(int serviceId)
        {
            using (var scope = dbContext.GetScope())
            {
                var query = @"select
                        T.ColumnId as Id,
                        C.LocalizedTitle as Name,
	                    C.sColumn as DbName,
	                    C.sTable as DbTable,
	                    C.LocalizedDescription Description,
                        C.Type,
	                    C.MaxLength,
	                    C.bUseColumnValue HasValueList,
                        T.[Order],
                        C.sTable as TableName,
                        C.sColumn as ColumnName,
                        T.[Required] as [IsRequired],
	                    CASE WHEN sColumn = '@Attachments' or sColumn = 'liHdTicketSlaId' or sColumn = 'sHdTicket' or sColumn = '@Description' or sColumn = 'RequestedForPersonId' or sColumn = 'Objects' THEN 1 ELSE 0 END IsSystem
                    from NewTicketFormColumn T
                    join tHdSection S on T.SectionId=S.iHdSectionId
                    join vColumnLoc C on T.ColumnId = C.iColumnId and C.ColumnLocaleId= @localeId
                    join TicketState TS on TS.TicketTypeId = S.TicketTypeId and TS.TicketStateBehaviorId = @behaviourId
                    where T.SectionId = @serviceId and C.Removed is null
                    order by [Order]";

                return await scope.Connection.QueryAsync<NewRequestColumn>(query, new
                {
                    serviceId,
                    localeId = PersonPrincipal.CurrentPersonLocaleOrDefault,
                    behaviourId = BehaviorId.New
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the section this person used most recently by LastUsed, skipping removed
        /// sections. When there is none, ExecuteScalarAsync&lt;int&gt; yields 0.
        /// </summary>
        public async Task<int> GetLastUsedServiceId(int personId)
        {
            using (var scope = dbContext.GetScope())
            {
                return await scope.Connection.ExecuteScalarAsync<int>(@"
			        SELECT TOP 1 HdSectionId FROM OperatorServiceUsage osu
                    JOIN tHdSection ts ON osu.HdSectionId = ts.iHdSectionId
                    WHERE osu.PersonId = @personId AND ts.dHdSectionRemoved IS null ORDER BY LastUsed DESC
                ", new
                {
                    personId
                }, scope.Transaction);
            }
        }

        public async Task<IEnumerable<Service>> GetSectionsForObjectClasses(IEnumerable<int> objectKindIds, int personId, int localeId)
        {
            using (var scope = dbContext.GetScope())
            {
                return await scope.Connection.QueryAsync<Service>(@"
 select distinct
     s.iHdSectionId AS [id],
    SNC.NodeClassId AS [objectKindId],
    s.LocalizedSection        AS [name],
    s.LocalizedSectionShort   AS [nameShort],
    s.LocalizedSectionDesc    AS [description],
    s.sHdSectionEmail         AS [email],
    s.sHdSectionPhone         AS [phone],
    s.bHdSectionFolder        AS [isFolder],
    s.ShowInServiceCatalog    AS [isShownInServiceCatalogue],
    s.HomePage                AS [isHomePageLinksFolder],
    s.TargetHdSectionId       AS [targetServiceId],
    s.Keywords                AS [keywords],
    s.liHdSectionParentHdSectionId AS [parentServiceId],
    s.TileColor               AS [tileColor],
    s.LibraryIconId           AS [iconId],
    s.nHdSectionOrder         AS [order],
    s.sHdSectionNewHdTicketUrl AS [customFormUrl]
from vHdSectionLoc s
join HdSectionNodeClassMyAssets SNC on SNC.HdSectionId = iHdSectionId
join vSlaAccess on liSlaAccessHdSectionId = HdSectionId
where 
    NodeClassId in @objectKindIds
    and liSlaAccessPersonId = @personId
    and iHdSectionLocaleId = @localeId
    and dHdSectionRemoved is null
order by [order], [nameShort]
", new { objectKindIds, personId, localeId }, scope.Transaction
                    );
            }
        }
    }
}
