/*
 * Looks up products by UID and merges one product into another. ChangeProductId repoints every
 * listed reference from the old product id to the new one, removes rows tied only to the old
 * product, and finally deletes the old product. It does all of this in one batch inside a
 * transaction started on the scope.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository
{
    class ProductRepository : RepositoryBase, IProductRepository
    {
        private readonly IDbContext dbContext;

        public ProductRepository(ILogger<ProductRepository> logger, IDbContext dbContext) : base(logger)
        {
            this.dbContext = dbContext;
        }
        
        /// <summary>
        /// TOP 1 returns a single row, and the result is null when no product has this UID.
        /// </summary>
        public tblProduct? GetByProductUID(int productUID)
        {
            using var scope = dbContext.GetScope();
            return scope.Connection.QueryFirstOrDefault<tblProduct>(
                sql: "SELECT TOP 1 * FROM tblProduct WHERE intProductUID = @productUID",
                param: new { productUID },
                transaction: scope.Transaction);
        }
        
        /// <summary>
        /// The statements run in the order written. ProductCust rows of the new id are deleted
        /// before the old ones are moved, so the old product's rows replace them. Pack rows are
        /// deleted rather than moved. References to registry and file images are set to NULL before
        /// those images are deleted. The product row is deleted last, after everything pointing to
        /// it has been repointed.
        /// </summary>
        public async Task ChangeProductId(int oldProductId, int newProductId, CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();
            // The transaction must start before the CommandDefinition is built, because the
            // command captures scope.Transaction at construction.
            scope.BeginTransaction();
            // All the statements go to the server as one command text sharing the two parameters.
            var cmd = new CommandDefinition(
                commandText: @"UPDATE tblInstTrial SET lintProductId=@newProductId WHERE lintProductId=@oldProductId
                UPDATE tblInstHist SET lintProductId=@newProductId WHERE lintProductId=@oldProductId
                UPDATE tblLicTrans SET lintProductId=@newProductId WHERE lintProductId=@oldProductId
                UPDATE tblLicHist SET lintProductId=@newProductId WHERE lintProductId=@oldProductId
                UPDATE tblFile SET ProductId=@newProductId WHERE ProductId=@oldProductId
                UPDATE tblFile SET OriginalProductId=@newProductId WHERE OriginalProductId=@oldProductId
                UPDATE tblRegUninstall SET lintProductId=@newProductId WHERE lintProductId=@oldProductId
                UPDATE tblRegUninstall SET lintOriginalProductId=@newProductId WHERE lintOriginalProductId=@oldProductId
                UPDATE LicDowngrade SET ProductId=@newProductId WHERE ProductId=@oldProductId
                UPDATE LicProductCoverage SET ProductId=@newProductId WHERE ProductId=@oldProductId
                UPDATE LicProductCoverage SET ProductPackId=@newProductId WHERE ProductPackId=@oldProductId
                UPDATE SamAlert SET ProductId=@newProductId WHERE ProductId=@oldProductId
                UPDATE tNodeProduct SET liProductId=@newProductId WHERE liProductId=@oldProductId
                UPDATE tSwProfileProduct SET liProductId=@newProductId WHERE liProductId=@oldProductId
                DELETE ProductCust WHERE ProductId=@newProductId
                UPDATE ProductCust SET ProductId=@newProductId where ProductId=@oldProductId
                DELETE FROM tblProductPack WHERE lintProductPackId=@oldProductId OR lintProductId=@oldProductId
                UPDATE tblRegUninstall SET lintRegImageId=NULL WHERE lintRegImageId IN (SELECT intRegImageId FROM tblRegImage WHERE lintProductId=@oldProductId)
                DELETE FROM tblRegImage WHERE lintProductId=@oldProductId
                UPDATE tblFile SET FileImageId=NULL WHERE FileImageId IN (SELECT intFileImageId FROM tblFileImage WHERE lintProductId=@oldProductId)
                DELETE FROM tblFileImage WHERE lintProductId=@oldProductId
                DELETE FROM tblProduct WHERE intProductId=@oldProductId",
                parameters: new { oldProductId, newProductId },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken);
            await scope.Connection.ExecuteAsync(cmd);
            // The commit is reached only if the whole batch completes without throwing.
            scope.CommitTransaction();
        }
    }
}
