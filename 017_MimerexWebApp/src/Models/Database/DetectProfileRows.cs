using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// What the detect-profile pages do to the DetectProfile table class (which 008 holds): save,
    /// delete, and whether objects use a profile.
    /// </summary>
    public static class DetectProfileRows
    {
        extension(DetectProfile)
        {
            /// <summary>An id of 0 inserts the profile (and sets its new id), any other updates it.</summary>
            public static void CreateOrUpdate(DetectProfile profile)
            {
                using (var scope = ConnectionScope.Get())
                {
                    if (profile.id != 0)
                    {
                        scope.Connection.Update(profile, scope.Transaction);
                    }
                    else
                    {
                        scope.Connection.Insert(profile, scope.Transaction);
                    }
                }
            }

            public static void Delete(int id)
            {
                using (var scope = ConnectionScope.Get())
                {
                    scope.Connection.Execute("delete from DetectProfile where id = @id", new { id }, scope.Transaction);
                }
            }

            /// <summary>A profile is in use while any tblNode row refers to it.</summary>
            public static bool IsProfileUsed(int id)
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.ExecuteScalar<int>("select count(*) from tblNode where DetectProfileId = @id", new { id }, scope.Transaction) > 0;
                }
            }
        }
    }
}
