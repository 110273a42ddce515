/*
 * Keeps one PersonTicketDisplay row per person and ticket, holding when the ticket was last
 * displayed and whether it has events the person has not seen yet. Create records a view,
 * MarkTicketNotDisplayed raises the unseen flag for the ticket's other readers, and
 * RemoveByTicketId clears every row for a ticket. Each method opens its own scope and runs in its
 * transaction.
 */
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.SD.Repository.Interface;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.SD.Repository.Implementation;

internal class PersonTicketDisplayRepository : RepositoryBase, IPersonTicketDisplayRepository
{
    public PersonTicketDisplayRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Records that the person has just viewed the ticket. On an existing row it sets LastDisplayed
    /// to UTC now and clears EventsNotDisplayed; otherwise it inserts a row with those values.
    /// </summary>
    public void Create(int ticketId, int personId)
    {
        Log.Trace("{TicketId} {PersonId}", ticketId, personId);
        string sql = @"IF (EXISTS(SELECT top 1 Id FROM PersonTicketDisplay WHERE PersonId = @personId AND TicketId = @ticketId))
                                BEGIN
                                    --Avoid duplication
                                    UPDATE PersonTicketDisplay SET LastDisplayed = GETUTCDATE(), EventsNotDisplayed = 0 WHERE PersonId = @personId AND TicketId = @ticketId
                                END
                                ELSE BEGIN
                                    INSERT INTO PersonTicketDisplay (TicketId, PersonId, LastDisplayed, EventsNotDisplayed) VALUES (@ticketId,@personId,GETUTCDATE(),0)
                                END";
        using (var connScope = dbContext.GetScope())
        {
            connScope.Connection.Execute(sql, new
            {
                ticketId,
                personId
            }, connScope.Transaction);
        }
    }

    /// <summary>
    /// Deletes every person's display row for the ticket.
    /// </summary>
    public void RemoveByTicketId(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using (var connScope = dbContext.GetScope())
        {
            connScope.Connection.Execute("DELETE FROM PersonTicketDisplay WHERE TicketId = @ticketId", new { ticketId }, connScope.Transaction);
        }
    }

    /// <summary>
    /// Sets EventsNotDisplayed to 1 for each person other than notForPersonId who has a display row
    /// for the ticket and appears in vHdTicketPersonRead for it with OnlyRequester 0. Rows already
    /// at 1 are left alone, and people without a display row do not get one.
    /// </summary>
    public void MarkTicketNotDisplayed(int ticketId, int notForPersonId)
    {
        Log.Trace("{TicketId} {NotForPersonId}", ticketId, notForPersonId);
        using (var connScope = dbContext.GetScope())
        {
            connScope.Connection.Execute(@"
                    update ptd
	                set ptd.EventsNotDisplayed = 1
	                from PersonTicketDisplay ptd
		            join vHdTicketPersonRead vpr on vpr.liHdTicketId = @ticketId and vpr.liPersonId = ptd.PersonId
	                where ptd.TicketId = @ticketId
                        and ptd.EventsNotDisplayed = 0
		                and ptd.PersonId != @notForPersonId
		                and vpr.OnlyRequester = 0", new
            {
                ticketId,
                notForPersonId
            }, connScope.Transaction);
        }
    }
}
