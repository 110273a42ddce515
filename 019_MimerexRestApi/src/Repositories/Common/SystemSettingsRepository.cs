/*
 * Reads database-wide settings: the version and locale id from tDb and the Azure tenant id from
 * AzureAdTenant. Each read opens its own scope from the injected dbContext and passes that scope's
 * transaction.
 */
using System.Linq;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Dapper;

namespace Mimerex.RestApi.Repositories.Common
{
    internal class SystemSettingsRepository : BaseRepository, ISystemSettingsRepository
    {
        public SystemSettingsRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public string GetDbVersion()
        {
            using (var scope = dbContext.GetScope())
            {
                // First throws InvalidOperationException if tDb has no rows; with several rows,
                // the first one returned wins.
                var dbVersion = scope.Connection.Query<string>("select [Version] from tDb", null, scope.Transaction).First();
                return dbVersion;
            }
        }

        public string? GetAzureTenantId()
        {
            using (var scope = dbContext.GetScope())
            {
                // FirstOrDefault yields null when no tenant row exists, which is why the return
                // type is nullable; any extra rows are ignored.
                var azureTenantId = scope.Connection.Query<string>("select AzureTenantId from AzureAdTenant", null, scope.Transaction).FirstOrDefault();
                return azureTenantId;
            }
        }

        public int GetDbLocaleId()
        {
            using (var scope = dbContext.GetScope())
            {
                // Like the version read, this throws on an empty tDb table.
                var localeId = scope.Connection.Query<int>("select iDbLocaleId from tDb", null, scope.Transaction).First();
                return localeId;
            }
        }
    }
}
