/*
 * Declares a single insert for template column values, returning an int.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    public interface ITicketTemplateColumnValueRepository
    {
        int Insert(TicketTemplateColumnValue ticketTemplateColumnValue);
    }
}
