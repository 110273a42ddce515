/*
 * Declares closing a ticket by id on behalf of an author, with flags defaulting to None.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces;

internal interface ICloseTicketService
{
    void Close(int ticketId, int authorPersonId, Ticket.CloseFlags flags = Ticket.CloseFlags.None);
}
