/*
 * Reads software library settings with single-column selects on MimerexServiceSettings. It loads,
 * updates and deletes tSwLibAddUnknown rows by key through Dapper.Contrib, picks the next request
 * that is due, and builds a product detail from dictionary and company joins. Each method opens
 * its own scope from the context and uses its transaction.
 */
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository
{
    public class SwLibRepository : RepositoryBase, ISwLibRepository
    {
        private readonly IDbContext dbContext;

        public SwLibRepository(ILogger<SwLibRepository> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// ExecuteScalar reads the first column of the first row. With no settings row, the result
        /// is default(bool), which is false.
        /// </summary>
        public bool IsAutomaticUpdateEnabled()
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<bool>("select SwLibDownloadLib from MimerexServiceSettings", transaction: scope.Transaction);
        }

        /// <summary>
        /// Yields 0 when the settings row is missing or the column is NULL.
        /// </summary>
        public int AutomaticUpgradeCheckDays()
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<int>("select SwlibCheckNewLibDays from MimerexServiceSettings", transaction: scope.Transaction);
        }

        public bool IsSearchUnknownSwEnabled()
        {
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<bool>("select SwLibSearchUnknownSW from MimerexServiceSettings", transaction: scope.Transaction);
        }

        /// <summary>
        /// Returns null when there is no settings row or the column is NULL.
        /// </summary>
        public string? GetSwLibSendContactEmail()
        {
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<string?>("select SwLibSendContactEmail from MimerexServiceSettings", transaction: scope.Transaction);
        }

        public string? GetDownloadFromFilePath()
        {
            logger.LogTrace("");
            using var scope = dbContext.GetScope();
            return scope.Connection.ExecuteScalar<string?>("select SwLibLoadFromPath from MimerexServiceSettings", transaction: scope.Transaction);
        }

        /// <summary>
        /// Contrib's Get finds the row by the entity's key property. It yields null when no row has
        /// that id.
        /// </summary>
        public async Task<tSwLibAddUnknown> GetSwLibAddUnknownRequestById(int swLibAddUnknownId)
        {
            using var scope = dbContext.GetScope();
            return await scope.Connection.GetAsync<tSwLibAddUnknown>(swLibAddUnknownId, transaction: scope.Transaction);
        }

        /// <summary>
        /// Contrib's Update writes the entity's properties to the row matched by its key.
        /// </summary>
        public async Task UpdateSwLibAddUnknownRequest(tSwLibAddUnknown entity)
        {
            using var scope = dbContext.GetScope();
            await scope.Connection.UpdateAsync(entity, scope.Transaction);
        }

        public async Task DeleteSwLibAddUnknownRequest(tSwLibAddUnknown entity)
        {
            using var scope = dbContext.GetScope();
            await scope.Connection.DeleteAsync(entity, scope.Transaction);
        }

        /// <summary>
        /// A request is due when it has no next-try time or that time has passed in UTC. The lowest
        /// id wins. The nullable result is null when nothing is due.
        /// </summary>
        public async Task<int?> GetNextUnknownRegisterRequestId(CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();
            var cmd = new CommandDefinition(
                commandText: @"SELECT TOP 1 iSwLibAddUnknownId 
                FROM tSwLibAddUnknown 
                WHERE dNextTry IS NULL OR dNextTry<=GETUTCDATE()
                ORDER BY iSwLibAddUnknownId ASC",
                parameters: new { },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken);
            return await scope.Connection.QueryFirstOrDefaultAsync<int?>(cmd);
        }

        /// <summary>
        /// The inner join on the type dictionary means a product without a matching type returns no
        /// row, so the result is null. The LEFT joins leave Producer or Language null when they are
        /// missing. The column aliases map onto ProductDetail's properties.
        /// </summary>
        public async Task<ProductDetail> GetProductDetail(int productId, CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();
            var cmd = new CommandDefinition(
                commandText: @"SELECT p.txtProductName [Name], t.txtText [Type], c.txtName Producer, l.txtText [Language]
                FROM vProduct p
                JOIN tblDict t ON t.lintProductTypeId=p.lintProductTypeId
                LEFT JOIN tblCompany c ON c.intCompanyId = p.lintProducerCompanyId 
                LEFT JOIN tblDict l ON l.lintNameLangId=p.lintLangId 
                WHERE p.intProductId=@productId",
                parameters: new { productId },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken);
            return await scope.Connection.QueryFirstOrDefaultAsync<ProductDetail>(cmd);
        }
    }
}
