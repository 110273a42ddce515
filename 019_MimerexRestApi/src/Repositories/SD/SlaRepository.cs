/*
 * Returns the SLAs a person may use for each service, in that person's language, with an isDefault
 * flag from dbo.DefaultSlaId, and filters, orders and pages them from OData-style parameters.
 * BuildQuery assembles one batch. When the requested person is not the current one, the batch
 * first creates a temporary table #foundServices, fills it with services from the section
 * repository, joins against it and drops it at the end. Rows are split at the Separator column,
 * and MapResults pairs each SLA with the optional total.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.SD
{
    public class SlaRepository : BaseRepository, ISlaRepository
    {
        private IPersonService apiPersonService;
        private ISectionRepository sectionRepository;

        public SlaRepository(IDbContext dbContext, IPersonService apiPersonService, ISectionRepository sectionRepository) : base(dbContext)
        {
            this.apiPersonService = apiPersonService;
            this.sectionRepository = sectionRepository;
        }

        public async Task<IEnumerable<QueryResult<SlaForService>>> GetByParamsAsync(ODataQueryParams prms, CancellationToken cancellationToken, int userId)
        {
            var query = await BuildQuery(prms, userId);
            // The language LCID selects which localized rows of vSlaLoc are read.
            var localeId = apiPersonService.GetLanguage(userId).LCID;

            using (var scope = dbContext.GetScope())
            {
                // When a filter exists, its own dictionary receives localeId and userId, so
                // neither key may already be present in it.
                var queryParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                queryParams.Add("localeId", localeId);
                queryParams.Add("userId", userId);

                return await scope.Connection.QueryAsync<SlaForService, dynamic, QueryResult<SlaForService>>(new CommandDefinition(query, queryParams, scope.Transaction, cancellationToken: cancellationToken), MapResults, splitOn: "Separator");
            }
        }

        private QueryResult<SlaForService> MapResults(SlaForService sla, dynamic totalsDynamic)
        {
            IEnumerable<KeyValuePair<string, object>> totals = totalsDynamic;
            // Total is null when Count was not requested, because the SQL selects NULL, or when
            // the key is missing.
            var total = totals.Where(t => t.Key == "Total").FirstOrDefault().Value as int?;

            return new QueryResult<SlaForService>()
            {
                Result = sla,
                Total = total
            };
        }

        private async Task<string> BuildQuery(ODataQueryParams queryParams, int userId)
        {
            // The CTE numbers and pages only id/serviceId pairs. The outer select joins back to
            // the views for the other columns and orders by RowNum, so the page keeps the order
            // given by OrderBy. The temp-table part ends with a semicolon, which T-SQL needs
            // before WITH, and for the current person both the temp-table part and its join are
            // empty. Paging fetches Top + 1 rows: Skip 0 and Top 10 give FETCH NEXT 11.
            var sql = $@"
                {await GetAvailableServicesPart(userId)}

                WITH SlaIds AS 
                (
                SELECT id, serviceId, Total, RowNum FROM 
	                (
	                SELECT *, ROW_NUMBER() OVER(ORDER BY {queryParams.OrderBy}) as RowNum, {(queryParams.Count ? $"COUNT(*) OVER()" : "NULL")} as Total FROM
                        (
		                select iSlaId id, LocalizedSla name, LocalizedSlaDesc description, liSlaAccessHdSectionId serviceId, 
			                (case when s.iSlaId=dbo.DefaultSlaId(sa.liSlaAccessHdSectionId,@userId) then 1 else 0 end) as isDefault 
		                from vSlaAccess sa
                        {(userId != PersonPrincipal.CurrentPersonId ? $"join #foundServices fs on sa.liSlaAccessHdSectionId=fs.serviceId" : string.Empty)}
		                join vSlaLoc s on sa.liSlaAccessSlaId=s.iSlaId
		                where liSlaAccessPersonId = @userId and SlaLocaleId = @localeId
		                ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"} 
	                ) AllRowsFiltered
	                ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
                )
                SELECT 
	                iSlaId id, LocalizedSla name, LocalizedSlaDesc description, liSlaAccessHdSectionId serviceId, 
	                (case when s.iSlaId=dbo.DefaultSlaId(sa.liSlaAccessHdSectionId,@userId) then 1 else 0 end) as isDefault, 
                    0 as Separator, Total 
                FROM 
                    SlaIds
	                join vSlaAccess sa on sa.liSlaAccessSlaId=SlaIds.id and sa.liSlaAccessPersonId=@userId and sa.liSlaAccessHdSectionId=SlaIds.serviceId
	                join vSlaLoc s on SlaIds.id=s.iSlaId and s.SlaLocaleId=@localeId
                ORDER BY SlaIds.RowNum;

                {GetAvailableServicesDropPart(userId)}
                ";

            return sql;
        }

        private string GetAvailableServicesDropPart(int userId)
        {
            // No temporary table is created for the current person, so there is nothing to drop.
            if (userId == PersonPrincipal.CurrentPersonId) return string.Empty;

            return "DROP TABLE #foundServices";
        }

        private async Task<string> GetAvailableServicesPart(int userId)
        {
            if (userId == PersonPrincipal.CurrentPersonId) return string.Empty;
            var availableServices = await sectionRepository.GetServicesWithRightToCreateTicket(userId, false, null);

            var availableServicesPart = "CREATE TABLE #foundServices (serviceId int not null);";
            // Ids are written straight into the SQL as VALUES rows, so services 3 and 7 give
            // INSERT INTO #foundServices values (3), (7);. With no services the table stays empty,
            // and the join in BuildQuery then returns no SLAs.
            if (availableServices.Any()) availableServicesPart = availableServicesPart + "INSERT INTO #foundServices values " + string.Join(", ", availableServices.Select((s) => $"({s})")) + ";";

            return availableServicesPart;
        }
    }
}
