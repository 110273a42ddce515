/*
 * Reads help desk service (section) data for the REST API with Dapper, mostly as hand-built SQL
 * run in a scope taken from the injected database context. GetByParamsAsync pages services through
 * BuildQuery. When a requester is given, BuildQuery first collects the service ids open to that
 * requester (GetAvailableServices, which combines GetServicesWithRightToCreateTicket and
 * GetHomePageLinks). It loads those ids into a temporary table that the paged query joins and then
 * drops. Contact fields and custom items appear only for callers holding certain global roles. The
 * remaining methods are single lookups: id by localized name, icon, new-ticket form columns and
 * the last used service.
 */
using AK.WebApi.Models;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.ExHandling;
using Mimerex.API.Common.Get;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.ExtensionsApi;
using Mimerex.API.Settings;
using Mimerex.API.TypedDataSet.DatasetHdTableAdapters;
using Mimerex.Context.DB;
using Mimerex.Global;
using Mimerex.Hd.HdGlobal;
using Mimerex.Rest.Api.Exceptions;
using Mimerex.Rest.Api.Infrastructure;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using Mimerex.Rest.Api.Repositories.Common;
using Mimerex.Rest.Api.Repositories.Common.Implementation;
using Mimerex.Rest.Api.Repositories.People;
using Mimerex.Rest.Api.Repositories.People.Custom;
using Mimerex.Rest.Api.Trace;
using Dapper;
using Dapper.Contrib.Extensions;
using DynamicODataToSQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD.Implementation
{
    /// <summary>
    /// Repository for services, stored in the tHdSection tables and exposed through the Service
    /// model.
    /// </summary>
    class SectionRepository : BaseRepository, ISectionRepository
    {
        /// <summary>
        /// Supplies localized titles for the tHdSectionCust custom item columns.
        /// </summary>
        IColumnRepository columnRepository;
        /// <summary>
        /// Used only to check the current person's global roles.
        /// </summary>
        IPersonRightsService personRightsService;
        public SectionRepository(IDbContext dbContext, IColumnRepository columnRepository, IPersonRightsService personRightsService) : base(dbContext) { this.columnRepository = columnRepository; this.personRightsService = personRightsService; }

        /// <summary>
        /// Returns one page of services, each paired with the optional Total. The requester id
        /// narrows results to that requester's services, and null lists all services.
        /// </summary>
        public async Task<IEnumerable<QueryResult<Service>>> GetByParamsAsync(IQueryParams prms, CancellationToken cancellationToken, int? requesterId)
        {
            var sqlCommand = await BuildQuery(prms, requesterId);
            using (var scope = dbContext.GetScope())
            {
                // Filter parameters and the fixed localeId and search parameters share one
                // dictionary. Add throws if the filter already holds either key.
                var prmsDict = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                prmsDict.Add("localeId", PersonPrincipal.CurrentPersonLocaleOrDefault);
                var tz = PersonPrincipal.CurrentPersonTimezone;
                prmsDict.Add("search", String.IsNullOrEmpty(prms.Search)? "": prms.Search);

                // Dapper splits each row at every column named Separator. It maps the columns
                // before the first split to Service, the Separator and Total columns to the totals
                // row, and the rest to the custom items row.
                var result = await scope.Connection.QueryAsync<Service, dynamic, dynamic, QueryResult<Service>>(
                        new CommandDefinition(sqlCommand, prmsDict, scope.Transaction, null, null, cancellationToken: cancellationToken),
                        (sec, totalsDynamic, customItemsDynamic) => MapResults(sec, totalsDynamic, customItemsDynamic, tz), "Separator");

                // Loaded once per call so that every custom item key can be matched against the
                // column metadata by sColumn.
                var allColumns = columnRepository.GetAll(PersonPrincipal.CurrentPersonLocaleOrDefault, "tHdSectionCust");

                // Select is deferred, so the localized names are set when the caller enumerates
                // the result. A key with no matching column gets a null Name.
                result = result.Select(s =>
                {
                    s.Result.CustomItems.CustomItems = s.Result.CustomItems.CustomItems.Select(i =>
                    {
                        ((CustomItem)i.Value).Name = allColumns.FirstOrDefault(c => c.sColumn == i.Key)?.LocalizedTitle;
                        return i;
                    }).ToDictionary(i => i.Key, i => i.Value);
                    return s;
                });

                return result;
            }
        }

        /// <summary>
        /// Builds one QueryResult from a multi-mapped row. The dynamic Dapper rows are read as
        /// key/value sequences.
        /// </summary>
        private QueryResult<Service> MapResults(Service service, dynamic totalsDynamic, dynamic customItemsDynamic, TimeZoneInfo currentPersonTimezone)
        {
            IEnumerable<KeyValuePair<string, object>> customItems = customItemsDynamic;
            IEnumerable<KeyValuePair<string, object>> totals = totalsDynamic;
            // Total is an int when BuildQuery emitted COUNT(*) OVER(), and null when it emitted
            // NULL. A missing key also yields null through the default pair.
            int? totalNull = totals
                .Where(t => t.Key == "Total")
                .FirstOrDefault().Value as int?;

            // The liHdSectionId join key from tHdSectionCust is passed as not displayed, so it
            // does not surface as a custom item.
            service.CustomItems = new CustomItemWrapper(customItems, currentPersonTimezone, NotDisplayedColumns: new List<string> { "liHdSectionId" });
            return new QueryResult<Service> { Result = service, Total = totalNull };
        }

        /// <summary>
        /// True when the current person holds any of the Isd, Adm, SysAdm or TPM global roles. This
        /// decides whether queries include Email, Phone and the custom item columns.
        /// </summary>
        public bool HasUserRightToReadServices(int personId)
        {
            return personRightsService.HaveGlobalRole(
                PersonPrincipal.CurrentPersonId,
                (PersonRights.GlobalRoles.Isd |
                    PersonRights.GlobalRoles.Adm |
                    PersonRights.GlobalRoles.SysAdm |
                    PersonRights.GlobalRoles.TPM),
                true
            );
        }

        /// <summary>
        /// Builds the full SQL batch. It has the optional temp-table setup, a CTE that filters,
        /// counts and pages the ids, a final select that rejoins the page to the localized view,
        /// and the optional DROP.
        /// </summary>
        private async Task<string> BuildQuery(IQueryParams queryParams, int? requesterId)
        {
            var rightToRead = HasUserRightToReadServices(PersonPrincipal.CurrentPersonId);
            string sql;

            // Runs its own queries now to list the requester's services. Empty when requesterId is
            // null.
            var serviceCatalogueQueryPart = await ServiceCatalogueQueryPart(requesterId, queryParams.Search);

            // The inner select exposes aliased columns, so SqlFilter must use those aliases.
            // COUNT(*) OVER() counts the filtered rows before paging. OFFSET/FETCH takes Top + 1
            // rows: with Skip 20 and Top 10, rows 21 to 31 are returned. With rightToRead, the
            // inner join on tHdSectionCust keeps only sections that have a custom row. The final
            // select repeats ORDER BY because the CTE's order does not carry over.
            sql = $@"
            {serviceCatalogueQueryPart}
            WITH ServiceIds AS 
            (
            SELECT Id, Total FROM 
	            (
	            SELECT *, {(queryParams.Count ? $"COUNT(*) OVER()" : "NULL")} as Total FROM
                   (
		            SELECT 
                        iHdSectionId Id,
                        LocalizedSection [Name],
                        LocalizedSectionShort NameShort,
                        LocalizedSectionDesc [Description],

                        {(rightToRead ? $@"sHdSectionEmail Email,
                        sHdSectionPhone Phone," : string.Empty)}
                        
                        bHdSectionFolder IsFolder,
                        ShowInServiceCatalog IsShownInServiceCatalogue,
                        HomePage IsHomePageLinksFolder,
                        TargetHdSectionId TargetServiceId,
                        Keywords,
                        liHdSectionParentHdSectionId ParentServiceId,
                        TileColor,
                        LibraryIconId IconId,
                        nHdSectionOrder [Order],
                        sHdSectionNewHdTicketUrl CustomFormUrl
                        {(rightToRead ? ", customItems.*" : string.Empty)}
                    FROM
                    {(requesterId != null ? "#foundServices fs JOIN vHdSectionLoc s ON fs.serviceId = s.iHdSectionId" : "vHdSectionLoc s")}
                    {(rightToRead ? "JOIN tHdSectionCust customItems on s.iHdSectionId = customItems.liHdSectionId" : string.Empty)}
                    WHERE iHdSectionLocaleId = @localeId
		            ) AllRows WHERE {( queryParams.SqlFilter?.Sql ?? "1=1")}
	            ) AllRowsFiltered
	            ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
            )
            SELECT iHdSectionId Id, LocalizedSection [Name], LocalizedSectionShort NameShort,  LocalizedSectionDesc [Description], {(rightToRead ? $@"sHdSectionEmail Email, sHdSectionPhone Phone," : string.Empty)}
                    bHdSectionFolder IsFolder, ShowInServiceCatalog IsShownInServiceCatalogue, HomePage IsHomePageLinksFolder, Keywords, liHdSectionParentHdSectionId ParentServiceId,
                    TileColor, LibraryIconId IconId, nHdSectionOrder [Order], sHdSectionNewHdTicketUrl CustomFormUrl, TargetHdSectionId TargetServiceId,
                0 as Separator, Total, 
                0 as Separator {(rightToRead ? ", customItems.*" : string.Empty)}
            FROM 
                ServiceIds 
	            JOIN vHdSectionLoc s on s.iHdSectionId = ServiceIds.Id
                {(rightToRead ? "JOIN tHdSectionCust customItems on s.iHdSectionId = customItems.liHdSectionId" : string.Empty)}
                WHERE iHdSectionLocaleId = @localeId
                ORDER BY {queryParams.OrderBy};
            {ServiceCatalogueDropTablePart(requesterId)}";

            return sql;
        }

        /// <summary>
        /// Returns the requester's ticket-creatable services. Without a search, the home page links
        /// are added, and Union removes ids found by both queries.
        /// </summary>
        private async Task<IEnumerable<int>> GetAvailableServices(int requesterId, string searchQuery = null)
        {
            var servicesWithRightToCreateTicket = await GetServicesWithRightToCreateTicket(requesterId, searchQuery);
            var availableServices = servicesWithRightToCreateTicket;

            if (string.IsNullOrEmpty(searchQuery))
                availableServices = availableServices.Union(await GetHomePageLinks(requesterId));

            return availableServices;
        }
        /// <summary>
        /// Lists services the requester can open tickets in, through SLA access to the section or
        /// to its target. Without a search, the current person must be an operator, solver, manager
        /// or irregular operator for one of the requester's roles. With a search, the keyword or
        /// name must match and the section must be effectively shown in the catalogue. Removed
        /// sections, the home page folder and its children are always excluded. Folders are kept
        /// only when their short name or default template differs from their target.
        /// </summary>
        public async Task<IEnumerable<int>> GetServicesWithRightToCreateTicket(int requesterId, string searchQuery = null)
        {
            string sql = $@"SELECT DISTINCT  
	                S.iHdSectionId
                FROM
	                ftHdSectionAccess(@personId, @roles, 0) AvailableSections
	                join vSlaAccess SA on AvailableSections.SectionId = SA.liSlaAccessHdSectionId
	                INNER JOIN tHdSection S ON (S.iHdSectionId = SA.liSlaAccessHdSectionId OR S.TargetHdSectionId = SA.liSlaAccessHdSectionId) 
                    {(String.IsNullOrEmpty(searchQuery) ? @"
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
                    {GetSearchPart(searchQuery)}
	                {(String.IsNullOrEmpty(searchQuery) ? "(SO.PersonId IS NOT NULL OR SS.PersonId IS NOT NULL OR SM.PersonId IS NOT NULL OR IOP.PersonId IS NOT NULL) AND" : "SE.EffectiveShowInServiceCatalog = 1 AND")}
	                S.dHdSectionRemoved IS NULL AND S.HomePage != 1 AND
	                (S.liHdSectionParentHdSectionId != (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) or S.liHdSectionParentHdSectionId is null or (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1) is null) AND
	                (S.bHdSectionFolder = 0	OR (S.bHdSectionFolder = 1 AND (S.sHdSectionShort != Z.sHdSectionShort OR S.DefaultTicketTemplateId != Z.DefaultTicketTemplateId) OR (S.DefaultTicketTemplateId IS NULL AND Z.DefaultTicketTemplateId IS NOT NULL) OR (S.DefaultTicketTemplateId IS NOT NULL AND Z.DefaultTicketTemplateId IS NULL)))
                ";

            // Global roles passed to ftHdSectionAccess as one integer bit set.
            int roles = (int)(GlobalRoles.SysAdm | GlobalRoles.Adm | GlobalRoles.Isd);
            // The service desk operator role is added only when people look up their own services.
            if (PersonPrincipal.CurrentPersonId == requesterId)
                roles += (int)GlobalRoles.ServiceDeskOperator;

            using (var scope = dbContext.GetScope())
            {
                var result = await scope.Connection.QueryAsync<int>(sql, new { personId = PersonPrincipal.CurrentPersonId, requesterId = requesterId, roles = roles, localeId = PersonPrincipal.CurrentPersonLocaleOrDefault }, scope.Transaction);
                return result;
            }
        }

        /// <summary>
        /// Returns an empty string for no search, so the WHERE clause goes straight on to the next
        /// condition. Otherwise it returns a bracketed StringLib filter over SL keywords and SL
        /// name (the name filter joined with OR), prefixed with 1=1 and followed by AND. It relies
        /// on the SL alias from the search branch.
        /// </summary>
        private string GetSearchPart(string searchQuery)
        {
            string searchPart = string.Empty;

            if (!string.IsNullOrEmpty(searchQuery))
            {
                searchPart = $"({"1=1 " + StringLib.LikeFilterWoDiacritics("SL.HdSectionKeywords", searchQuery)} {StringLib.LikeFilterWoDiacritics("SL.HdSection", searchQuery, "OR")}) AND";
            }

            return searchPart;
        }

        /// <summary>
        /// Three unioned sets: children of the home page folder that the requester has SLA access
        /// to directly, the same through their target section, and the home page folder itself
        /// whatever the access. Removed sections are skipped in all three.
        /// </summary>
        private async Task<IEnumerable<int>> GetHomePageLinks(int requesterId)
        {
            using (var scope = dbContext.GetScope())
            {
                var result = await scope.Connection.QueryAsync<int>($@"SELECT hds.iHdSectionId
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
                        ", new { requesterId = requesterId }, scope.Transaction);
                return result;
            }
        }

        /// <summary>
        /// Emits the DROP only when ServiceCatalogueQueryPart created the temp table, so that the
        /// CREATE and the DROP stay paired.
        /// </summary>
        private dynamic ServiceCatalogueDropTablePart(int? requesterId)
        {
            if (!requesterId.HasValue)
                return string.Empty;

            return "DROP TABLE #foundServices";
        }

        /// <summary>
        /// Creates #foundServices and fills it with the requester's service ids. BuildQuery joins
        /// it in place of the whole view.
        /// </summary>
        private async Task<string> ServiceCatalogueQueryPart(int? requesterId, string searchQuery)
        {
            if (!requesterId.HasValue)
                return string.Empty;

            var availableServices = (await GetAvailableServices(requesterId.Value, searchQuery)).ToList();
            // With no ids, the 0 still produces one INSERT with a values list, so the table
            // creation and the inserts stay valid SQL.
            if (!availableServices.Any())
                availableServices.Add(0);

            // Ids are inserted in groups of 1000, the SQL Server limit for rows in one VALUES
            // list. For example, 2500 ids give three INSERT statements with 1000, 1000 and 500
            // rows, since the index divided by 1000 gives groups 0, 1 and 2. The ids are ints, so
            // they are written as literals.
            var inserts = string.Join(Environment.NewLine, availableServices
                .Select((s, i) => new { s, i })
                .GroupBy(x => x.i / 1000)
                .Select(g => "INSERT INTO #foundServices values " + string.Join(", ", g.Select(x => $"({x.s})")) + ";"));

            return $@"
                CREATE TABLE #foundServices (serviceId int not null);
                {inserts}
            ";
        }

        /// <summary>
        /// Exact match on the localized name in the given locale. No match gives 0, because Dapper
        /// turns a null scalar into default(int).
        /// </summary>
        public async Task<int> GetIdByLocalizedName(string serviceName, int localeId)
        {
            using (var scope = dbContext.GetScope())
            {
                var result = await scope.Connection.ExecuteScalarAsync<int>("select iHdSectionId from vHdSectionLoc WHERE LocalizedSection = @serviceName and iHdSectionLocaleId=@localeId", new { localeId = localeId, serviceName = serviceName }, scope.Transaction);
                return result;
            }
        }

        /// <summary>
        /// Loads the LibraryIcon whose key equals the given value through Dapper.Contrib. Returns
        /// null when no row has that key.
        /// </summary>
        public async Task<LibraryIcon> GetSectionIcon(int? sectionId)
        {
            using (var scope = dbContext.GetScope())
            {
                var result = await scope.Connection.GetAsync<LibraryIcon>(sectionId, scope.Transaction);
                return result;
            }
        }

        /// <summary>
        /// Returns the service's new-ticket form columns, localized and ordered. IsSystem flags the
        /// fixed built-in columns.
        /// </summary>
        public async Task<IEnumerable<NewRequestColumn>> GetFormColumns(int serviceId)
        {
            using (var scope = dbContext.GetScope())
            {
                // The TicketState join keeps rows only when the section's ticket type has a state
                // with the on-creation behaviour. Columns marked removed are left out.
                const string sql = @"select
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
                        T.[Required] as [Required],
	                    CASE WHEN sColumn = '@Attachments' or sColumn = 'liHdTicketSlaId' or sColumn = 'sHdTicket' or sColumn = '@Description' or sColumn = 'RequestedForPersonId' or sColumn = 'Objects' THEN 1 ELSE 0 END IsSystem
                    from NewTicketFormColumn T
                    join tHdSection S on T.SectionId=S.iHdSectionId
                    join vColumnLoc C on T.ColumnId = C.iColumnId and C.ColumnLocaleId= @localeId
                    join TicketState TS on TS.TicketTypeId = S.TicketTypeId and TS.TicketStateBehaviorId = @behaviourId
                    where T.SectionId = @serviceId and C.Removed is null
                    order by [Order]";

                var result = await scope.Connection.QueryAsync<NewRequestColumn>(sql, new { localeId = PersonPrincipal.CurrentPersonLocaleOrDefault, serviceId = serviceId, behaviourId = TicketStateBehavior.BehaviorId.OnCreation }, scope.Transaction);

                return result;
            }
        }

        /// <summary>
        /// Most recently used service of the person by LastUsed. Returns 0 when the person has no
        /// usage rows.
        /// </summary>
        public async Task<int> GetLastUsedServiceId(int personId)
        {
            using (var scope = dbContext.GetScope())
            {
                var result = await scope.Connection.ExecuteScalarAsync<int>(@"
                    SELECT TOP 1 HdSectionId FROM OperatorServiceUsage WHERE PersonId = @personId ORDER BY LastUsed DESC
                ", new { personId = personId }, scope.Transaction);

                return result;
            }
        }
    }
}
