/*
 * Keeps the links between tickets and nodes in the TicketNode table and writes matching entries to
 * tblLog. A link is soft-removed by stamping Removed and RemovedByPersonId, and every read and
 * conditional insert counts only rows whose Removed is null; DeleteByTicketId is the only hard
 * delete. Each method opens a scope from the database context and hands its connection and
 * transaction to Dapper, so calls made inside one caller's scope share its transaction. The log
 * methods read TicketNode without filtering on Removed, so they can run before or after the
 * matching link change.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.SD.Repository;

internal class TicketNodeRepository(IDbContext dbContext) : RepositoryBase(dbContext), ITicketNodeRepository
{
    /// <summary>
    /// Inserts only when no active link exists for the same ticket and node, so a duplicate adds
    /// nothing. A removed link does not block the insert: linking ticket 5 to node 9, removing it,
    /// then linking again leaves two rows, one with Removed set and one active.
    /// </summary>
    private const string CreateSql = """
                            INSERT INTO TicketNode (TicketId, NodeId, Created, CreatedByPersonId)
                            SELECT @ticketId, @nodeId, GETUTCDATE(), @createdByPersonId
                            WHERE NOT EXISTS(SELECT 1 FROM TicketNode WHERE TicketId = @ticketId AND NodeId = @nodeId AND Removed IS NULL)
                            """;
    /// <summary>
    /// Shared by RemoveByIds and RemoveByIdsAsync. It addresses rows by their own id, and rows
    /// already removed are skipped, so they keep their first timestamp and do not count toward the
    /// result.
    /// </summary>
    private const string RemoveByIdsSql = """
            UPDATE TicketNode SET RemovedByPersonId = @removedbyPersonId, Removed = GETUTCDATE() 
            WHERE Removed IS NULL AND id IN @ticketNodeIds
            """;

    public IEnumerable<int> GetLinkedNodes(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        string sqlQuery = """
                            SELECT NodeId
                            FROM TicketNode WHERE TicketId = @ticketId AND Removed IS NULL
                            """;

        // Dapper buffers by default, so all ids are read before the scope is disposed when the
        // method returns.
        return scope.Connection.Query<int>(sqlQuery, new { ticketId = ticketId }, transaction: scope.Transaction);
    }

    public IEnumerable<int> GetLinkedTickets(int nodeId)
    {
        Log.Trace("{NodeId}", nodeId);
        using var scope = dbContext.GetScope();
        string sqlQuery = """
                SELECT TicketId
                FROM TicketNode WHERE NodeId = @nodeId AND Removed IS NULL
                """;

        return scope.Connection.Query<int>(sqlQuery, new { nodeId = nodeId }, transaction: scope.Transaction);
    }

    public bool Create(int ticketId, int nodeId, int createdByPersonId)
    {
        Log.Trace("{TicketId} {NodeId} {CreatedByPersonId}", ticketId, nodeId, createdByPersonId);

        using var scope = dbContext.GetScope();

        // The WHERE NOT EXISTS makes this 0 when an active link already exists and 1 when a row
        // was added, so the method returns false for a duplicate.
        var rowsAffected = scope.Connection.Execute(CreateSql, new { createdByPersonId, ticketId, nodeId }, transaction: scope.Transaction);

        return rowsAffected > 0;
    }

    public async Task<bool> CreateAsync(int ticketId, int nodeId, int createdByPersonId, CancellationToken cancellationToken)
    {
        Log.Trace("{TicketId} {NodeId} {CreatedByPersonId}", ticketId, nodeId, createdByPersonId);

        using var scope = dbContext.GetScope();

        // Runs the same conditional insert as Create, with the cancellation token carried inside
        // the CommandDefinition.
        var rowsAffected = await scope.Connection.ExecuteAsync(new CommandDefinition(CreateSql,
            new { createdByPersonId, ticketId, nodeId }, transaction: scope.Transaction,
            flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

        return rowsAffected > 0;
    }

    public bool RemoveByNodeIds(int ticketId, IEnumerable<int> nodeIds, int removedbyPersonId)
    {
        Log.Trace("{TicketId} {RemovedbyPersonId}", ticketId, removedbyPersonId);
        using var scope = dbContext.GetScope();

        // Limited to one ticket, so the same node ids linked to other tickets are untouched.
        // Dapper expands @nodeIds into a parameter list.
        var sqlQuery = """
                        UPDATE TicketNode SET RemovedByPersonId = @removedbyPersonId, Removed = GETUTCDATE() 
                        WHERE Removed IS NULL AND TicketId = @ticketId AND NodeId IN @nodeIds
                        """;

        var rowsAffected = scope.Connection.Execute(sqlQuery, new { ticketId, removedbyPersonId, nodeIds }, transaction: scope.Transaction);

        // True when at least one active link was removed. Nodes that are not linked, or whose link
        // is already removed, give false.
        return rowsAffected > 0;
    }

    public bool RemoveByIds(IEnumerable<int> ticketNodeIds, int removedbyPersonId)
    {
        Log.Trace("{RemovedbyPersonId}", removedbyPersonId);
        using var scope = dbContext.GetScope();

        var rowsAffected = scope.Connection.Execute(RemoveByIdsSql, new { removedbyPersonId, ticketNodeIds }, transaction: scope.Transaction);

        return rowsAffected > 0;
    }

    public async Task<bool> RemoveByIdsAsync(IEnumerable<int> ticketNodeIds, int removedbyPersonId, CancellationToken cancellationToken)
    {
        Log.Trace("{RemovedbyPersonId}", removedbyPersonId);
        using var scope = dbContext.GetScope();

        var rowsAffected = await scope.Connection.ExecuteAsync(new CommandDefinition(RemoveByIdsSql,
            new { removedbyPersonId, ticketNodeIds }, transaction: scope.Transaction,
            flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

        return rowsAffected > 0;
    }

    public bool RemoveByTicketIds(IEnumerable<int> ticketIds, int nodeId, int removedbyPersonId)
    {
        Log.Trace("{NodeId} {RemovedbyPersonId}", nodeId, removedbyPersonId);
        using var scope = dbContext.GetScope();

        // Mirrors RemoveByNodeIds with the roles swapped: one node and many tickets.
        var sqlQuery = """
                        UPDATE TicketNode SET RemovedByPersonId = @removedbyPersonId, Removed = GETUTCDATE() 
                        WHERE Removed IS NULL AND NodeId = @nodeId AND TicketId IN @ticketIds
                        """;

        var rowsAffected = scope.Connection.Execute(sqlQuery, new { nodeId, removedbyPersonId, ticketIds }, transaction: scope.Transaction);

        return rowsAffected > 0;
    }

    /// <summary>
    /// Physically deletes every row of the ticket, removed ones included, so none of its
    /// soft-removal history remains.
    /// </summary>
    public void DeleteByTicketId(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        var sqlQuery = "DELETE FROM TicketNode WHERE TicketId = @ticketId";
        scope.Connection.Execute(sqlQuery, new { ticketId }, transaction: scope.Transaction);
    }

    public MergeTicketsNodesModel SwitchTicketNode(int sourceTicketId, int destinationTicketId)
    {
        Log.Trace("{SourceTicketId} {DestinationTicketId}", sourceTicketId, destinationTicketId);
        var result = new MergeTicketsNodesModel();

        using var scope = dbContext.GetScope();
        // Step one looks at the source ticket's active links whose node is already actively linked
        // to the destination. It stamps Removed on them and returns their node ids through OUTPUT.
        // RemovedByPersonId is not set here.
        string sqlQuery =  """
                           update TicketNode
                           set Removed = getutcdate()
                           output deleted.NodeId
                           WHERE TicketId = @src
                               and Removed is null
                               AND NodeId IN (SELECT NodeId FROM TicketNode WHERE TicketId = @dst AND Removed IS NULL)
                           """;
        // Uses Query rather than Execute because the OUTPUT clause returns rows.
        result.deletedNodeIds = scope.Connection.Query<int>(sqlQuery, new
        {
            src = sourceTicketId,
            dst = destinationTicketId
        }, transaction: scope.Transaction);

        // Step two moves every remaining active source link to the destination, and it must run
        // after step one. In the other order, a node linked to both tickets would end with two
        // active links on the destination. Example: the source has nodes 1 and 2 and the
        // destination has 2 and 3. Step one removes the source's node 2 link (deletedNodeIds = 2),
        // step two moves node 1 (updatedNodeIds = 1), and the destination ends with 1, 2 and 3
        // once each.
        string sqlQuery2  = """
                            UPDATE TicketNode
                            set TicketId = @dst
                            output deleted.NodeId
                            where TicketId = @src AND Removed IS NULL
                            """;
        result.updatedNodeIds = scope.Connection.Query<int>(sqlQuery2,
            new
            {
                src = sourceTicketId,
                dst = destinationTicketId
            },
            transaction: scope.Transaction);

        return result;
    }

    public async Task LogNewAsync(int ticketId, int nodeId, int personId, CancellationToken cancellationToken)
    {
        Log.Trace("{TicketId} {NodeId} {PersonId}", ticketId, nodeId, personId);
        using var scope = dbContext.GetScope();
        // The log kind is written into the SQL text as an integer literal. The message is tString
        // row 164 with $1 replaced by the ticket's sHdTicket. If either subquery returns null,
        // txtLog is null.
        var sqlQuery = $"""
            insert into tblLog (lintNodeId, dteLog, liLogPersonId, lintLogKindId, txtLog)
            values (
                @nodeId,
                getutcdate(),
                @personId,
                {(int)tblLogKind.NewTicket},
                replace((select mString from tString where iStringId = 164), '$1', (
                    select sHdTicket from tHdTicket where iHdTicketId = @ticketId
                ))
            )
            """;
        await scope.Connection.ExecuteAsync(new CommandDefinition(sqlQuery, new
        {
            ticketId,
            nodeId,
            personId
        }, transaction: scope.Transaction,
            flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// zalozeni tiketu - logujeme vazbu tiketu s node
    /// </summary>
    public void LogNew(int ticketId, IEnumerable<int> nodeIds, int personId)
    {
        Log.Trace("{TicketId} {PersonId}", ticketId, personId);
        using var scope = dbContext.GetScope();
        // Writes one log row for each distinct node id in @nodeIds that has a TicketNode row on
        // any ticket. An id with no TicketNode row gets no entry. The distinct collapses the rows
        // because every other column is the same for all of them.
        var sqlQuery = $"""
            insert into tblLog (lintNodeId, dteLog, liLogPersonId, lintLogKindId, txtLog)
            select distinct
                tn.NodeId,
                getutcdate(),
                @personId,
                {(int)tblLogKind.NewTicket},
                replace((select mString from tString where iStringId = 164), '$1', (
                    select sHdTicket from tHdTicket where iHdTicketId = @ticketId
                ))
            from TicketNode tn
            where tn.NodeId in @nodeIds
            """;

        scope.Connection.Execute(sqlQuery, new
        {
            ticketId,
            nodeIds,
            personId
        }, transaction: scope.Transaction);
    }

    public void LogDeleted(int ticketId, IEnumerable<int> nodeIds, int personId)
    {
        Log.Trace("{TicketId} {PersonId}", ticketId, personId);
        using var scope = dbContext.GetScope();
        // Has the same shape as LogNew but uses the removal kind and tString row 165.
        var sqlQuery = $"""
            insert into tblLog (lintNodeId, dteLog, liLogPersonId, lintLogKindId, txtLog)
            select distinct
                tn.NodeId,
                getutcdate(),
                @personId,
                {(int)tblLogKind.TicketRemoved},
                replace((select mString from tString where iStringId = 165), '$1', (
                    select sHdTicket from tHdTicket where iHdTicketId = @ticketId
                ))
            from TicketNode tn
            where tn.NodeId in @nodeIds
            """;

        scope.Connection.Execute(sqlQuery, new
        {
            ticketId,
            nodeIds,
            personId
        }, transaction: scope.Transaction);
    }

    public void LogDeleted(IEnumerable<int> ticketIds, int nodeId, int personId)
    {
        Log.Trace("{NodeId} {PersonId}", nodeId, personId);
        using var scope = dbContext.GetScope();
        // Here the node is fixed and the text names each matched row's ticket. The distinct
        // therefore gives one entry per ticket in @ticketIds that has any TicketNode row, whatever
        // its node. A ticket linked several times is logged once.
        var sqlQuery = $"""
            insert into tblLog (lintNodeId, dteLog, liLogPersonId, lintLogKindId, txtLog)
            select distinct
                @nodeId,
                getutcdate(),
                @personId,
                {(int)tblLogKind.TicketRemoved},
                replace((select mString from tString where iStringId = 165), '$1', (
                    select sHdTicket from tHdTicket where iHdTicketId = tn.TicketId
                ))
            from TicketNode tn
            where tn.TicketId in @ticketIds
            """;

        scope.Connection.Execute(sqlQuery, new
        {
            ticketIds,
            nodeId,
            personId
        }, transaction: scope.Transaction);
    }

    public void LogDeleted(IEnumerable<int> ticketNodeIds, int personId)
    {
        Log.Trace("{PersonId}", personId);
        using var scope = dbContext.GetScope();
        // Has no distinct, so it writes one log row per TicketNode id in @ticketNodeIds, each
        // naming that row's node and ticket. Ids with no row are skipped.
        var sqlQuery = $"""
            insert into tblLog (lintNodeId, dteLog, liLogPersonId, lintLogKindId, txtLog)
            select
                tn.NodeId,
                getutcdate(),
                @personId,
                {(int)tblLogKind.TicketRemoved},
                replace((select mString from tString where iStringId = 165), '$1', (
                    select sHdTicket from tHdTicket where iHdTicketId = tn.TicketId
                ))
            from TicketNode tn
            where tn.id in @ticketNodeIds
            """;

        scope.Connection.Execute(sqlQuery, new
        {
            ticketNodeIds,
            personId
        }, transaction: scope.Transaction);
    }

    public async Task LogDeletedAsync(IEnumerable<int> ticketNodeIds, int personId, CancellationToken cancellationToken)
    {
        Log.Trace("{PersonId}", personId);
        using var scope = dbContext.GetScope();
        // Async counterpart of the LogDeleted overload that takes TicketNode ids, using the same
        // SQL.
        var sqlQuery = $"""
            insert into tblLog (lintNodeId, dteLog, liLogPersonId, lintLogKindId, txtLog)
            select
                tn.NodeId,
                getutcdate(),
                @personId,
                {(int)tblLogKind.TicketRemoved},
                replace((select mString from tString where iStringId = 165), '$1', (
                    select sHdTicket from tHdTicket where iHdTicketId = tn.TicketId
                ))
            from TicketNode tn
            where tn.id in @ticketNodeIds
            """;

        await scope.Connection.ExecuteAsync(new CommandDefinition(sqlQuery, new
        {
            ticketNodeIds,
            personId
        }, transaction: scope.Transaction,
            flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
}
