/*
 * Counts imported devices for one connector: non-removed, non-discarded nodes whose NodeCust
 * column named by the given kind code is not null.
 */
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using NLog;

namespace Mimerex.API.AM.Repository;

internal class ConnectorRepository(IDbContext dbContext) : RepositoryBase(dbContext), IConnectorRepository
{
    public async Task<int?> GetNumberOfImportedDevicesAsync(KindCode connectorProperty, CancellationToken cancellationToken)
    {
        using var scope = dbContext.GetScope();
        // The string form of connectorProperty is inserted as a bracketed column name, so it must
        // equal an existing NodeCust column. count(1) always returns one row, giving 0 when
        // nothing matches.
        string sql = $"""
                        select count(1) from tblNode n 
                        join NodeCust nc on n.intNodeId = nc.NodeId
                        where nc.[{connectorProperty}] is not null and n.IsRemoved = 0 and n.IsDiscarded = 0
            """;
        var result = await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(
            commandText: sql,
            transaction: scope.Transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken
        ));
        return result;
    }
}
