/*
 * Reads the custom column definitions for the ticket custom table that are not removed, and can
 * leave out the given column ids.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Repository.SD.Implementation
{
    public class CustomColumnsRepository : ICustomColumnsRepository
    {
        public IEnumerable<tColumn> GetAllTicketCustomColumns(IEnumerable<int> excludeIds = null)
        {
            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                // A null exclusion list becomes an empty sequence, so the NOT IN filter excludes
                // nothing rather than failing on a null parameter.
                return scopeInfo.Connection.Query<tColumn>(
                    "select * from tColumn where sTable = 'tHdTicketCust' and Removed is null and iColumnId not in @excludeIds",
                       new { excludeIds = excludeIds ?? Enumerable.Empty<int>() }, scopeInfo.Transaction);
            }
        }
    }
}
