/*
 * Reads and writes the tProperty row named UnreportedTimeTolerance, exposing its iPropertyValue as
 * the string minutes. Get returns null when the row is missing, because FirstOrDefault replaces
 * the instance built first; Save updates the row, or inserts it when the update touched none.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models.SettingsSD
{
    public class SettingsSDAttendanceModel
    {
        public SettingsSDAttendanceModel()
        {
        }

        public string? minutes { get; set; }

        public static SettingsSDAttendanceModel Get()
        {
            SettingsSDAttendanceModel settingsSDAttendance = new SettingsSDAttendanceModel();
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                settingsSDAttendance = scope.Connection.Query<SettingsSDAttendanceModel>(@"Select iPropertyValue AS minutes FROM tProperty
WHERE sProperty = 'UnreportedTimeTolerance'", transaction: scope.Transaction).FirstOrDefault();
            }
            return settingsSDAttendance;
        }

        public static bool Save(SettingsSDAttendanceModel model)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // UPDATE followed by IF @@ROWCOUNT = 0 INSERT runs as one batch, so the first save
                // creates the row and later saves overwrite it; a null minutes value is stored as
                // NULL.
                scope.Connection.Query(@"UPDATE tProperty SET iPropertyValue = @minutes where sProperty = 'UnreportedTimeTolerance'
                                         IF @@ROWCOUNT = 0
                                         INSERT INTO tProperty(sProperty, iPropertyValue) VALUES('UnreportedTimeTolerance', @minutes)",
                    new
                    {
                        minutes = model.minutes,
                    },
                    transaction: scope.Transaction);
                    }
            // Returns true whenever the query did not throw, and database errors reach the caller
            // as exceptions.
            return true;
        }
    }
}
