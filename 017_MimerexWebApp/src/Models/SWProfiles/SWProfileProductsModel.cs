/*
 * Page model that pairs a profile id with the products grid built for that id. ProfileName is
 * looked up through tSwProfile.SuggestName on each read.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;

namespace Mimerex.WebApp.Models.SWProfiles
{
    public class SWProfileProductsModel
    {
        public SWProfileProductsGrid Grid { get; set; }

        public int ProfileId { get; set; }

        /// <summary>
        /// Not cached, so every read runs the lookup again.
        /// </summary>
        public string ProfileName
        {
            get
            {
                return tSwProfile.SuggestName(ProfileId).Name;
            }
        }

        public SWProfileProductsModel(int profileId)
        {
            ProfileId = profileId;
            Grid = new SWProfileProductsGrid(profileId);
        }
    }
}
