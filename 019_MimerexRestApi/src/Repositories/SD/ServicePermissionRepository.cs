/*
 * Lists the services on which one person holds any role, one row per service with a 0/1 flag for
 * each role, then filters, orders and pages them from OData-style parameters. GetByParamsAsync
 * builds the SQL text and adds the person id to the filter's parameters. It runs the query through
 * Dapper, which cuts every row at the Separator column and hands both halves to MapResults, which
 * pairs each permission with the optional total count.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.SD
{
    public class ServicePermissionRepository : BaseRepository, IServicePermissionRepository
    {
        public ServicePermissionRepository(IDbContext dbContext) : base(dbContext) { }

        public async Task<IEnumerable<QueryResult<ServicePermission>>> GetByParamsAsync(ODataQueryParams prms, CancellationToken cancellationToken, int userId)
        {
            string query = BuildQuery(prms, userId);

            using (var scope = dbContext.GetScope())
            {
                // When a filter is present, its own parameter dictionary is reused and extended,
                // so it must not already contain a personId key.
                var queryParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                queryParams.Add("personId", userId);
                
                return await scope.Connection.QueryAsync<ServicePermission, dynamic, QueryResult<ServicePermission>>(new CommandDefinition(query, queryParams, scope.Transaction, cancellationToken: cancellationToken), MapResults, splitOn: "Separator");
            }
        }

        private QueryResult<ServicePermission> MapResults(ServicePermission permission, dynamic totalsDynamic)
        {
            IEnumerable<KeyValuePair<string, object>> totals = totalsDynamic;
            // Dapper's dynamic row can be read as key/value pairs. Total is null when Count was
            // not requested, because the SQL then selects NULL. It is also null when the key is
            // absent, since FirstOrDefault then yields an empty pair.
            var total = totals.Where(t => t.Key == "Total").FirstOrDefault().Value as int?;

            return new QueryResult<ServicePermission>()
            {
                Result = permission,
                Total = total
            };
        }
        private string BuildQuery(IQueryParams queryParams, int? requesterId)
        {
            // Each flag is 1 exactly when its left join found a row for @personId, and the WHERE
            // keeps only services that are not removed and have at least one such row. The
            // caller's filter is applied outside the inner select, so it can use aliases such as
            // isSolver, and COUNT(*) OVER() counts the filtered rows before paging. Paging asks
            // for one row past Top: Skip 40 and Top 20 give OFFSET 40 ROWS FETCH NEXT 21 ROWS
            // ONLY.
            var sql = $@"
                SELECT * FROM 
	            (
	            SELECT *, 0 as Separator, {(queryParams.Count ? $"COUNT(*) OVER()" : "NULL")} as Total FROM
                   (
		            select ser.iHdSectionId as serviceId,
		            ser.iHdSectionId as id, -- just for order
                    case when s.id is not null then 1 when s.id is null then 0 end as isSolver, 
                    case when o.id is not null then 1 when o.id is null then 0 end as isMainSolver, 
                    case when m.id is not null then 1 when m.id is null then 0 end as isManager, 
                    case when r.id is not null then 1 when r.id is null then 0 end as isReader, 
                    case when es.PersonId is not null then 1 when es.PersonId is null then 0 end as isExceptionalSolver, 
                    case when io.PersonId is not null then 1 when io.PersonId is null then 0 end as isRequestReporter
                    from tHdSection ser
                    left join HdSectionOperator o on ser.iHdSectionId=o.HdSectionId and o.PersonId=@personId
                    left join HdSectionSolver s on ser.iHdSectionId=s.HdSectionId and s.PersonId=@personId
                    left join HdSectionManager m on m.HdSectionId=ser.iHdSectionId and m.PersonId=@personId
                    left join HdSectionReader r on r.HdSectionId=ser.iHdSectionId and r.PersonId=@personId
                    left join vHdSectionExceptionalSolver es on es.SectionId=ser.iHdSectionId and es.PersonId=@personId
                    left join vHdSectionIrregularOperator [io] on io.SectionId=ser.iHdSectionId and io.PersonId=@personId
                    where ser.dHdSectionRemoved is null and (s.id is not null or o.id is not null or m.id is not null or r.id is not null or es.PersonId is not null or io.PersonId is not null)
		            ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"} 
	            ) AllRowsFiltered
	            ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY";
            return sql;
        }
    }
}
