/*
 * Keeps SLA alert rows in tSlaAlert through the scope-provided connection and transaction, either
 * moving every alert from one ticket id to another or inserting a new alert.
 */
namespace Mimerex.API.SD.Repository.Implementation;

using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

using static Log;

internal class SlaAlertRepository : RepositoryBase, ISlaAlertRepository
{
    public SlaAlertRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public void UpdateTicketId(int originalTicketId, int newTicketId)
    {
        Trace("{OriginalTicketId} {NewTicketId}", originalTicketId, newTicketId);

        using var scope = dbContext.GetScope();
        // Rewrites all alerts of the source ticket in one statement, and if none exist no rows
        // change.
        scope.Connection.Execute("update tSlaAlert set liHdTicketId=@dst where liHdTicketId=@src", new {src = originalTicketId, dst = newTicketId}, scope.Transaction);
    }

    public void Insert(tSlaAlert slaAlert)
    {
        Trace();

        using var scope = dbContext.GetScope();
        scope.Connection.Insert(slaAlert, scope.Transaction);
    }
}
