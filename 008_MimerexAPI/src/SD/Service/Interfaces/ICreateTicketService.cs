/*
 * Declares building a ticket from a NewTicketModel, returning a tHdTicket.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface ICreateTicketService
    {
        tHdTicket Create(NewTicketModel model);
    }
}
