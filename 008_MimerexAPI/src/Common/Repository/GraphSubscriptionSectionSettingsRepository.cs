/*
 * Stores and reads GraphSubscriptionSectionSettings rows, each linked to a section and to a
 * GraphSubscriptionId that may be NULL. As in the subscription repository, each method opens and
 * disposes its own connection scope and runs one statement on its connection and transaction. Some
 * operations are synchronous and others are async with cancellation.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Repository;

internal class GraphSubscriptionSectionSettingsRepository : RepositoryBase, IGraphSubscriptionSectionSettingsRepository
{
    public GraphSubscriptionSectionSettingsRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public async Task<GraphSubscriptionSectionSettings?> GetByIdAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);
        using IConnectionScope scope = dbContext.GetScope();

        // Returns null when no row has this Id.
        return await scope.Connection.QueryFirstOrDefaultAsync<GraphSubscriptionSectionSettings?>(
            new CommandDefinition(@"SELECT * FROM GraphSubscriptionSectionSettings WHERE Id = @id",
                new { id },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    /// <summary>
    /// No ordering is applied, so if several rows share a SectionId, any one of them may be
    /// returned. Null means no row matched.
    /// </summary>
    public GraphSubscriptionSectionSettings? GetBySectionId(int sectionId)
    {
        Log.Trace("{SectionId}", sectionId);
        using IConnectionScope scope = dbContext.GetScope();

        return scope.Connection.QueryFirstOrDefault<GraphSubscriptionSectionSettings>(@"
            SELECT * FROM GraphSubscriptionSectionSettings WHERE SectionId = @sectionId",
            new
            {
                sectionId
            },
            scope.Transaction);
    }

    /// <summary>
    /// Filters on the integer GraphSubscriptionId column, not on the string subscription identifier
    /// that the subscription repository looks up.
    /// </summary>
    public GraphSubscriptionSectionSettings? GetByGraphSubscriptionId(int graphSubscriptionId)
    {
        Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);
        using IConnectionScope scope = dbContext.GetScope();

        return scope.Connection.QueryFirstOrDefault<GraphSubscriptionSectionSettings>(@"
            SELECT * FROM GraphSubscriptionSectionSettings WHERE GraphSubscriptionId = @graphSubscriptionId",
            new
            {
                graphSubscriptionId
            },
            scope.Transaction);
    }

    /// <summary>
    /// A row counts here only while its GraphSubscriptionId is NULL. The empty anonymous object
    /// supplies no parameters.
    /// </summary>
    public async Task<IEnumerable<GraphSubscriptionSectionSettings>> GetNotActivatedAsync(CancellationToken cancellationToken)
    {
        Log.Trace();
        using IConnectionScope scope = dbContext.GetScope();

        return await scope.Connection.QueryAsync<GraphSubscriptionSectionSettings>(
            new CommandDefinition(@"SELECT *
FROM GraphSubscriptionSectionSettings
WHERE GraphSubscriptionId IS NULL", new { }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// The identity value returned by Insert is discarded, so this method gives the caller no new
    /// Id.
    /// </summary>
    public void Create(GraphSubscriptionSectionSettings sectionSettings)
    {
        Log.Trace("{SectionSettings}", sectionSettings);
        using IConnectionScope scope = dbContext.GetScope();

        scope.Connection.Insert(sectionSettings, scope.Transaction);
    }

    /// <summary>
    /// Deleting an Id that does not exist affects no rows and raises no error.
    /// </summary>
    public async Task DeleteByIdAsync(int id, CancellationToken cancellationToken)
    {
        Log.Trace("{Id}", id);
        using IConnectionScope scope = dbContext.GetScope();

        await scope.Connection.ExecuteAsync(
            new CommandDefinition(@"DELETE FROM GraphSubscriptionSectionSettings WHERE Id = @id",
                new { id },
                scope.Transaction,
                cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Removes every row with this SectionId, not only one. A section with no rows deletes nothing.
    /// </summary>
    public void DeleteBySectionId(int sectionId)
    {
        Log.Trace("{SectionId}", sectionId);
        using IConnectionScope scope = dbContext.GetScope();

        scope.Connection.Execute(@"DELETE FROM GraphSubscriptionSectionSettings WHERE SectionId = @sectionId",
            new
            {
                sectionId
            },
            scope.Transaction);
    }

    /// <summary>
    /// Overwrites all writable mapped columns of the row matched by the entity's key.
    /// </summary>
    public void Update(GraphSubscriptionSectionSettings sectionSettings)
    {
        Log.Trace("{SectionSettings}", sectionSettings);
        using IConnectionScope scope = dbContext.GetScope();

        scope.Connection.Update(sectionSettings, scope.Transaction);
    }
}
