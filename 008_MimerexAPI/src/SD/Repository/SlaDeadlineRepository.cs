/*
 * Gets an SLA deadline from the database scalar function dbo.fDeadline. The function takes an
 * opening-hours id, a start time and a number of hours, and the result comes back as a nullable
 * date.
 */
using System;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.SD.Repository
{
    internal class SlaDeadlineRepository : RepositoryBase, ISlaDeadlineRepository
    {
        public SlaDeadlineRepository(IDbContext dbContext) : base(dbContext) { }

        public DateTime? GetDeadline(int? openingHoursId, DateTime fromDate, double? hoursToAdd)
        {
            Log.Trace("{OpeningHoursId} {FromDate} {HoursToAdd}", openingHoursId, fromDate, hoursToAdd);
            using var sql = dbContext.GetScope();
            // ExecuteScalar<DateTime?> gives null when the function returns NULL, and the scope's
            // transaction is passed so the query runs inside it.
            return sql.Connection.ExecuteScalar<DateTime?>("SELECT dbo.fDeadline(@OpeningHoursId, @DateFrom, @Hours)", new { OpeningHoursId = openingHoursId, DateFrom = fromDate, Hours = hoursToAdd}, sql.Transaction);
        }
    }
}
