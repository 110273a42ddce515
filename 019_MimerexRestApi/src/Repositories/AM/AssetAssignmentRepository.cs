/*
 * Reads the reception confirmation flag from the first settings row, giving false when the table
 * has no rows, because QuerySingleOrDefault returns default(bool).
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM
{
    public class AssetAssignmentRepository(IDbContext dbContext) : BaseRepository(dbContext), IAssetAssignmentRepository
    {
        public bool IsReceptionConfirmationRequired()
        {
            using var conn = dbContext.GetScope();
            return conn.Connection.QuerySingleOrDefault<bool>("SELECT TOP 1 RequireReceptionConfirmation FROM AssetAssignmentSettings", transaction: conn.Transaction);
        }
    }
}
