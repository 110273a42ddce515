/*
 * Stores and reads tAct rows, the acts linked to tickets, through Dapper. Apart from Update, which
 * hands off to the base class, each method opens a scope from the injected context, runs one
 * statement or stored procedure on that scope's connection and transaction, and disposes the scope
 * before it returns. Lookups that find nothing return null for rows and 0 for integers. Several
 * queries decide whether an act is communication with the requester by comparing its sender and
 * recipient fields with the requester person and email stored on tHdTicket.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;


namespace Mimerex.API.SD.Repository
{
    internal class ActRepository : RepositoryBase, IActRepository
    {
        public ActRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public int Insert(tAct Act)
        {
            Log.Trace();

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Dapper.Contrib's Insert returns the generated key as a long, and the cast turns
                // it into an int, so the result is the new act's id.
                return (int)scope.Connection.Insert<tAct>(entityToInsert: Act, transaction: scope.Transaction);
            }
        }

        public void ChangeTicketId(int sourceTicketId, int destinationTicketId)
        {
            Log.Trace("{SourceTicketId} {DestinationTicketId}", sourceTicketId, destinationTicketId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Moves every act of the source ticket to the destination ticket in one statement.
                // A source ticket with no acts changes nothing and raises no error, and the
                // affected row count is discarded.
                scope.Connection.Execute("UPDATE tAct SET liActHdTicketId=@dst WHERE liActHdTicketId=@src;", new { src = sourceTicketId, dst = destinationTicketId },transaction: scope.Transaction);
            }
        }

        public tAct GetById(int actId)
        {
            Log.Trace(actId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Dapper.Contrib's Get finds the row by its key and returns null when no act has
                // that id.
                return scope.Connection.Get<tAct>(actId, transaction: scope.Transaction);
            }
        }

        public void Update(tAct act)
        {
            base.Update(act);
        }


        public bool CanRead(int actId, int personId, int personLocaleId, int ticketId)
        {
            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // The result is true only when spRequestCommunication returns at least one row for
                // these arguments, and the columns of that row are never read.
                return scope.Connection.Query("spRequestCommunication", new { request = ticketId, isCustomerPortal = true, personId, mode = 0, actId = actId, operationId = 3, personLocaleId = personLocaleId }, transaction: scope.Transaction, commandType: CommandType.StoredProcedure).Any();
            }
        }

        public tAct GetLastMessageToRequester(int ticketId)
        {
            Log.Trace(ticketId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Returns the newest act by dAct that waits for the user and was sent to exactly
                // the ticket's requester email, or null if there is none. The bracketed form of
                // the address used in GetReopenAttemptsCount does not match here.
                return scope.Connection.QueryFirstOrDefault<tAct>(@"
                    SELECT TOP 1 a.*
                    FROM tAct a
                        JOIN tHdTicket t ON t.iHdTicketId=a.liActHdTicketId
                    WHERE a.bWaitingForUser=1
                        AND t.sHdTicketUserEmail=a.sActToEmail
                        AND t.iHdTicketId=@ticketId
                    ORDER BY a.dAct desc",
                        new { ticketId = ticketId },
                        transaction: scope.Transaction);
            }
        }

        public tAct GetLastProcessFromRequester(int ticketId)
        {
            Log.Trace(ticketId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // The inner query takes the latest dAct among two sets: the requester's own acts
                // that are not removed and not of the Process kind, and the ticket's starting act.
                // The outer query returns an act of this ticket with that date. Example: requester
                // acts at 10:00 and 12:00 and a starting act at 09:00 give 12:00, so the 12:00 act
                // comes back. If several acts share that dAct, no ORDER BY decides which one is
                // returned.
                return scope.Connection.QueryFirstOrDefault<tAct>(@"select A.* 
                        from tAct A
                        join tHdTicket T on T.iHdTicketId = A.liActHdTicketId
                        where dAct = (
                            select max(dAct) from (
                                select dAct from tAct where liActHdTicketId = @ticketId and liActKindId <> @actKindId and liActFromPersonId = T.liHdTicketUserPersonId and dActRemoved IS NULL
                                union
                                select dAct from tAct where liActHdTicketId = @ticketId and iActId = liHdTicketStartingActId
                            ) as a
                        )
                        and A.liActHdTicketId = @ticketId",
                        new { ticketId = ticketId, actKindId = tActKind.ActKind.Process },
                        transaction: scope.Transaction);
            }
        }

        public int GetReopenAttemptsCount(int ticketId, string fromEmail)
        {
            Log.Trace("{TicketId} {FromEmail}", ticketId, fromEmail);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // The reopen deadline is the resolved date plus the section's reopen days, or the
                // removal date if that is later. The count covers kind-1 acts sent to the email,
                // bare or in square brackets, that are dated after the deadline. Example: resolved
                // on the 1st with 5 reopen days gives the 6th, so only acts after the 6th count. A
                // missing ticket, or a NULL deadline on a ticket that is not removed, compares
                // against NULL and gives 0.
                return scope.Connection.ExecuteScalar<int>(@"declare @reopenUntil datetime;
                    
                    select @reopenUntil = (select  CASE
                                WHEN dHdTicketRemoved IS NULL THEN
                                    dUserCanReopenTicketUntil
                                WHEN dUserCanReopenTicketUntil > dHdTicketRemoved THEN
                                    dUserCanReopenTicketUntil
                                ELSE
                                    dHdTicketRemoved
                            END AS dUserCanReopenTicketUntil
                        FROM (
                            SELECT
                                DATEADD(d, nHdSectionUserReopenDays, dHdTicketResolved) AS dUserCanReopenTicketUntil,
                                dHdTicketRemoved
                            FROM tHdTicket
                            LEFT JOIN tHdSection ON  liHdTicketHdSectionId = iHdSectionId
                            WHERE iHdTicketId = @ticketId
							) a);

                    SELECT count(*) 
                    FROM tAct
                    WHERE
                        liActKindId = 1 AND
                        (sActToEmail = @fromEmail OR sActToEmail = '[' + @fromEmail + ']') AND
                        liActHdTicketId = @ticketId AND
                        dAct > @reopenUntil", 
                    new
                    {
                        ticketId = ticketId,
                        fromEmail = fromEmail,
                    }, transaction: scope.Transaction);
            }
        }

        public IEnumerable<tAct> GetTicketCommunicationActs(int ticketId, int systemPersonId)
        {
            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Keeps the acts that are not removed, have an operation id that is null or 3, and
                // are not from the system person. Each one must also carry mark 1 or 2 or be tied
                // to the requester by person id, read flag, sender, or address in To or Cc.
                // buffered: true loads every row before the scope is disposed.
                return scope.Connection.Query<tAct>(@"
SELECT a.*
FROM tAct AS a
INNER JOIN tHdTicket AS t ON t.iHdTicketId = a.liActHdTicketId
WHERE a.liActHdTicketId = @ticketId
    AND a.dActRemoved IS NULL
    AND (a.ActOperationId IS NULL OR a.ActOperationId = 3) -- not operation log or Resolved
    AND a.liActFromPersonId <> @systemPersonId -- no system messages
    AND 
    (
        a.ActMarkId in (1, 2) -- marked important or solution
        OR -- communication with requester
        (
            a.UserRead = 1
            OR (a.liActFromPersonId = t.liHdTicketUserPersonId)
            OR (a.liActToPersonId = t.liHdTicketUserPersonId)
            OR (a.liActFromPersonId IS NULL AND a.sActFromEmail = t.sHdTicketUserEmail)
            OR (a.liActFromPersonId IS NULL AND a.sActFrom = t.sHdTicketUser)
            OR (a.sActTo LIKE '%<' + t.sHdTicketUserEmail + '>%')
            OR (a.sActCc LIKE '%<' + t.sHdTicketUserEmail + '>%')
            OR (a.sActToEmail LIKE t.sHdTicketUserEmail)
        )
    )
ORDER BY a.iActId
            ", new { ticketId, systemPersonId }, transaction: scope.Transaction, buffered: true);
            }
        }

        public int GetTicketIdOfCommunicationAct(int actId, int systemPersonId, bool checkImportantAndRequester = true)
        {
            // Returns the act's ticket id when the act passes the filter, and 0 from
            // QueryFirstOrDefault<int> when it does not.
            var query = @"
SELECT TOP(1) a.liActHdTicketId
FROM tAct AS a
INNER JOIN tHdTicket AS HDT ON HDT.iHdTicketId = a.liActHdTicketId
WHERE a.iActId = @actId
    AND (a.ActOperationId IS NULL OR a.ActOperationId = 3) -- not operation log or Resolved
    AND a.liActFromPersonId <> @systemPersonId -- no system messages";

            // When true, this adds the same mark and requester conditions as
            // GetTicketCommunicationActs, so the two methods agree on which acts qualify.
            if (checkImportantAndRequester)
            {
                query +=
                    @"
    AND 
    (
        a.ActMarkId in (1, 2) -- marked important or solution
        OR -- communication with requester
        (
            a.UserRead = 1
            OR (a.liActFromPersonId = HDT.liHdTicketUserPersonId)
            OR (a.liActToPersonId = HDT.liHdTicketUserPersonId)
            OR (a.liActFromPersonId IS NULL AND a.sActFromEmail = HDT.sHdTicketUserEmail)
            OR (a.liActFromPersonId IS NULL AND a.sActFrom = HDT.sHdTicketUser)
            OR (a.sActTo LIKE '%<' + HDT.sHdTicketUserEmail + '>%')
            OR (a.sActCc LIKE '%<' + HDT.sHdTicketUserEmail + '>%')
            OR (a.sActToEmail LIKE HDT.sHdTicketUserEmail)
        )
    )
";
            }

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<int>(query, new { actId, systemPersonId }, transaction: scope.Transaction);
            }
        }


        public string GetInitialActMessage(int ticketId)
        {
            Log.Trace(ticketId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Follows the ticket's starting-act id to that act and returns its HTML. The
                // result is null when the ticket or the act is missing.
                return scope.Connection.QueryFirstOrDefault<string>(
                    @"SELECT a.ActHtml
FROM tHdTicket AS t
INNER JOIN tAct AS a ON t.liHdTicketStartingActId = a.iActId
WHERE t.iHdTicketId = @ticketId",
                    new { ticketId = ticketId },
                    transaction: scope.Transaction);
            }
        }

        public int GetTicketIdByActId(int actId)
        {
            Log.Trace(actId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Returns 0 when no act has this id.
                return scope.Connection.QueryFirstOrDefault<int>(
                    "select liActHdTicketId from tAct where iActId = @actId",
                    new { actId = actId },
                    transaction: scope.Transaction);
            }
        }
    }
}
