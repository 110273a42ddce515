/*
 * Reads, inserts, updates and deletes rows of the GraphSubscriptionSectionSettings table with
 * Dapper and Dapper.Contrib. Each method opens its own scope from the injected db context and runs
 * one statement on that scope's connection, passing the scope's transaction so the statement runs
 * inside whatever transaction the scope holds. Single-row lookups return the first matching row,
 * or null when none matches. The async methods carry their cancellation token inside a
 * CommandDefinition; the sync methods take no token.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Repository.Implementation
{
    internal class GraphSubscriptionSectionSettingsRepository : RepositoryBase, IGraphSubscriptionSectionSettingsRepository
    {
        public GraphSubscriptionSectionSettingsRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Returns null when no row has this id; the token travels in the CommandDefinition, so
        /// cancelling it aborts the running query.
        /// </summary>
        public async Task<GraphSubscriptionSectionSettings> GetByIdAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);
            // The await sits inside the using scope, so the scope is disposed only after the query
            // has finished.
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryFirstOrDefaultAsync<GraphSubscriptionSectionSettings>(
                new CommandDefinition(
                    commandText: "SELECT * FROM GraphSubscriptionSectionSettings WHERE Id = @id",
                    parameters: new { id },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// If several rows share a SectionId, only one is returned; the query has no ORDER BY, so
        /// which one is not fixed.
        /// </summary>
        public GraphSubscriptionSectionSettings GetBySectionId(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            using var scope = dbContext.GetScope();
            return scope.Connection.QueryFirstOrDefault<GraphSubscriptionSectionSettings>(@"
            SELECT * FROM GraphSubscriptionSectionSettings WHERE SectionId = @sectionId",
                new { sectionId }, transaction: scope.Transaction);
        }

        /// <summary>
        /// The same first-row rule applies here: duplicates of graphSubscriptionId are not
        /// reported, and no match yields null.
        /// </summary>
        public GraphSubscriptionSectionSettings GetByGraphSubscriptionId(int graphSubscriptionId)
        {
            Log.Trace("{GraphSubscriptionId}", graphSubscriptionId);
            using var scope = dbContext.GetScope();
            return scope.Connection.QueryFirstOrDefault<GraphSubscriptionSectionSettings>(@"
            SELECT * FROM GraphSubscriptionSectionSettings WHERE GraphSubscriptionId = @graphSubscriptionId",
                new { graphSubscriptionId }, transaction: scope.Transaction);
        }

        /// <summary>
        /// "Not activated" is decided purely by a NULL GraphSubscriptionId; when every row has one,
        /// the result is an empty sequence rather than null.
        /// </summary>
        public async Task<IEnumerable<GraphSubscriptionSectionSettings>> GetNotActivatedAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            return await scope.Connection.QueryAsync<GraphSubscriptionSectionSettings>(
                new CommandDefinition(
                    commandText: @"SELECT *
FROM GraphSubscriptionSectionSettings
WHERE GraphSubscriptionId IS NULL",
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Dapper.Contrib builds the INSERT from the entity's mapped properties; its return value
        /// is discarded, so this method gives the caller nothing back.
        /// </summary>
        public void Create(GraphSubscriptionSectionSettings sectionSettings)
        {
            Log.Trace("{SectionSettings}", sectionSettings);
            using var scope = dbContext.GetScope();
            scope.Connection.Insert(sectionSettings, scope.Transaction);
        }

        /// <summary>
        /// An id that matches no row deletes nothing and raises no error.
        /// </summary>
        public async Task DeleteByIdAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);
            using var scope = dbContext.GetScope();
            await scope.Connection.ExecuteAsync(
                new CommandDefinition(
                    commandText: "DELETE FROM GraphSubscriptionSectionSettings WHERE Id = @id",
                    parameters: new { id },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Removes every row for the section, not just the first, so duplicates per SectionId all
        /// go.
        /// </summary>
        public void DeleteBySectionId(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            using var scope = dbContext.GetScope();
            scope.Connection.Execute(@"DELETE FROM GraphSubscriptionSectionSettings WHERE SectionId = @sectionId",
                new { sectionId }, transaction: scope.Transaction);
        }

        /// <summary>
        /// Contrib's Update matches the row by the entity's key and rewrites the other mapped
        /// columns; its boolean result is discarded, so updating a row that doesn't exist passes
        /// silently.
        /// </summary>
        public void Update(GraphSubscriptionSectionSettings sectionSettings)
        {
            Log.Trace("{SectionSettings}", sectionSettings);
            using var scope = dbContext.GetScope();
            scope.Connection.Update(sectionSettings, scope.Transaction);
        }
    }
}
