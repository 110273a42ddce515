/*
 * Writes tSlaAlert rows through Dapper: inserts a new alert via Dapper.Contrib and moves existing
 * alerts from one ticket to another, each call in its own scope from the injected context under
 * that scope's transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.SD.Repository
{
    internal class SlaAlertRepository : RepositoryBase, ISlaAlertRepository
    {
        public SlaAlertRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Updates SLA alert after service item transition
        /// </summary>
        /// <param name="originalTicketId">Original ticket identifier</param>
        /// <param name="newTicketId">New ticket identifier</param>
        public void UpdateTicketId(int originalTicketId, int newTicketId)
        {
            Log.Trace($"{{OriginalTicketId}} {{NewTicketId}}", originalTicketId, newTicketId);
            // Every alert whose liHdTicketId equals originalTicketId is moved, so alerts on ticket
            // 10 all go to 25; if none match, nothing changes and no error is raised.
            using (var scope = dbContext.GetScope())
                scope.Connection.Execute("update tSlaAlert set liHdTicketId=@dst where liHdTicketId=@src",
                    new { dst = newTicketId, src = originalTicketId },
                    scope.Transaction);
        }

        public void Insert(tSlaAlert slaAlert)
        {
            Log.Trace($"");
            using (var scope = dbContext.GetScope())
                scope.Connection.Insert(slaAlert, scope.Transaction);
        }
    }
}
