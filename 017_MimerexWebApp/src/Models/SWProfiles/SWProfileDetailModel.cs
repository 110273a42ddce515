/*
 * Loads a read-only view of one software profile inside a single connection scope. It reads the
 * header row, then the directly attached products with presence and validity, then the names of
 * included subprofiles. An unknown id yields a placeholder model rather than null.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.SWProfiles
{
    public class SWProfileDetailModel
    {
        public int iSwProfileId { get; set; }

        public string sSwProfile { get; set; }

        public string mDescription { get; set; }

        public bool? bMemberSwProfile { get; set; }

        public List<Product> ProfileProducts { get; set; }

        public List<string> ProfileSubprofiles { get; set; }


        public static SWProfileDetailModel Get(int swProfileId)
        {
            using (var scope = ConnectionScope.Get())
            {
                var swProfile = scope.Connection.Query<SWProfileDetailModel>(@"SELECT iSwProfileId, sSwProfile, mDescription, bMemberSwProfile FROM tSwProfile
  WHERE iSwProfileId = @id", new { id = swProfileId }, scope.Transaction).SingleOrDefault();

                // A missing profile returns a model whose name is the localized "record does not
                // exist" text, with empty, non-null product and subprofile lists.
                if (swProfile is null)
                    return new SWProfileDetailModel { sSwProfile = Localization.RecordDoesNotExist, ProfileProducts = new List<Product>(), ProfileSubprofiles = new List<string>() };

                // Only direct products (liMemberSwProfileId NULL) are read. The aliases Presence
                // and Valid map the columns onto Product's properties, and results are sorted by
                // product name.
                swProfile.ProfileProducts = scope.Connection.Query<Product>($@"
SELECT pfpd.liSwPresenceId Presence, pd.FullName, pd.bolValid Valid
FROM tSwProfileProduct pfpd
JOIN tblProduct pd ON pfpd.liProductId = pd.intProductId
WHERE liSwProfileId = @id AND liMemberSwProfileId IS NULL
ORDER BY pd.FullName ASC",
                    new { id = swProfileId }, scope.Transaction).ToList();

                // Names of profiles that this profile includes as members, sorted alphabetically.
                swProfile.ProfileSubprofiles = scope.Connection.Query<string>(@"
SELECT pf.sSwProfile 
  FROM tSwProfileSwProfile pfpf
  JOIN tSwProfile pf ON pfpf.liMemberSwProfileId = pf.iSwProfileId
  WHERE pfpf.liSwProfileId = @id
  ORDER BY pf.sSwProfile ASC", new { id = swProfileId }, scope.Transaction).ToList();

                return swProfile;
            }
        }
    }

    /// <summary>
    /// One product row of the detail view. Presence holds the numeric presence id, 1 to 3 as used
    /// in the products grid.
    /// </summary>
    public class Product
    {
        public string FullName { get; set; }
        public int Presence { get; set; }
        public bool Valid { get; set; }
    }
}
