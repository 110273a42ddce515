/*
 * Reads database name, locale and version details from tDb through Dapper. Only the first row
 * returned is mapped, and null comes back when the table is empty.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common;

public class DbRepository : IDbRepository
{
    public tDb? Get()
    {
        var sql = "select iDbVersion, sDb, iDbLocaleId, [Version], MimerexVersion from tDb";

        using (ScopeInfo scope = ConnectionScope.Get())
        {
            return scope.Connection.QueryFirstOrDefault<tDb>(sql, null, scope.Transaction);
        }
    }
}
