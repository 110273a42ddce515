/*
 * Reads active nodes that have a non-empty risk level, together with their class name and risk
 * fields, and can report how many rows match. GetQuery builds the SQL text, runs it through Dapper
 * inside the context's scope and transaction with any filter parameters, and splits each row into
 * the record and its total. Each result therefore carries one object plus an optional count.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Query;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.Query.Interfaces;

using Dapper;

using System.Data;

namespace Mimerex.RestApi.Repositories.Query;

public class ObjectRiskManagementRepository : BaseRepository, IObjectRiskManagementRepository
{
    /// <summary>
    /// Passed as the Dapper command timeout, which is in seconds.
    /// </summary>
    private const int QueryCommandTimeout = 300;

    public ObjectRiskManagementRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public async Task<IEnumerable<QueryResult<ObjectRiskManagement>>> GetQuery(IQueryParams prms, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();

        var query = BuildQuery(prms);
        // The split at "Total" maps every earlier column to ObjectRiskManagement and Total to
        // int?; buffering reads all rows before the scope is disposed.
        var items = await scope.Connection.QueryAsync<ObjectRiskManagement, int?, QueryResult<ObjectRiskManagement>>(new CommandDefinition(query, prms.SqlFilter?.Params, scope.Transaction, QueryCommandTimeout, flags: CommandFlags.Buffered, cancellationToken: cancellationToken),
            (r, total) => new QueryResult<ObjectRiskManagement> { Result = r, Total = total }, splitOn: "Total");
        return items;
    }

    private string BuildQuery(IQueryParams prms)
    {
        // With Count set, COUNT(*) OVER () puts the full row count on each row, so 40 matching
        // nodes give Total 40 on every row; otherwise Total is NULL. Nodes with no NodeCust row
        // drop out, since their RiskLevel is NULL.
        return $@"
            SELECT *, {(prms.Count ? "COUNT(*) OVER ()" : "NULL")} as Total FROM
                (SELECT
	                n.intNodeId [id],
	                n.txtName [Object name],
	                c.txtClass [Object kind],
	                nc.AssetCyberSecurityCategory [Asset cyber security category],
	                nc.Confidentiality [Confidentiality],
	                nc.Integrity [Integrity],
	                nc.[Availability] [Availability],
	                round(nc.TotalAssetValue, 1) [Total asset value],
	                nc.RiskLevel [Risk level]
                FROM tblNode n
                LEFT JOIN vClass c ON n.lintClassId = c.intClassId
                LEFT JOIN NodeCust nc ON n.intNodeId = nc.NodeId
                WHERE
	                n.IsActive = 1
	                AND nc.RiskLevel IS NOT NULL AND nc.RiskLevel <> N'' ) AllRows";
    }
}
