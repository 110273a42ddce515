/*
 * Runs ticket-related SQL through Dapper. It calls stored procedures for ticket hours and
 * full-text data, checks whether a sender may reopen a ticket, clears a waiting-for-email marker,
 * and finds tickets still missing embedding data. Each method takes a scope from IDbContext, uses
 * its connection, passes its transaction so the work joins that transaction, and disposes the
 * scope when done.
 */
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Microsoft.Extensions.Logging;
using System.Data;

namespace Mimerex.Service.Repository;

public class TicketRepository : RepositoryBase, ITicketRepository
{
    private readonly IDbContext dbContext;

    /// <summary>
    /// Seconds, the unit of Dapper's commandTimeout; only the ticket-hours procedure passes it, and
    /// the other commands keep the default timeout.
    /// </summary>
    private const int TimeoutForCountingCommands = 300;

    public TicketRepository(ILogger<TicketRepository> logger, IDbContext dbContext) : base(logger)
    {
        this.dbContext = dbContext;
    }

    public async Task UpdateTicketHoursToCurrentTargetAsync(bool forceAll, CancellationToken cancellationToken)
    {
        logger.LogTrace("{ForceAll}", forceAll);
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition("spUpdateTicketHoursToCurrentTarget",
                new
                {
                    ForceAll = forceAll,
                    TicketId = (int?)null
                },
                transaction: scope.Transaction,
                commandType: CommandType.StoredProcedure, commandTimeout:TimeoutForCountingCommands, cancellationToken:cancellationToken)
        );
    }
    
    public async Task UpdateFtsAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition("spUpdateFTS",
            new
            {
                First = 0,
            },
        transaction: scope.Transaction, commandType: CommandType.StoredProcedure, cancellationToken:cancellationToken
        ));
    }

    public async Task<int> CanUserReopenTicketAsync(int ticketId, int fromPersonId, string? fromEmail, CancellationToken cancellationToken)
    {
        logger.LogTrace("{TicketId}, {FromPersonId}, {FromEmail}", ticketId, fromPersonId, fromEmail);
        using var scope = dbContext.GetScope();
        // If the sender is the ticket's non-guest user, a non-guest participant, or a guest whose
        // email matches the ticket's user email, the result counts rows for this ticket id that
        // are not removed and not open-protected. The same applies when the ticket has no user
        // person and the email matches. Otherwise the result is -1 if the sender is the solver of
        // a resolved ticket, -2 if another solver resolved it, and -3 in every other case.
        return await scope.Connection.QueryFirstAsync<int>(new CommandDefinition(
            @"
                IF ((SELECT COUNT(*) from tHdTicket INNER JOIN tPerson ON tPerson.iPersonId=@fromPersonId WHERE iHdTicketId = @ticketId AND liHdTicketUserPersonId = @fromPersonId AND tPerson.bPersonGuest = 0) > 0 OR
		                (SELECT COUNT(*) from TicketRequestParticipant INNER JOIN tPerson ON tPerson.iPersonId=@fromPersonId WHERE TicketId = @ticketId AND PersonId = @fromPersonId AND tPerson.bPersonGuest = 0) > 0 OR
		                (SELECT COUNT(*) from tHdTicket INNER JOIN tPerson ON tPerson.iPersonId=@fromPersonId WHERE iHdTicketId = @ticketId AND tPerson.bPersonGuest = 1 AND tHdTicket.sHdTicketUserEmail = @fromEmail) > 0 OR
		                (SELECT COUNT(*) from tHdTicket WHERE iHdTicketId = @ticketId AND liHdTicketUserPersonId IS NULL AND tHdTicket.sHdTicketUserEmail = @fromEmail) > 0)
	                SELECT COUNT(*) AS Result
                                FROM tHdTicket AS hdt
                                INNER JOIN vHdTicketCalc AS hdtc ON hdtc.iHdTicketId=hdt.iHdTicketId
                                WHERE hdt.dHdTicketRemoved IS NULL
                                AND hdtc.bHdTicketUserOpenProtected=0
                                AND hdt.iHdTicketId=@ticketId;
                ELSE IF ((SELECT COUNT(*) from tHdTicket WHERE iHdTicketId = @ticketId AND liHdTicketSolverPersonId = @fromPersonId AND dHdTicketResolved IS NOT NULL) > 0 )
	                SELECT -1 AS Result;
                ELSE IF ((SELECT COUNT(*) FROM tHdTicket WHERE iHdTicketId = @ticketId AND liHdTicketSolverPersonId <> @fromPersonId AND dHdTicketResolved IS NOT NULL) > 0 )
	                SELECT -2 AS Result;
                ELSE SELECT -3 AS Result;",
            new { ticketId, fromPersonId, fromEmail}, transaction: scope.Transaction, cancellationToken: cancellationToken
        ));
    }

    public async Task UpdateWaitingForEmailAsync(int ticketId, string? fromEmail, CancellationToken cancellationToken)
    {
        logger.LogTrace("{TicketId}, {FromEmail}", ticketId, fromEmail);
        using var scope = dbContext.GetScope();
        // LIKE treats % and _ in fromEmail as wildcards, and a null fromEmail matches no row, so
        // nothing is cleared.
        await scope.Connection.ExecuteAsync(new CommandDefinition(
            """
                UPDATE tHdTicket SET sHdTicketWaitingForEmail = NULL
                WHERE iHdTicketId = @ticketId
                    AND sHdTicketWaitingForEmail LIKE @fromEmail
            """,
            new
            {
                ticketId = ticketId,
                fromEmail = fromEmail
            },
            transaction: scope.Transaction, cancellationToken: cancellationToken
        ));
    }

    public async Task<IEnumerable<int>> GetTicketsToCalculateDescriptionVectorsAsync(int count, int maxTicketCount, DateTime maxOld, CancellationToken cancellationToken)
    {
        logger.LogTrace("{MaxOld} {MaxCount} {MaxTicketCount}", maxOld, count, maxTicketCount);
        using var scope = dbContext.GetScope();
        // The window is measured from the newest non-removed ticket. With a newest id of 5000 and
        // maxTicketCount 1000, only ids 4001 to 5000 qualify. They must also be newer than maxOld
        // and have no description embedding time. The newest count of them are returned.
        return await scope.Connection.QueryAsync<int>(new CommandDefinition(
            """
            declare @maxTicketId int = (select max(iHdTicketId) from tHdTicket where dHdTicketRemoved is null)

            select top (@count) iHdTicketId
            from tHdTicket t
            left join TicketEmbedding te on te.Id = t.iHdTicketId
            where t.dHdTicketRemoved is null
                and t.dHdTicket > @maxOld
                and t.iHdTicketId > @maxTicketId - @maxTicketCount
                and te.DescriptionTime is null
            order by t.iHdTicketId desc
            """,
            new { maxOld, count, maxTicketCount },
            transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<IEnumerable<int>> GetTicketsToCalculateAssistantVectors(int sectionId, int count, CancellationToken cancellationToken)
    {
        logger.LogTrace("{SectionId} {Count}", sectionId, count);
        using var scope = dbContext.GetScope();
        // The left join keeps tickets with no TicketEmbedding row, whose times are all null, so
        // they qualify along with tickets missing any of the communication, fields or objects
        // time. At most count ids are returned, newest first.
        return await scope.Connection.QueryAsync<int>(new CommandDefinition(
            """
            select top (@count) t.iHdTicketId as Id
            from tHdTicket t
            left join TicketEmbedding te on t.iHdTicketId = te.Id
            where t.liHdTicketHdSectionId = @sectionId
            	and t.dHdTicketRemoved is null
            	and (te.CommunicationTime is null or te.FieldsTime is null or te.ObjectsTime is null)
            order by t.iHdTicketId desc
            """,
            new { sectionId, count },
            transaction: scope.Transaction, cancellationToken: cancellationToken
        ));
    }
}
