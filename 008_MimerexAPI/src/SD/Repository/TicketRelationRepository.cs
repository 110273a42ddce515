/*
 * Stores and queries relations between two tickets, each row holding a begin ticket, an end ticket
 * and a relation type, using Dapper over a scope taken from the shared database context. Every
 * method opens its own scope with dbContext.GetScope() and passes that scope's transaction to its
 * command. Three constraint checks hand the candidate relation to database scalar functions and
 * turn a zero result into true. List and count reads go through the vTicketRelation view, while
 * GetAsync reads the TicketRelation table directly. Removing by id is a soft delete that records
 * the person and the time.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Repository
{
    class TicketRelationRepository : RepositoryBase, ITicketRelationRepository
    {
        public TicketRelationRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Dapper.Contrib's Insert writes the row. The id returned is read from relation.id after
        /// the scope is disposed, so the result depends on Insert having set the key property on
        /// the passed object.
        /// </summary>
        public int Create(TicketRelation relation)
        {
            Log.Trace();

            using (var connection = dbContext.GetScope())
            {
                connection.Connection.Insert(relation, connection.Transaction);
            }

            return relation.id;
        }

        /// <summary>
        /// The function gets the relation's own id as well as its two ends and its type. A scalar
        /// of 0 maps to true and any other value to false. No row at all yields the default 0,
        /// which also counts as satisfied.
        /// </summary>
        public bool SatisfyCycleConstraint(TicketRelation relation)
        {
            Log.Trace();

            using (var connection = dbContext.GetScope())
            {
                var isSatisfied = connection.Connection.QuerySingleOrDefault<int>(
                    @"select dbo.fnCheckRelCycles(@ticketRelationId,@beginTicketId,@endTicketId,@ticketRelationTypeId) as result",
                    new { ticketRelationId = relation.id, beginTicketId = relation.BeginHdTicketId, endTicketId = relation.EndHdTicketId, ticketRelationTypeId = relation.TicketRelationTypeId },
                    connection.Transaction) == 0;

                return isSatisfied;
            }
        }

        /// <summary>
        /// Same pattern as SatisfyCycleConstraint: a result of 0, or no row, means satisfied.
        /// </summary>
        public bool SatisfyDuplicityConstraint(TicketRelation relation)
        {
            Log.Trace();

            using (var connection = dbContext.GetScope())
            {
                var isSatisfied = connection.Connection.QuerySingleOrDefault<int>(
                    @"select dbo.fnCheckRelDuplicity(@ticketRelationId,@beginTicketId,@endTicketId,@ticketRelationTypeId) as result",
                    new { ticketRelationId = relation.id, beginTicketId = relation.BeginHdTicketId, endTicketId = relation.EndHdTicketId, ticketRelationTypeId = relation.TicketRelationTypeId },
                    connection.Transaction) == 0;

                return isSatisfied;
            }
        }

        /// <summary>
        /// Same pattern again: a result of 0, or no row, means satisfied.
        /// </summary>
        public bool SatisfyOneToManyConstraint(TicketRelation relation)
        {
            Log.Trace();

            using (var connection = dbContext.GetScope())
            {
                var isSatisfied = connection.Connection.QuerySingleOrDefault<int>(
                    @"select dbo.fnCheckRelOneToMany(@ticketRelationId,@beginTicketId,@endTicketId,@ticketRelationTypeId) as result",
                    new { ticketRelationId = relation.id, beginTicketId = relation.BeginHdTicketId, endTicketId = relation.EndHdTicketId, ticketRelationTypeId = relation.TicketRelationTypeId },
                    connection.Transaction) == 0;

                return isSatisfied;
            }
        }

        public void RemoveOneToManyRelationsFromTickets(IEnumerable<int> ticketsIds)
        {
            Log.Trace();

            using (var connection = dbContext.GetScope())
            {
                var query =
                    @"DELETE FROM TicketRelation 
                            WHERE EndHdTicketId IN @ticketsIds
                            AND TicketRelationTypeId IN (SELECT id FROM TicketRelationType WHERE OneToMany = 1)";

                connection.Connection.Execute(query, new { ticketsIds }, connection.Transaction);
            }
        }

        /// <summary>
        /// Repoints every relation end that refers to the source ticket to the destination ticket,
        /// begin ends first and then end ends, in one batch. Example with src 5 and dst 8: rows
        /// (5→7) and (9→5) become (8→7) and (9→8). A (5→5) row becomes (8→8). There is no Removed
        /// filter, so soft-removed rows move too.
        /// </summary>
        public void SwitchOrder(int sourceTicketId, int destinationTicketId)
        {
            Log.Trace("{SourceTicketId} {DestinationTicketId}", sourceTicketId, destinationTicketId);

            using (var connection = dbContext.GetScope())
            {
                connection.Connection.Execute(
                    "UPDATE TicketRelation SET BeginHdTicketId=@dst WHERE BeginHdTicketId=@src;UPDATE TicketRelation SET EndHdTicketId=@dst WHERE EndHdTicketId=@src;",
                    new { dst = destinationTicketId, src = sourceTicketId },
                    connection.Transaction);
            }
        }

        /// <summary>
        /// Returns relations in either direction that touch the ticket. Dapper's Query buffers by
        /// default, so the rows are materialised before the scope is disposed.
        /// </summary>
        public IEnumerable<TicketRelation> GetByTicketId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            using (var connection = dbContext.GetScope())
            {
                return connection.Connection.Query<TicketRelation>(
                                @"
                    select * from vTicketRelation where BeginHdTicketId = @ticketId or EndHdTicketId = @ticketId", new { ticketId }, connection.Transaction);
            }
        }

        /// <summary>
        /// The UNION has two halves. The first takes parentOf relations that end at the given
        /// ticket, with t joined to the begin ticket. The second takes blocked relations that begin
        /// at the given ticket, with t joined to the end ticket. In both halves, t is the other
        /// ticket and must be neither resolved nor removed, while tt is the given ticket. UNION
        /// also drops duplicate rows.
        /// </summary>
        public IEnumerable<ResolvedTicketRelationsModel> GetTicketChildAndBlocksRelations(int resolvedTicketId)
        {
            Log.Trace("{ResolvedTicketId}", resolvedTicketId);

            using (var connection = dbContext.GetScope())
            {
                // These relation type ids are sent as parameters. GetOpenChildTicketCount and
                // GetOpenBlockedTicketCount repeat the same values, so all three must stay in
                // step.
                int parentOf = 2; int blocked = 4;

                return connection.Connection.Query<ResolvedTicketRelationsModel>(
                                @"
					SELECT  
					    BeginHdTicketId as BeginTicketId, 
					    EndHdTicketId as EndTicketId,
					    TicketRelationTypeId as RelationTypeId, 
					    t.sHdTicketMessageTag as RelatedTicketMessageTag,
                        t.sHdTicket as RelatedTicketName,
					    tt.sHdTicketMessageTag as ResolvedTicketMessageTag,
					    tt.sHdTicket as ResolvedTicketName                      
					FROM vTicketRelation tr
					JOIN tHdTicket t ON tr.BeginHdTicketId=t.iHdTicketId
					JOIN tHdTicket tt ON tr.EndHdTicketId=tt.iHdTicketId
					WHERE TicketRelationTypeId = @parentOf AND EndHdTicketId = @resolvedTicketId
						AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL

					UNION

					SELECT  
					    BeginHdTicketId as BeginTicketId, 
					    EndHdTicketId as EndTicketId,
					    TicketRelationTypeId as RelationTypeId, 
					    t.sHdTicketMessageTag as RelatedTicketMessageTag,
                        t.sHdTicket as RelatedTicketName,
					    tt.sHdTicketMessageTag as ResolvedTicketMessageTag,
					    tt.sHdTicket as ResolvedTicketName
					FROM vTicketRelation tr
					JOIN tHdTicket t ON tr.EndHdTicketId=t.iHdTicketId
					JOIN tHdTicket tt ON tr.BeginHdTicketId=tt.iHdTicketId
					WHERE TicketRelationTypeId = @blocked AND BeginHdTicketId = @resolvedTicketId 
						AND t.dHdTicketResolved IS NULL AND t.dHdTicketRemoved IS NULL",
                        new { resolvedTicketId, parentOf, blocked }, connection.Transaction);
            }
        }

        /// <summary>
        /// Counts parentOf relations that begin at this ticket and whose end ticket is still open,
        /// meaning not resolved and not removed. COUNT without GROUP BY always returns one row.
        /// </summary>
        public int GetOpenChildTicketCount(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            using (var connection = dbContext.GetScope())
            {
                int parentOf = 2;

                return connection.Connection.QueryFirstOrDefault<int>(
                                    @"
					SELECT COUNT (1) as ChildTicketCount
                    FROM vTicketRelation tr
                    JOIN tHdTicket T ON T.iHdTicketId = tr.EndHdTicketId
                    WHERE tr.TicketRelationTypeId = @parentOf AND tr.BeginHdTicketId = @ticketId
                    AND T.dHdTicketResolved IS NULL AND T.dHdTicketRemoved IS NULL",
                            new { ticketId, parentOf }, connection.Transaction);
            }
        }

        /// <summary>
        /// Counts blocked relations that end at this ticket and whose begin ticket is still open.
        /// This is the mirror direction of the second half of GetTicketChildAndBlocksRelations.
        /// </summary>
        public int GetOpenBlockedTicketCount(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            using (var connection = dbContext.GetScope())
            {
                int blocked = 4;

                return connection.Connection.QueryFirstOrDefault<int>(
                                    @"
					SELECT COUNT (1) as BlockedTicketCount
                        FROM vTicketRelation tr
                        JOIN tHdTicket T ON T.iHdTicketId = tr.BeginHdTicketId
                        WHERE tr.TicketRelationTypeId = @blocked AND tr.EndHdTicketId = @ticketId
                        AND T.dHdTicketResolved IS NULL AND T.dHdTicketRemoved IS NULL",
                            new { ticketId, blocked }, connection.Transaction);
            }
        }

        /// <summary>
        /// The row stays in place and gets the person and the server's UTC time. An id that does
        /// not exist updates nothing and raises no error.
        /// </summary>
        public async Task RemoveAsync(int id, int personId, CancellationToken cancellationToken)
        {
            Log.Trace("{Id} {PersonId}", id, personId);

            using var scope = dbContext.GetScope();

            await scope.Connection.ExecuteAsync(new CommandDefinition(
                @"UPDATE TicketRelation SET RemovedByPersonId=@personId, Removed=GETUTCDATE() WHERE id=@id",
                new { id, personId },
                scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Reads the base table with no Removed filter, so a soft-removed relation is still
        /// returned. The result is null when no row has the id.
        /// </summary>
        public async Task<TicketRelation> GetAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);

            using var scope = dbContext.GetScope();

            return await scope.Connection.QueryFirstOrDefaultAsync<TicketRelation>(new CommandDefinition(
                @"SELECT * FROM TicketRelation WHERE id=@id",
                new { id },
                scope.Transaction,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// The counting is done by a stored procedure, with onlyParents fixed to false.
        /// QuerySingleAsync throws unless the procedure yields exactly one row.
        /// </summary>
        public async Task<int> GetCountAsync(int ticketId, int personId, CancellationToken cancellationToken)
        {
            Log.Trace("{TicketId} {PersonId}", ticketId, personId);

            using var scope = dbContext.GetScope();

            return await scope.Connection.QuerySingleAsync<int>(
                new CommandDefinition(
                    "Internal.spRequestLinksCount",
                    new { ticketId, personId, onlyParents = false },
                    scope.Transaction,
                    commandType: CommandType.StoredProcedure,
                    cancellationToken: cancellationToken));
        }
    }
}
