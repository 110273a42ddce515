/*
 * Deletes a single tProperty row by id through Dapper on ConnectionScope's connection and
 * transaction; an id with no row deletes nothing.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common;

public class DbPropertyRepository : IDbPropertyRepository
{
    public void Remove(int id)
    {
        var sql = @"delete from tProperty where id = @id";

        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.Connection.Execute(sql, new { id }, scope.Transaction);
        }
    }
}
