using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.OpeningHours
{
    /// <summary>
    /// The static look-ups 017's callers make on the opening-hours table classes (which 008 holds).
    /// </summary>
    public static class OpeningHoursTables
    {
        extension(tOpeningHours)
        {
            /// <summary>The row by its id; null when there is none.</summary>
            public static tOpeningHours Get(int id)
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Get<tOpeningHours>(id, scope.Transaction);
                }
            }
        }

        extension(tWeekOpeningHours)
        {
            /// <summary>The weekly hours of one opening-hours set.</summary>
            public static IEnumerable<tWeekOpeningHours> GetWeekOpeningHoursForOpeningHours(int openingHoursId)
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Query<tWeekOpeningHours>("select * from tWeekOpeningHours where liOpeningHoursId = @openingHoursId",
                        new { openingHoursId }, scope.Transaction);
                }
            }
        }

        extension(tOpeningHoursException)
        {
            /// <summary>The exceptions (closed or extra open days) of one opening-hours set.</summary>
            public static IEnumerable<tOpeningHoursException> GetOpeningHoursExceptionsForOpeningHours(int openingHoursId)
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Query<tOpeningHoursException>("select * from tOpeningHoursException where liOpeningHoursId = @openingHoursId",
                        new { openingHoursId }, scope.Transaction);
                }
            }
        }
    }
}
