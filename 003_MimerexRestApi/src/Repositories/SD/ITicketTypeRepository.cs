/*
 * Internal check of whether a table column is visible for a ticket type.
 */
using Mimerex.Rest.Api.Models.SD;

namespace Mimerex.Rest.Api.Repositories.SD
{
    interface ITicketTypeRepository
    {
        bool ColumnVisible(int ticketTypeId, string tableName, string columnName);
    }
}
