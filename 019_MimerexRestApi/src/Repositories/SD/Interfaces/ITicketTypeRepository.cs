/*
 * Declares an internal check of whether a table column is visible for a ticket type.
 */
namespace Mimerex.RestApi.Repositories.SD.Interfaces;

internal interface ITicketTypeRepository
{
    bool ColumnVisible(int ticketTypeId, string tableName, string columnName);
}
