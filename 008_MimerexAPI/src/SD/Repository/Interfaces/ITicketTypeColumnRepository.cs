/*
 * Declares reading the columns of a ticket type, returned as a sequence despite the GetById name,
 * and inserting one column.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository.Interfaces
{
    public interface ITicketTypeColumnRepository
    {
        IEnumerable<TicketTypeColumn> GetById(int ticketTypeId);
        void Insert(TicketTypeColumn ticketTypeColumn);
    }
}
