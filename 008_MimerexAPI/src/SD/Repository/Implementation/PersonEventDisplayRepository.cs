/*
 * Maintains PersonEventDisplay rows, which link a person to an act or to a ticket approval item.
 * It can drop every row tied to a ticket's approval items, and it can record that a person has
 * read an act. Each statement runs in the scope's transaction.
 */
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.SD.Repository.Interface;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.SD.Repository.Implementation;

internal class PersonEventDisplayRepository : RepositoryBase, IPersonEventDisplayRepository
{
    public PersonEventDisplayRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Walks down from the ticket to its approvals, then to their items, then deletes the display
    /// rows that point at those items.
    /// </summary>
    public void RemoveTicketApprovalItem(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);
        using (var connScope = dbContext.GetScope())
        {
            connScope.Connection.Execute(@"
                DELETE FROM PersonEventDisplay
				WHERE TicketApprovalItemId IN
				    (SELECT iHdTicketApprovalItemId FROM tHdTicketApprovalItem WHERE liHdTicketApprovalItemHdTicketApprovalId IN
				        (SELECT iHdTicketApprovalId FROM tHdTicketApproval WHERE liHdTicketApprovalHdTicketId = @ticketId))", 
                new
                {
                    ticketId
                },
            connScope.Transaction);
        }
    }

    /// <summary>
    /// Deletes and then inserts in one batch, so the person and act end with one freshly inserted
    /// row whether or not rows existed before.
    /// </summary>
    public void MarkActAsRead(int actId, int personId)
    {
        Log.Trace("{ActId} {PersonId}", actId, personId);
        using (var connScope = dbContext.GetScope())
        {
            connScope.Connection.Execute(@"
                DELETE FROM PersonEventDisplay 
                WHERE PersonId = @personId AND ActId = @actId 

                INSERT INTO PersonEventDisplay(PersonId, ActId)
                VALUES (@personId, @actId)",
             new
             {
                 actId,
                 personId
             },
             connScope.Transaction);
        }
    }
}
