/*
 * Loads, for one profile, the candidate subprofiles and a comma-separated string of the ids it
 * currently includes. This feeds a selection form whose new choice arrives in SubprofilesIds. Both
 * queries run in one connection scope.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.SWProfiles
{
    public class SubprofilesModel
    {
        public int liSwProfileId { get; set; }

        public List<Subprofiles> ProfileSubprofiles { get; set; }

        public string SubprofilesIds { get; set; }  //new ids, come through the form

        public string OldSubprofilesIds { get; set; }  //get from DB

        public static SubprofilesModel Get(int swProfileId)
        {
            using (var scope = ConnectionScope.Get())
            {
                var model = new SubprofilesModel();
                model.liSwProfileId = swProfileId;
                // Candidates are all profiles flagged as members except the profile itself. The
                // LEFT JOIN yields one row per parent link, and GROUP BY collapses them. MAX over
                // the CASE is 1 when any link names this profile as parent. For example, a
                // subprofile linked to parents 5 and 7, loaded for 7, gives 0 and 1, so
                // CurrentSubprofile is 1. Included ones sort first, then by name.
                model.ProfileSubprofiles = scope.Connection.Query<Subprofiles>(@"
SELECT  iSwProfileId, MAX(sSwProfile) sSwProfile, MAX(mDescription) mDescription, MAX(CASE WHEN liSwProfileId=@profileId THEN 1 ELSE 0 END) CurrentSubprofile FROM tSwProfile 
LEFT JOIN tSwProfileSwProfile ON liMemberSwProfileId=iSwProfileId
WHERE bMemberSwProfile = 1 AND iSwProfileId <> @profileId
GROUP BY iSwProfileId
ORDER BY CurrentSubprofile DESC, sSwProfile", new { profileId = swProfileId }, scope.Transaction).ToList();
                // Same STUFF and FOR XML PATH concatenation as AddProductModel.GetProductIds: ids
                // 3 and 8 give "3,8", and no links give null.
                model.OldSubprofilesIds = scope.Connection.Query<string>(@"
select stuff((
select
	','+cast(liMemberSwProfileId as nvarchar)
from tSwProfileSwProfile
where liSwProfileId = @profileId
for xml path('')),1,1,'')",
                     new { profileId = swProfileId }, scope.Transaction).SingleOrDefault();
                return model;
            }
        }
    }

    /// <summary>
    /// One candidate row. CurrentSubprofile is true when the loaded profile already includes it.
    /// </summary>
    public class Subprofiles
    {
        public int iSwProfileId { get; set; }
        public string sSwProfile { get; set; }
        public string mDescription { get; set; }
        public bool CurrentSubprofile { get; set; }
    }
}
