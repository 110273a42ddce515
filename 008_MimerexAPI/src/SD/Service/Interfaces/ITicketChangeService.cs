/*
 * Records a ticket change with the old and new values as objects and returns an int. The second
 * overload names a table and column, with an optional column id, and has the same signature as
 * ITicketService.NewChange.
 */
namespace Mimerex.API.SD.Service.Interfaces;

public interface ITicketChangeService
{
    public int NewChange(int ticketId, int authorPersonId, string fieldName, object oldValue, object newValue);
    public int NewChange(int ticketId, int personId, string tableName, string columnName, object oldValue, object newValue, int? columnId = null);
}
