/*
 * Declares ticket type access: raw and locale-specific column lists, lookup by id, and insert.
 * GetByName returns an int rather than a TicketType.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository.Interfaces
{
    public interface ITicketTypeRepository
    {
        IEnumerable<tColumn> GetColumns(int ticketTypeId);
        IEnumerable<vColumnLoc> GetLocalizedColumns(int ticketTypeId, int localeId);
        TicketType GetById(int ticketTypeId);
        int GetByName(string ticketType);
        int Insert(TicketType ticketType);
    }
}
