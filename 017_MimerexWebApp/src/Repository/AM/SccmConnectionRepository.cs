/*
 * Loads, inserts, updates and deletes SccmConnection records through Dapper.Contrib. Each call
 * opens its own ConnectionScope and passes its transaction, so these calls can join a shared
 * transaction.
 */
namespace Mimerex.WebApp.Repository.AM
{
    using Mimerex.WebApp.Infrastructure.Data;
    using Mimerex.WebApp.Models.Database;
    using Mimerex.WebApp.Repository.AM.Interfaces;

    using Dapper.Contrib.Extensions;

    public class SccmConnectionRepository : ISccmConnectionRepository
    {
        public SccmConnection GetById(int id)
        {
            using var scope = ConnectionScope.Get();

            // Looks up the row by the entity's key; when no row matches, Dapper.Contrib returns
            // null.
            return scope.Connection.Get<SccmConnection>(id, scope.Transaction);
        }

        public void Create(SccmConnection sccmConnection)
        {
            using var scope = ConnectionScope.Get();

            scope.Connection.Insert(sccmConnection, scope.Transaction);
        }

        public void Update(SccmConnection sccmConnection)
        {
            using var scope = ConnectionScope.Get();

            // Matches the row by the entity's key and writes all of its mapped columns.
            scope.Connection.Update(sccmConnection, scope.Transaction);
        }

        public void Delete(SccmConnection sccmConnection)
        {
            using var scope = ConnectionScope.Get();

            scope.Connection.Delete(sccmConnection, scope.Transaction);
        }
    }
}
