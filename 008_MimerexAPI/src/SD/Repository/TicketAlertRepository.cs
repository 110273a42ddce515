/*
 * Stores and checks alert rows for tickets through Dapper, running each call on the connection and
 * transaction of a scope from the shared database context. ExistByParams lets a caller test for a
 * matching alert before Insert adds one, and RecalcForTicketByTypes clears chosen alert types so a
 * stored procedure can rebuild the ticket's alerts.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.SD.Repository
{
    internal class TicketAlertRepository : RepositoryBase, Interfaces.ITicketAlertRepository
    {
        public TicketAlertRepository(Mimerex.Context.DB.IDbContext dbContext) : base(dbContext) { }

        public bool ExistByParams(int ticketId, int alertType, int severityId, double? param1)
        {
            Log.Trace("{TicketId} {AlertType} {SeverityId} {Param1}", ticketId, alertType, severityId, param1);
            using (var scope = dbContext.GetScope())
            {
                // The param1 clause lets two nulls match, because plain SQL equality is never true
                // for null; with param1 null, only rows whose Param1 is null match.
                return scope.Connection.Query<int>(@"
                    select top 1 1 from TicketAlert where TicketAlertTypeId = @alertType and TicketId = @ticketId and SeverityId = @severityId and ((@param1 is null and Param1 is null) or (@param1 is not null and Param1 = @param1))", new { ticketId, alertType, severityId, param1 }, scope.Transaction).Any();
            }
        }

        public void Insert(Common.Model.Database.TicketAlert ticketAlert)
        {
            Log.Trace();
            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Insert(ticketAlert, transaction: scope.Transaction);
            }
        }

        public void RecalcForTicketByTypes(int ticketId, params IEnumerable<int> ticketAlertTypes)
        {
            Log.Trace("{TicketId}", ticketId);

            using (var scope = dbContext.GetScope())
            {
                // The ticket's TopTicketAlertId is cleared before the alerts are deleted, and the
                // procedure then runs on the remaining alerts. Dapper expands ticketAlertTypes
                // into an IN list.
                scope.Connection.Execute(@"
                    update tHdTicket set TopTicketAlertId = null where iHdTicketId = @ticketId

                    delete from TicketAlert where TicketId = @ticketId and TicketAlertTypeId in @ticketAlertTypes

                    exec spUpdateTicketAlert @ticketId",
                    new { ticketId, ticketAlertTypes }, scope.Transaction
                );
            }
        }

    }
}
