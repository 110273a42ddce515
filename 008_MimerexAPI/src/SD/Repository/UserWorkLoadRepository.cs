/*
 * CRUD access to tWorkLoad rows, looked up and deleted by iWorkLoadId. Every call opens a scope
 * from the db context and passes its transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using NLog;

namespace Mimerex.API.SD.Repository
{
    internal class UserWorkLoadRepository : RepositoryBase, IUserWorkLoadRepository
    {
        public UserWorkLoadRepository(IDbContext dbContext) : base(dbContext) { }

        public tWorkLoad GetById(int id)
        {
            Log.Trace("{Id}", id);

            using (var scope = dbContext.GetScope())
            {
                // Returns null when no row matches. QuerySingleOrDefault throws if more than one
                // row has this id.
                return scope.Connection.QuerySingleOrDefault<tWorkLoad>("select * from tWorkLoad where iWorkLoadId = @id", new { id }, scope.Transaction);
            }
        }

        public void Add(tWorkLoad model)
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                // The id that Dapper.Contrib returns is not passed on to the caller.
                scope.Connection.Insert(model, scope.Transaction);
            }
        }

        public void Update(tWorkLoad model)
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                // Dapper.Contrib builds the UPDATE from the entity's key, and its true/false
                // result is ignored.
                scope.Connection.Update(model, scope.Transaction);
            }
        }

        public void Delete(int id)
        {
            Log.Trace("{Id}", id);

            using (var scope = dbContext.GetScope())
            {
                // An id that matches no row simply deletes nothing, with no error.
                scope.Connection.Execute("DELETE FROM tWorkLoad WHERE iWorkLoadId = @id;", new { id }, scope.Transaction);
            }
        }
    }
}
