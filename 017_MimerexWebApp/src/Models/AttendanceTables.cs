using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// The static look-ups the attendance models make on the work-time and time-off table classes
    /// (which 008 holds); one class a table, as their Get overloads take the same parameters.
    /// </summary>
    public static class WorkTimeTable
    {
        extension(tWorkTime)
        {
            /// <summary>
            /// The person's intervals that touch the month, with a day's margin on each side: the
            /// intervals are stored in UTC and the report's days are local, so the grid picks each
            /// day's intervals from these.
            /// </summary>
            public static IEnumerable<tWorkTime> Get(int personId, int month, int year)
            {
                var from = new DateTime(year, month, 1).AddDays(-1);
                var to = new DateTime(year, month, 1).AddMonths(1).AddDays(1);
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Query<tWorkTime>(
                        "SELECT * FROM tWorkTime WHERE liPersonId = @personId AND dStart < @to AND (dStop IS NULL OR dStop > @from) ORDER BY dStart",
                        new { personId, from, to }, scope.Transaction).ToList();
                }
            }
        }
    }

    public static class TimeOffTable
    {
        extension(tTimeOff)
        {
            /// <summary>The person's days off in the month.</summary>
            public static IEnumerable<tTimeOff> Get(int personId, int month, int year)
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Query<tTimeOff>(
                        "SELECT * FROM tTimeOff WHERE liPersonId = @personId AND YEAR(dTimeOff) = @year AND MONTH(dTimeOff) = @month ORDER BY dTimeOff",
                        new { personId, month, year }, scope.Transaction).ToList();
                }
            }
        }
    }

    public static class TimeOffKindTable
    {
        extension(tTimeOffKind)
        {
            /// <summary>Every kind of time off, by id.</summary>
            public static IEnumerable<tTimeOffKind> GetAll()
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Query<tTimeOffKind>("SELECT * FROM tTimeOffKind ORDER BY iTimeOffKindId", transaction: scope.Transaction).ToList();
                }
            }
        }
    }
}
