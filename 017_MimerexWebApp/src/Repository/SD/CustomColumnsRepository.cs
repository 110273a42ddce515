/*
 * Reads the column definitions registered for the tHdTicketCust table that are not marked Removed,
 * leaving out the given column ids.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.SD;

public class CustomColumnsRepository : ICustomColumnsRepository
{
    public IEnumerable<tColumn> GetAllTicketCustomColumns(IEnumerable<int> excludeIds = null)
    {
        using var conn = ConnectionScope.Get();
        // Dapper expands the excludeIds sequence into the values of the not-in list.
        return conn.Connection.Query<tColumn>(@"select * from tColumn where sTable = 'tHdTicketCust' and Removed is null and iColumnId not in @excludeIds",
        new { excludeIds }, conn.Transaction);
    }
}
