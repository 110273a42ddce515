/*
 * Tracks per person when a ticket was last displayed and whether it has events that person has not
 * seen. Create records a view, MarkTicketNotDisplayed flags other readers after a change, and
 * RemoveByTicketId clears all tracking for a ticket. Each call uses its own database scope.
 */
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.SD.Repository
{
    internal class PersonTicketDisplayRepository : RepositoryBase, IPersonTicketDisplayRepository
    {

        public PersonTicketDisplayRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Upsert keyed on (PersonId, TicketId) that sets LastDisplayed to the current UTC time and
        /// clears EventsNotDisplayed, whether or not the row already existed.
        /// </summary>
        public void Create(int ticketId, int personId)
        {
            Log.Trace("{TicketId} {PersonId}", ticketId, personId);

            const string sql = @"IF (EXISTS(SELECT top 1 Id FROM PersonTicketDisplay WHERE PersonId = @personId AND TicketId = @ticketId))
                                BEGIN
                                    --Avoid duplication
                                    UPDATE PersonTicketDisplay SET LastDisplayed = GETUTCDATE(), EventsNotDisplayed = 0 WHERE PersonId = @personId AND TicketId = @ticketId
                                END
                                ELSE BEGIN
                                    INSERT INTO PersonTicketDisplay (TicketId, PersonId, LastDisplayed, EventsNotDisplayed) VALUES (@ticketId,@personId,GETUTCDATE(),0)
                                END";

            using var scope = dbContext.GetScope();

            scope.Connection.Execute(sql,
                new { ticketId, personId },
                scope.Transaction);
        }

        public void RemoveByTicketId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            using var scope = dbContext.GetScope();

            scope.Connection.Execute(@"DELETE FROM PersonTicketDisplay WHERE TicketId = @ticketId", 
                new { ticketId }, 
                scope.Transaction);
        }

        /// <summary>
        /// Sets EventsNotDisplayed to 1 on existing rows for the ticket. It skips notForPersonId,
        /// rows already flagged, and people who are not in vHdTicketPersonRead for this ticket or
        /// are listed there only as requester. People without a display row get none.
        /// </summary>
        public void MarkTicketNotDisplayed(int ticketId, int notForPersonId)
        {
            Log.Trace("{TicketId} {NotForPersonId}", ticketId, notForPersonId);

            using var scope = dbContext.GetScope();

            scope.Connection.Execute(@"
                    update ptd
	                set ptd.EventsNotDisplayed = 1
	                from PersonTicketDisplay ptd
		            join vHdTicketPersonRead vpr on vpr.liHdTicketId = @ticketId and vpr.liPersonId = ptd.PersonId
	                where ptd.TicketId = @ticketId
                        and ptd.EventsNotDisplayed = 0
		                and ptd.PersonId != @notForPersonId
		                and vpr.OnlyRequester = 0",
                new { ticketId, notForPersonId },
                scope.Transaction);
        }
    }
}
