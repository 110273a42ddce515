using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The look-up the scan-profile commands make on the DetectProfile table class (which 008 holds).
    /// </summary>
    public static class DetectProfileTable
    {
        extension(DetectProfile)
        {
            /// <summary>Whether the profile is the default one (DefaultProfile); false for an unknown id.</summary>
            public static bool IsDefaultProfile(int detectProfileId)
            {
                using (var scope = ConnectionScope.Get())
                {
                    return scope.Connection.ExecuteScalar<bool?>("SELECT DefaultProfile FROM DetectProfile WHERE id = @detectProfileId",
                        new { detectProfileId }, scope.Transaction) ?? false;
                }
            }
        }
    }
}
