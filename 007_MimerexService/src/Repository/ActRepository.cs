/*
 * Clears the waiting-for-user flag on one act row with a single UPDATE, run on the connection and
 * transaction of a scope taken from the shared database context. The flag is cleared only when the
 * act's sender matches the ticket's user by email or person id, or is a participant recorded for
 * that same ticket.
 */
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;

namespace Mimerex.Service.Repository;

public class ActRepository : RepositoryBase, IActRepository
{
    private readonly IDbContext dbContext;

    //--------------------------------

    public ActRepository(ILogger<ActRepository> logger, IDbContext dbContext) : base(logger)
    {
        this.dbContext = dbContext;
    }

    //--------------------------------

    public async Task ClearWaitingForUserAsync(int actId, CancellationToken cancellationToken)
    {
        logger.LogTrace("{ActId}", actId);
        // When none of the sender conditions match, no row changes and the method still completes
        // without error.
        const string sql = "\r\n                UPDATE tAct SET bWaitingForUser = 0\r\n                FROM tAct\r\n                INNER JOIN tHdTicket ON iHdTicketId = liActHdTicketId\r\n                LEFT JOIN tPerson ON iPersonId = liHdTicketUserPersonId\r\n                LEFT JOIN TicketRequestParticipant TRP ON TRP.PersonId = liActFromPersonId\r\n                WHERE\r\n                    iActId = @actId\r\n                    AND (\r\n                        sHdTicketUserEmail = sActFromEmail\r\n                        OR sPersonEmail = sActFromEmail\r\n                        OR liActFromPersonId = liHdTicketUserPersonId\r\n\t\t                OR (liActFromPersonId = TRP.PersonId AND iHdTicketId=TRP.TicketId)\r\n                    )";

        var parameters = new { actId };

        // Disposing the scope at the end of the method releases it only after the awaited command
        // has finished.
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, parameters, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }
}
