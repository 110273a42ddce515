using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.PeriodicAlerts
{
    /// <summary>
    /// The static look-ups and changes 017's callers make on the PeriodicAlert table class (which 008 holds).
    /// </summary>
    public static class PeriodicAlertTable
    {
        extension(PeriodicAlert)
        {
            /// <summary>The alert by its id; null when there is none.</summary>
            public static PeriodicAlert GetById(int id)
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.Get<PeriodicAlert>(id, scope.Transaction);
                }
            }

            public static void Delete(int id)
            {
                using (var scope = ConnectionScope.Get())
                {
                    scope.Connection.Execute("delete from PeriodicAlert where id = @id", new { id }, scope.Transaction);
                }
            }

            /// <summary>Allows (sends) or forbids the alert.</summary>
            public static void SetEnabled(int id, bool enabled)
            {
                using (var scope = ConnectionScope.Get())
                {
                    scope.Connection.Execute("update PeriodicAlert set IsEnabled = @enabled where id = @id", new { id, enabled }, scope.Transaction);
                }
            }
        }
    }
}
