/*
 * Reads the responsible-user confirmation flag from the first settings row, giving false when the
 * table has no rows, because QuerySingleOrDefault returns default(bool).
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM
{
    public class AssetCheckRepository(IDbContext dbContext) : BaseRepository(dbContext), IAssetCheckRepository
    {
        public bool IsAssetConfirmationByResponsibleUsersActive()
        {
            using var conn = dbContext.GetScope();
            return conn.Connection.QuerySingleOrDefault<bool>("SELECT TOP 1 AssetConfirmationByResponsibleUsers FROM AssetCheckSettings", transaction: conn.Transaction);
        }
    }
}
