/*
 * Removes a ticket and restores a removed one on behalf of a person. Both take Ticket.RemoveFlags,
 * which defaults to None.
 */
namespace Mimerex.API.SD.Service.Interfaces;

interface IRemoveTicketService
{
    public void Remove(int ticketId, int personId, Ticket.RemoveFlags flags = Ticket.RemoveFlags.None);
    public void RestoreRemoved(int ticketId, int personId, Ticket.RemoveFlags flags = Ticket.RemoveFlags.None);
}
