/*
 * Reads the transfer-confirmation alert settings through Dapper: every rule row, and a single
 * config row. Each method opens a connection scope from the inherited dbContext, runs its query on
 * that scope's connection and transaction, and disposes the scope before returning.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository
{
    class SettingsAmRepository : RepositoryBase, ISettingsAmRepository
    {
        public SettingsAmRepository(IDbContext dbContext)
                    : base(dbContext)
        {
        }
        public IEnumerable<TransferConfirmAlertRule> GetTransferConfirmAlertRules()
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                const string trcaCmd = @"
            SELECT * FROM TransferConfirmAlertRule";

                // Returns every rule row, with no filter or ordering.
                return scope.Connection.Query<TransferConfirmAlertRule>(trcaCmd, transaction: scope.Transaction);
            }
        }

        public TransferConfirmAlertConfig GetTransferConfirmAlertConfig()
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                const string trccCmd = @"
            SELECT TOP 1 * FROM TransferConfirmAlertConfig";

                // Without ORDER BY, TOP 1 takes an unspecified row when several exist, and an
                // empty table yields null.
                return scope.Connection.QueryFirstOrDefault<TransferConfirmAlertConfig>(trccCmd, transaction: scope.Transaction);
            }
        }
    }
}
