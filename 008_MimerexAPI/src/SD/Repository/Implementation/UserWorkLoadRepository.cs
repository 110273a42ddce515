/*
 * Reads, adds, updates and deletes tWorkLoad rows by their iWorkLoadId, each through a scope from
 * the injected database context.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using static Dapper.SqlMapper;

namespace Mimerex.API.SD.Repository.Implementation
{
    internal class UserWorkLoadRepository : RepositoryBase, IUserWorkLoadRepository
    {
        public UserWorkLoadRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public tWorkLoad GetById(int id)
        {
            Log.Trace("{Id}", id);
            using (var scope = dbContext.GetScope())
            {
                // QuerySingleOrDefault gives null when no row has the id and throws if more than
                // one does.
                return scope.Connection.QuerySingleOrDefault<tWorkLoad>(
                    @"select * from tWorkLoad where iWorkLoadId = @id",
                    new { id },
                    scope.Transaction);
            }
        }

        public void Add(tWorkLoad model)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Insert(model, scope.Transaction);
            }
        }

        public void Update(tWorkLoad model)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                // Contrib's Update matches the row by the entity's key and writes the other mapped
                // properties; its bool result is ignored, so a missing row raises no error.
                scope.Connection.Update(model, scope.Transaction);
            }
        }

        public void Delete(int id)
        {
            Log.Trace("{Id}", id);
            using (var scope = dbContext.GetScope())
            {
                // Deleting an id that has no row affects nothing and raises no error.
                scope.Connection.Execute(
                    @"DELETE FROM tWorkLoad WHERE iWorkLoadId = @id;",
                    new { id },
                    scope.Transaction);
            }
        }
    }
}
