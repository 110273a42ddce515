/*
 * Reads a page of SNMP device type mappings, each pairing a description regex with an object type
 * id. GetByParamsAsync builds the SQL with BuildQuery and runs it through a CommandDefinition, so
 * the caller's cancellation token reaches the database call. Dapper splits each row at Total, and
 * MapResults pairs each mapping with the optional filtered count.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM;

public class SnmpObjectTypeRepository : BaseRepository, ISnmpObjectTypeRepository
{
    public SnmpObjectTypeRepository(IDbContext dbContext) : base(dbContext) { }

    public async Task<IEnumerable<QueryResult<SnmpObjectType>>> GetByParamsAsync(ODataQueryParams prms, CancellationToken cancellationToken)
    {
        string query = BuildQuery(prms);

        var dprms = prms.SqlFilter?.Params ?? new Dictionary<string, object?>();
        using var scope = dbContext.GetScope();
        var result = await scope.Connection.QueryAsync<SnmpObjectType, int?, QueryResult<SnmpObjectType>>(new CommandDefinition(
            query,
            dprms,
            scope.Transaction,
            cancellationToken: cancellationToken
        ), MapResults<SnmpObjectType>, splitOn: "Total");
        return result;
    }

    private string BuildQuery(IQueryParams queryParams)
    {
        // The TypeIds CTE filters, counts and pages only ids, with Top + 1 rows, and the outer
        // select joins them back to SnmpDeviceTypeMap. The outer ORDER BY repeats the ordering
        // because a join does not keep row order. It can reuse the same expression because the
        // outer aliases id, regex and objectTypeId match the inner ones.
        var query = $@"
            WITH TypeIds AS 
            (
            SELECT id, Total FROM
            (
                SELECT *, {(queryParams.Count ? "COUNT(*) OVER()" : "NULL")} as Total FROM
                (
                    SELECT
                        id,
			            SysDescrRegex regex,
			            ClassId objectTypeId
                    FROM SnmpDeviceTypeMap
                ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"} 
            ) AllRowsFiltered
            ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
            )
            SELECT
                snmp.id id,
	            SysDescrRegex regex,
	            ClassId objectTypeId,
                Total
            FROM TypeIds tids
            JOIN SnmpDeviceTypeMap snmp on tids.id = snmp.id
            ORDER BY {queryParams.OrderBy}
            ";
        return query;
    }

}
