/*
 * Converts a set of section ids into the distinct process ids those sections point to.
 */
using Dapper;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Repository.SD.Implementation
{
    public class ProcessesRepository : IProcessesRepository
    {
        public IEnumerable<int> GetBySectionIds(IEnumerable<int> sectionIds)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Dapper expands the sectionIds sequence into an IN list, and distinct stops
                // shared processes from repeating.
                var sql = @"select distinct TicketTypeId from tHdSection where iHdSectionId in @sectionIds";
                return scope.Connection.Query<int>(sql, new { sectionIds }, scope.Transaction);
            }
        }
    }
}
