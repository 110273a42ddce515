/*
 * Stores, deletes and looks up rows for incoming messages. Each method opens its own scope from
 * the shared database context and runs on that scope's connection and transaction. Creation goes
 * through the Dapper.Contrib entity insert and deletion by id is a plain DELETE. The lookup finds
 * the act whose stored message id equals a reply's In-Reply-To value, then filters it by who sent
 * that act.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.Service.Repository.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.Service.Repository;

public class ReceivedMessageRepository : RepositoryBase, IReceivedMessageRepository
{
    private readonly IDbContext dbContext;

    //--------------------------------

    public ReceivedMessageRepository(ILogger<ReceivedMessageRepository> logger, IDbContext dbContext) : base(logger)
    {
        this.dbContext = dbContext;
    }

    //--------------------------------

    public async Task<int> CreateAsync(ReceivedMessage receivedMessage)
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();
        // The Dapper.Contrib InsertAsync returns the generated identity of the new row, and that
        // id becomes this method's result. Unlike the other methods, this one takes no
        // cancellation token.
        return await scope.Connection.InsertAsync(receivedMessage, scope.Transaction);
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Id}", id);
        // Deleting an id that has no row affects nothing and raises no error.
        const string sql = "DELETE FROM ReceivedMessage WHERE id = @id";

        var parameters = new { id };

        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, parameters, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
    }

    public async Task<tAct> GetOriginalMessageActForInReplyTo(int ticketId, string inReplyTo, string replyReceiverTo, string replyReceiverCc, int fromPersonId, CancellationToken cancellationToken)
    {
        logger.LogTrace("{TicketId}, {InReplyTo}, {ReplyReceiverTo}, {ReplyReceiverCc}", ticketId, inReplyTo, replyReceiverTo, replyReceiverCc);
        // The act qualifies only when its sender is none of the following: the ticket's solver; a
        // solver-group member, when the ticket has a group but no solver; a section operator, when
        // the ticket has neither; a subscriber; the incoming email's author; or someone named in
        // the reply's To or Cc text. The act must also not be machine-created and must not be the
        // ticket's starting act. A null To or Cc becomes an empty string and so excludes nothing.
        // Because top 1 has no ORDER BY, it may return any one matching row.
        const string sql = "\r\n                select top 1 a.* from tAct a \r\n                join tHdTicket t on a.liActHdTicketId=t.iHdTicketId \r\n                where t.iHdTicketId = @ticketId\r\n\t                -- original sender is not current solver\r\n\t                and isnull(t.liHdTicketSolverPersonId, 0) <> a.liActFromPersonId\r\n\t                -- original sender is not member of assigned solver group or ticket has solver\r\n\t                and (t.liHdTicketSolverPersonId IS NOT NULL or t.SolverGroupRoleId IS NULL or a.liActFromPersonId NOT IN (\r\n\t\t\t                select distinct RP.liRolePersonPersonId\r\n\t\t\t                from tRolePerson RP\r\n\t\t\t                where RP.liRolePersonRoleId = t.SolverGroupRoleId\r\n\t\t                ))\r\n\t                -- original sender is not main solver or ticket has solver or solver group\r\n\t                and (t.liHdTicketSolverPersonId IS NOT NULL or t.SolverGroupRoleId IS NOT NULL or a.liActFromPersonId NOT IN ( \r\n\t\t\t                select distinct v.PersonId \r\n\t\t\t                from vHdSectionOperator v\r\n\t\t\t                where v.HdSectionId = t.liHdTicketHdSectionId\t\t\r\n\t\t                ))\r\n\t                -- original sender is not subscriber\r\n\t                and a.liActFromPersonId not in (select s.PersonId from Subscriber s where s.TicketId = @ticketId)\r\n                    -- original act sender is not email author\r\n\t                and a.liActFromPersonId != @fromPersonId\r\n\t                and a.sActMessageId = @inReplyTo\r\n                    and a.sRecordCreatedByMachine is null \r\n                    and t.liHdTicketStartingActId != a.iActId\r\n                    and lower(isnull(@replyReceiverTo, '')) not like lower('%'+a.sActFromEmail+'%')\r\n                    and lower(isnull(@replyReceiverCc, '')) not like lower('%'+a.sActFromEmail+'%')";

        var parameters = new { ticketId, inReplyTo, replyReceiverTo, replyReceiverCc, fromPersonId };

        using var scope = dbContext.GetScope();
        // Returns null when no act qualifies, because QueryFirstOrDefaultAsync yields the default
        // for a reference type.
        tAct answer = await scope.Connection.QueryFirstOrDefaultAsync<tAct>(new CommandDefinition(sql, parameters, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        return answer;
    }
}
