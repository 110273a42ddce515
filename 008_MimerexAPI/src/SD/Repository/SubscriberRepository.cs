/*
 * Clears a ticket's subscriptions, checks one subscription, and turns a ticket's or an act's
 * subscribers into persons to notify. Each method opens a scope from the context and runs its
 * command on the scope's transaction. The two person queries append the NotifiablePerson filter
 * and pass the teams flag as @teams, which that filter requires.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Repository;

/// <summary>
/// The persons subscribed to tickets (Subscriber). The persons handed out for notifications are
/// those PersonRepository hands out: active and not disabled, with an e-mail address, or for Teams
/// with an Entra ID account.
/// </summary>
internal class SubscriberRepository : RepositoryBase, ISubscriberRepository
{
    private const string NotifiablePerson = @"P.dPersonRemoved is null and P.bPersonAccountDisabled = 0
                and ((@teams = 0 and isnull(P.sPersonEmail, '') <> '') or (@teams = 1 and isnull(P.AzureAdObjectId, '') <> ''))";

    public SubscriberRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public void RemoveFromTicket(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute("delete from Subscriber where TicketId = @ticketId", new { ticketId }, scope.Transaction);
    }

    public bool IsTicketSubscriber(int personId, int ticketId)
    {
        Log.Trace("{PersonId} {TicketId}", personId, ticketId);
        using var scope = dbContext.GetScope();
        // The query returns 1 when a matching row exists and null otherwise, so duplicate
        // subscriptions still read as true.
        return scope.Connection.ExecuteScalar<int?>(
            "select top 1 1 from Subscriber where TicketId = @ticketId and PersonId = @personId", new { personId, ticketId }, scope.Transaction) == 1;
    }

    public IEnumerable<tPerson> GetForAct(int actId, bool teams = false)
    {
        Log.Trace("{ActId} {Teams}", actId, teams);
        using var scope = dbContext.GetScope();
        // The act leads to its ticket through liActHdTicketId, and from there to that ticket's
        // subscribers.
        return scope.Connection.Query<tPerson>(@"select P.* from Subscriber S
                join tAct A on A.liActHdTicketId = S.TicketId
                join tPerson P on P.iPersonId = S.PersonId
                where A.iActId = @actId and " + NotifiablePerson,
            new { actId, teams }, scope.Transaction).ToList();
    }

    public IEnumerable<tPerson> GetForTicket(int ticketId, bool teams = false)
    {
        Log.Trace("{TicketId} {Teams}", ticketId, teams);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<tPerson>(@"select P.* from Subscriber S
                join tPerson P on P.iPersonId = S.PersonId
                where S.TicketId = @ticketId and " + NotifiablePerson,
            new { ticketId, teams }, scope.Transaction).ToList();
    }
}
