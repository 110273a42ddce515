/*
 * Reads transfer-confirmation alert settings with Dapper. Each method opens a scope from the
 * injected context and runs its query on that scope's connection and transaction.
 */
#nullable enable
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository.Implementation;

internal class SettingsAmRepository : RepositoryBase, ISettingsAmRepository
{
    public SettingsAmRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public IEnumerable<TransferConfirmAlertRule> GetTransferConfirmAlertRules()
    {
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<TransferConfirmAlertRule>(@"
            SELECT * FROM TransferConfirmAlertRule",
            transaction: scope.Transaction);
    }

    public TransferConfirmAlertConfig? GetTransferConfirmAlertConfig()
    {
        using var scope = dbContext.GetScope();
        // With no config row this returns null, and TOP 1 without ORDER BY returns an
        // unpredictable row when several exist.
        return scope.Connection.QueryFirstOrDefault<TransferConfirmAlertConfig>(@"
            SELECT TOP 1 * FROM TransferConfirmAlertConfig",
            transaction: scope.Transaction);
    }
}
