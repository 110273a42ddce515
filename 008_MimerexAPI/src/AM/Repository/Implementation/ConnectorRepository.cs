/*
 * Counts how many nodes carry a value in a given connector column of NodeCust, skipping removed
 * and discarded nodes.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Model.Kind;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository.Implementation
{
    internal class ConnectorRepository : RepositoryBase, IConnectorRepository
    {
        public ConnectorRepository(IDbContext dbContext) 
            : base(dbContext)
        {
        }

        public async Task<int?> GetNumberOfImportedDevicesAsync(KindCode connectorProperty, CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();
            // The KindCode value's text is spliced in as the bracketed column name, so it must
            // name an existing NodeCust column. count(1) always returns a row, so the result is 0
            // rather than null when nothing matches.
            var nodeCount = await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition($@"
                select count(1) from tblNode n 
                join NodeCust nc on n.intNodeId = nc.NodeId
                where nc.[{connectorProperty}] is not null and n.IsRemoved = 0 and n.IsDiscarded = 0",
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
            return nodeCount;
        }
    }
}
