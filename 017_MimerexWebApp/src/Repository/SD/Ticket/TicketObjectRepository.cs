/*
 * Counts a ticket's nodes that are not marked removed, on the connection and transaction of a
 * ConnectionScope.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.SD.Ticket.Interfaces;
using Dapper;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.SD.Ticket
{
    public class TicketObjectRepository : ITicketObjectRepository
    {
        public async Task<int> GetCountAsync(int ticketId, CancellationToken cancellationToken)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // Rows with a Removed value are left out. count(id) always returns one row, so a
            // ticket with no live nodes gives 0.
            string sqlExpression = "select count(id) from TicketNode where TicketId = @ticketId and Removed is null";
            // Cancellation is passed through to the query.
            return await scope.Connection.QueryFirstOrDefaultAsync<int>(new(sqlExpression, new { ticketId }, cancellationToken: cancellationToken, transaction: scope.Transaction, flags: CommandFlags.Pipelined));
        }
    }
}
