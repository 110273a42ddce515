/*
 * Page model whose constructor builds a DetectProfilesGrid, which declares its columns and loads
 * its state.
 */
namespace Mimerex.WebApp.Models.DetectProfiles
{
    public class DetectProfilesModel
    {
        public DetectProfilesGrid Grid { get; set; }

        public DetectProfilesModel()
        {
            Grid = new DetectProfilesGrid();
        }
    }
}
