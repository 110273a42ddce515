/*
 * Reads opening-hours rows and refreshes their cache through Dapper, with each method opening a
 * ConnectionScope and passing its transaction so the call runs inside whatever transaction the
 * scope carries. UpdateCache runs a stored procedure for one id, and GetById loads a row by key
 * through Dapper.Contrib.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Repository.SD.Implementation
{
    public class OpeningHoursRepository : IOpeningHoursRepository
    {
        public void UpdateCache(int openingHoursId)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Query("spOpeningHoursCache_Update", new { openingHoursId }, scope.Transaction, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        public tOpeningHours GetById(int openingHoursId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Get<tOpeningHours>(openingHoursId, scope.Transaction);
            }
        }

        public IEnumerable<tOpeningHours> FindOpeningHours(string searchQuery)
        {
            using (var scope = ConnectionScope.Get())
            {
                // A null searchQuery disables the filter and returns every row. Otherwise the
                // accent- and case-insensitive collation lets "cafe" match "Café".
                return scope.Connection.Query<tOpeningHours>(@"select * from tOpeningHours 
                      where (@searchQuery IS NULL OR sOpeningHours LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI) 
                      order by sOpeningHours asc", new { searchQuery }, scope.Transaction);
            }
        }
    }
}
