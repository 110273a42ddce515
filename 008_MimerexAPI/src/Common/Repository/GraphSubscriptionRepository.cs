/*
 * Reads and writes GraphSubscription rows with Dapper. Each method opens its own connection scope
 * from the injected context, runs one statement on that scope's connection and transaction, and
 * disposes the scope on return. Inserts and whole-row updates use Dapper.Contrib entity mapping,
 * and lookups and status changes use parameterised SQL.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Repository;

internal class GraphSubscriptionRepository : RepositoryBase, IGraphSubscriptionRepository
{
    public GraphSubscriptionRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Returns the identity value that Dapper.Contrib reads back after the insert, which is the new
    /// row's Id.
    /// </summary>
    public async Task<int> CreateAsync(GraphSubscription graphSubscription)
    {
        Log.Trace();
        using IConnectionScope scope = dbContext.GetScope();

        return await scope.Connection.InsertAsync(graphSubscription, scope.Transaction);
    }

    public async Task<GraphSubscription?> GetByIdAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);
        using IConnectionScope scope = dbContext.GetScope();

        // QueryFirstOrDefault yields null when no row has this Id.
        return await scope.Connection.QueryFirstOrDefaultAsync<GraphSubscription>(
            new CommandDefinition(@"SELECT * FROM GraphSubscription WHERE Id = @id",
                new { id },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Matches the string SubscriptionId column, not the integer Id. If several rows share the
    /// value, the first row the server returns is used, because no ordering is applied.
    /// </summary>
    public async Task<GraphSubscription?> GetByGraphSubscriptionIdAsync(string graphSubscriptionId,
        CancellationToken cancellationToken)
    {
        Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);
        using IConnectionScope scope = dbContext.GetScope();

        return await scope.Connection.QueryFirstOrDefaultAsync<GraphSubscription>(
            new CommandDefinition(@"SELECT * FROM GraphSubscription WHERE SubscriptionId = @graphSubscriptionId",
                new { graphSubscriptionId },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task<IEnumerable<GraphSubscription>> GetAllForPocessingAsync(CancellationToken cancellationToken)
    {
        Log.Trace();
        using IConnectionScope scope = dbContext.GetScope();

        // Returns rows in every status except Expired. A row whose status column is NULL is also
        // left out, because NULL != value is not true in SQL.
        return await scope.Connection.QueryAsync<GraphSubscription>(
            new CommandDefinition(@"SELECT *
FROM GraphSubscription
WHERE GraphSubscriptionStatusId != @expiredStatusId",
                new
                {
                    expiredStatusId = (int)GraphSubscriptionStatus.GraphSubscriptionStatusId.Expired
                },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Synchronous form of UpdateStatusAsync. LastStatusChangeDate comes from the database server's
    /// UTC clock, not the application's. An unknown id updates zero rows and raises no error.
    /// </summary>
    public void UpdateStatus(int id, GraphSubscriptionStatus.GraphSubscriptionStatusId graphSubscriptionStatus)
    {
        Log.Trace("{Id} {GraphSubscriptionStatus}", id, graphSubscriptionStatus);
        using IConnectionScope scope = dbContext.GetScope();

        scope.Connection.Execute(
            @"UPDATE GraphSubscription
SET GraphSubscriptionStatusId = @graphSubscriptionStatusId, LastStatusChangeDate = GETUTCDATE()
WHERE Id = @id",
            new
            {
                id, graphSubscriptionStatusId = (int)graphSubscriptionStatus
            },
            scope.Transaction);
    }

    /// <summary>
    /// Runs the same statement as UpdateStatus, but can be cancelled through the CommandDefinition.
    /// </summary>
    public async Task UpdateStatusAsync(int id, GraphSubscriptionStatus.GraphSubscriptionStatusId graphSubscriptionStatus,
        CancellationToken cancellationToken)
    {
        Log.Trace("{Id} {GraphSubscriptionStatus}", id, graphSubscriptionStatus);
        using IConnectionScope scope = dbContext.GetScope();

        await scope.Connection.ExecuteAsync(
            new CommandDefinition(
                @"UPDATE GraphSubscription
SET GraphSubscriptionStatusId = @graphSubscriptionStatusId, LastStatusChangeDate = GETUTCDATE()
WHERE Id = @id",
                new
                {
                    id,
                    graphSubscriptionStatusId = (int)graphSubscriptionStatus
                },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    public async Task UpdateAsync(GraphSubscription graphSubscription)
    {
        Log.Trace();
        using IConnectionScope scope = dbContext.GetScope();

        // Dapper.Contrib writes all writable mapped properties to the row matched by the entity's
        // key, so unset fields overwrite the stored values. The returned found-or-not flag is
        // discarded.
        await scope.Connection.UpdateAsync(graphSubscription, scope.Transaction);
    }
}
