/*
 * Moves, copies and looks up the alternative message tags of tickets with Dapper, using the
 * scope's connection and transaction so each call joins the caller's transaction. UpdateByTicketId
 * repoints existing tags to another ticket. CopyByTicketId seeds a new ticket's tag from another
 * ticket's message tag. GetByTicketId searches tag text for the ticket number.
 */
using Dapper;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.SD.Repository
{
    internal class TicketAltMessageTagRepository : RepositoryBase, Interfaces.ITicketAltMessageTagRepository
    {
        public TicketAltMessageTagRepository(Mimerex.Context.DB.IDbContext dbContext) : base(dbContext) { }

        public void UpdateByTicketId(int oldTicketId, int newTicketId)
        {
            Log.Trace("{OldTicketId} {NewTicketId}", oldTicketId, newTicketId);
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute("UPDATE tHdTicketAltMessageTag SET liHdTicketAltMessageTagHdTicketId=@dst WHERE liHdTicketAltMessageTagHdTicketId=@src",
                                                new { src = oldTicketId, dst = newTicketId }, scope.Transaction);
            }
        }

        public void CopyByTicketId(int copyTicketId, int newTicketId)
        {
            Log.Trace("{CopyTicketId} {NewTicketId}", copyTicketId, newTicketId);
            using (var scope = dbContext.GetScope())
            {
                // The copied text comes from the source ticket's sHdTicketMessageTag column in
                // tHdTicket, not from the tag table. No row is inserted when the source ticket
                // does not exist.
                scope.Connection.Execute(@"INSERT INTO tHdTicketAltMessageTag(liHdTicketAltMessageTagHdTicketId,sHdTicketAltMessageTag) 
                            SELECT @dst, sHdTicketMessageTag FROM tHdTicket WHERE iHdTicketId=@src",
                                new { src = copyTicketId, dst = newTicketId }, scope.Transaction);
            }
        }

        public Common.Model.Database.tHdTicketAltMessageTag? GetByTicketId(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            using (var scope = dbContext.GetScope())
            {
                // The ticket id is matched as a substring of the tag text, so id 12 matches any
                // tag containing 12, such as one containing 5123. The method returns the first row
                // found, or null when none matches.
                return scope.Connection.QueryFirstOrDefault<Common.Model.Database.tHdTicketAltMessageTag>(@"
					SELECT liHdTicketAltMessageTagHdTicketId, sHdTicketAltMessageTag
					FROM tHdTicketAltMessageTag
					WHERE sHdTicketAltMessageTag LIKE '%' + CAST(@ticketId AS NVARCHAR) + '%'"
                    , new { ticketId }, scope.Transaction);
            }
        }
    }
}
