/*
 * Read-only view of one detection profile, with the hardware and software detection methods shown
 * by name. Get loads it by id through the shared connection scope. If the row is missing, Get
 * returns a placeholder named with the localized not-exists text instead of null.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Dapper;
using System.Linq;

namespace Mimerex.WebApp.Models.DetectProfiles
{
    public class DetectProfileDetailModel
    {
        public int id { get; set; }
        public string ProfileName { get; set; }
        public bool DefaultProfile { get; set; }
        public int DetectPeriod { get; set; }
        public string HwDetectMethod { get; set; }
        public string SwDetectMethod { get; set; }
        public bool SwIsFull { get; set; }

        public DetectProfileDetailModel()
        {
            // A model built this way has id 0 and a localized removed text as its name. Get's
            // fallback then overrides that name.
            this.id = 0;
            this.ProfileName = Localization.Removed_1;
        }

        public static DetectProfileDetailModel Get(int id)
        {
            using (var scopeInfo = ConnectionScope.Get())
            {
                // The left joins keep the profile when a method id is null or has no match, and
                // the method name then comes back null. SingleOrDefault throws if more than one
                // row matches.
                var model = scopeInfo.Connection.Query<DetectProfileDetailModel>(@"
SELECT dp.id, dp.ProfileName, dp.DefaultProfile, dp.DetectPeriod, hwMethod.Name as HwDetectMethod, swMethod.Name as SwDetectMethod, dp.SwIsFull
FROM DetectProfile dp
left join DetectMethod hwMethod on hwMethod.id = dp.HwMethodId
left join DetectMethod swMethod on swMethod.id = dp.SwMethodId
WHERE dp.id =  @id", new { @id = id }, scopeInfo.Transaction).SingleOrDefault();

                if (model == null)
                {
                    return new DetectProfileDetailModel() { ProfileName = Localization.RecordDoesNotExist };
                }

                return model;
            }
        }

    }
}
