/*
 * Reads and writes tHdTicketAltMessageTag rows through Dapper, each method opening a connection
 * scope from the database context and passing that scope's transaction to its statement. It can
 * move tag rows from one ticket id to another, copy a ticket's own tag into a new row for another
 * ticket, and fetch one row by ticket id.
 */
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;

namespace Mimerex.API.SD.Repository
{
    internal class HdTicketAltMessageTagRepository : RepositoryBase, ITicketAltMessageTagRepository
    {
		public HdTicketAltMessageTagRepository(IDbContext dbContext) : base(dbContext) { }

		/// <summary>
		/// Repoints every tag row of oldTicketId to newTicketId; if no rows match, nothing changes
		/// and no error is raised.
		/// </summary>
		public void UpdateByTicketId(int oldTicketId, int newTicketId)
        {
            Log.Trace("UpdateByTicketId");

            using (IConnectionScope dbScope = dbContext.GetScope())
            {
                dbScope.Connection.Execute(@"UPDATE tHdTicketAltMessageTag SET liHdTicketAltMessageTagHdTicketId=@dst WHERE liHdTicketAltMessageTagHdTicketId=@src",
                    param: new { src = oldTicketId, dst = newTicketId }, transaction: dbScope.Transaction);
            }
        }

        public void CopyByTicketId(int copyTicketId, int newTicketId)
        {
            Log.Trace("CopyByTicketId");

			using (IConnectionScope dbScope = dbContext.GetScope())
            {
                // The tag comes from sHdTicketMessageTag of the source ticket in tHdTicket, not
                // from tHdTicketAltMessageTag; if that ticket does not exist, no row is inserted.
                dbScope.Connection.Execute(@"INSERT INTO tHdTicketAltMessageTag(liHdTicketAltMessageTagHdTicketId,sHdTicketAltMessageTag) 
                            SELECT @dst, sHdTicketMessageTag FROM tHdTicket WHERE iHdTicketId=@src",
                    param: new { src = copyTicketId, dst = newTicketId }, transaction: dbScope.Transaction);
            }
        }

		public Common.Model.Database.tHdTicketAltMessageTag GetByTicketId(int ticketId)
		{
			Log.Trace($"{nameof(GetByTicketId)} {nameof(ticketId)}={ticketId}");

			using (IConnectionScope dbScope = dbContext.GetScope())
			{
				// Matches when the ticket id, cast to text, appears anywhere in
				// sHdTicketAltMessageTag; for id 12, a tag containing 123 also matches.
				// QueryFirstOrDefault returns the first such row, or null when none match.
				return dbScope.Connection.QueryFirstOrDefault<Common.Model.Database.tHdTicketAltMessageTag>(@"
					SELECT liHdTicketAltMessageTagHdTicketId, sHdTicketAltMessageTag
					FROM tHdTicketAltMessageTag
					WHERE sHdTicketAltMessageTag LIKE '%' + CAST(@ticketId AS NVARCHAR) + '%'", new { ticketId = ticketId }, transaction: dbScope.Transaction);
			}
		}
	}
}
