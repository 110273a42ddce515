/*
 * Reads a page of object types, which are class rows joined with their localized names.
 * GetByParamsAsync builds the SQL with BuildQuery and runs it with the filter parameters inside a
 * database scope. Dapper splits each row at the Total column, and MapResults pairs the object type
 * with its optional count.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;
using Mimerex.RestApi.Infrastructure;

namespace Mimerex.RestApi.Repositories.AM;

public class ObjectTypeRepository : BaseRepository, IObjectTypeRepository
{
    public ObjectTypeRepository(IDbContext dbContext) : base(dbContext) { }

    public async Task<IEnumerable<QueryResult<ObjectType>>> GetByParamsAsync(IQueryParams prms)
    {
        // A missing filter gives an empty parameter set, which matches the "1=1" fallback in
        // BuildQuery that keeps all rows.
        var dprms = prms.SqlFilter?.Params ?? new Dictionary<string, object?>();
        using var scope = dbContext.GetScope();
        var conn = scope.Connection;

        string query = BuildQuery(prms);

        var result = await conn.QueryAsync<ObjectType, int?, QueryResult<ObjectType>>(query, MapResults<ObjectType>, dprms, scope.Transaction, splitOn: "Total");
        return result;
    }

    private string BuildQuery(IQueryParams prms)
    {
        // COUNT(*) OVER () runs after WHERE but before OFFSET, so Total counts the filtered rows
        // rather than the page. The query fetches Top + 1 rows, so Skip 0 and Top 20 returns up to
        // 21 rows.
        var queryString = $@"
            SELECT *, {(prms.Count ? "COUNT(*) OVER ()" : "NULL")} as Total FROM
            (
                select 
                    lintClassId as id, 
                    LocalizedText as name, 
                    bComputer as isComputer,
                    c.DefaultObjectTemplateNodeId as defaultTemplateObjectId
                from vClassLoc cl
                join tblClass c on cl.lintClassId=c.intClassId 
                where cl.ClassLocaleId={PersonPrincipal.CurrentPersonLocaleOrDefault}
            ) AllRows WHERE {prms.SqlFilter?.Sql ?? "1=1"}
            ORDER BY {prms.OrderBy}
            OFFSET {prms.Skip} ROWS FETCH NEXT {prms.Top + 1} ROWS ONLY";
        return queryString;
    }

}
