/*
 * Resolves a ticket for an author with an HtmlTextModel message and returns an int. cost,
 * backResolved, flags and statusChangeFormTable are optional, and flags defaults to
 * Ticket.ResolveFlags.None.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces;

public interface IResolveTicketService
{
    int Resolve(int ticketId, int authorPersonId, HtmlTextModel message, CostModel? cost = null, DateTime? backResolved = null, Ticket.ResolveFlags flags = Ticket.ResolveFlags.None, HtmlTextModel statusChangeFormTable = null);
}
