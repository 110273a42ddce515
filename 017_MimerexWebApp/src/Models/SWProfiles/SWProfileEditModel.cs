/*
 * Edit model that extends the tSwProfile record with two flags. Get loads the row by id and
 * returns null when it is missing. Otherwise it sets SubprofileUsed when some other profile
 * includes this one as a member.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using System.Linq;

namespace Mimerex.WebApp.Models.SWProfiles
{
    public class SWProfileEditModel : tSwProfile
    {
        public bool SubprofileUsed { get; set; }
        public bool SubprofileDisabled { get; set; }

        public static SWProfileEditModel Get(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var swprofile = scope.Connection.Query<SWProfileEditModel>($"select * from tSwProfile where iSwProfileId = @ProfileId",
                    new { ProfileId = id }, scope.Transaction).SingleOrDefault();

                if (swprofile == null)
                    return null;

                // The count is collapsed to 1 or 0 and mapped to bool, so it is true when at least
                // one tSwProfileSwProfile row lists this profile as a member.
                swprofile.SubprofileUsed = scope.Connection.Query<bool>(@"SELECT CASE WHEN COUNT(1) > 0 THEN 1 ELSE 0 END AS subprofileUsed
FROM tSwProfileSwProfile
WHERE liMemberSwProfileId = @ProfileId", new { ProfileId = id }, scope.Transaction).SingleOrDefault();

                return swprofile;
            }

        }

        public SWProfileEditModel() { }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor above, so this one runs
        /// only when a value is passed explicitly.
        /// </summary>
        public SWProfileEditModel(bool subprofileDisabled=false)
        {
            SubprofileDisabled = subprofileDisabled;
        }
    }
}
