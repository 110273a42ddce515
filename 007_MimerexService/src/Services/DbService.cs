/*
 * Logs and then checks the database version by opening a scope from the injected IDbContext and
 * passing that scope's legacy connection and transaction to Db.CheckDbVersion. The scope is
 * disposed when the check returns or throws.
 */
using Mimerex.Service.Exceptions;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Mimerex.Context.DB;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Global;
using Microsoft.Data.SqlClient;

namespace Mimerex.Service.Services
{
    public class DbService : ServiceBase, IDbService
    {
        private readonly IDbContext dbContext;

        public DbService(ILogger<DbService> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Checks the database version.
        /// </summary>
        public void CheckVersion()
        {
            logger.LogInformation("Checking database version.");
            using (var scope = dbContext.GetScope())
            {
                Mimerex.Global.Db.CheckDbVersion(scope.LegacyConnection, scope.LegacyTransaction);
            }
        }
    }
}
