/*
 * Loads the icon row linked to a node through the node's lintIconId, running in a scope from the
 * injected context and on that scope's transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM
{
    public class IconRepository(IDbContext dbContext) : BaseRepository(dbContext), IIconRepository
    {
        public async Task<tblIcon?> GetByObjectId(int objectId)
        {
            using var scope = dbContext.GetScope();

            // Inner join, so a missing node, or a node whose icon id matches no icon, yields null.
            return await scope.Connection.QueryFirstOrDefaultAsync<tblIcon>(@"
                    select i.* 
                    from tblNode n 
                    join tblIcon i 
                    on i.intIconId = n.lintIconId 
                    where n.intNodeId = @objectId",
                new { objectId },
                scope.Transaction);
        }
    }
}
