/*
 * Removes the shared-view recipient rows for one role with a single parameterized Dapper delete,
 * run on the context scope's connection and transaction.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    internal class SharedViewRepository : RepositoryBase, ISharedViewRepository
    {
        public SharedViewRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public void DeleteRecipientsByRoleId(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var scope = dbContext.GetScope())
            {
                // The $ prefix interpolates nothing here, and roleId reaches SQL only as the
                // @roleId parameter.
                var sql = $"delete from SharedViewRecipient where RoleId = @roleId";

                var parameters = new { roleId = roleId };

                scope.Connection.Execute(sql, parameters, scope.Transaction);
            }
        }
    }
}
