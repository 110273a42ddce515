/*
 * Tracks web app login sessions in the WebAppActiveSession table, keyed by TicketGUID. Its scopes
 * come from the injected IDbContext. Expiry is always compared with the database server's UTC
 * clock, so an expired session is never returned.
 */
using System;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.Context.DB;

namespace Mimerex.WebApp.Repository.Common
{
    public class WebAppActiveSessionRepository : IWebAppActiveSessionRepository
    {
        private readonly IDbContext dbContext;

        public WebAppActiveSessionRepository(IDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Returns null when the GUID is unknown or its ExpireDate has passed. NoCache keeps Dapper
        /// from caching this query's metadata.
        /// </summary>
        public async Task<WebAppActiveSession> GetBySessionGuidAsync(string sessionGuid)
        {
            using (var scope = dbContext.GetScope())
            {
                var result = await scope.Connection.QueryFirstOrDefaultAsync<WebAppActiveSession>(
                    new CommandDefinition(
                    "SELECT * FROM WebAppActiveSession WHERE TicketGUID = @ticketGuid AND ExpireDate > GETUTCDATE()",
                    new { ticketGuid = sessionGuid },
                    scope.Transaction,
                    flags: CommandFlags.NoCache));

                return result;
            }
        }

        /// <summary>
        /// Contrib Insert writes every mapped property of the session.
        /// </summary>
        public void InsertNewSession(WebAppActiveSession session)
        {
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Insert(session, scope.Transaction);
            }
        }

        public void RemoveSession(Guid sessionGuid)
        {
            using (var scope = dbContext.GetScope())
            {
                // Besides the given session, this statement also deletes every session that has
                // already expired. Removing one session therefore clears out stale rows as well.
                scope.Connection.Execute("DELETE FROM WebAppActiveSession WHERE TicketGUID = @ticketGuid OR ExpireDate < GETUTCDATE()", new { ticketGuid = sessionGuid }, scope.Transaction);
            }
        }
    }
}
