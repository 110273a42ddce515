/*
 * Reads and writes the two asset settings records, assignment and check, each as a whole object
 * through a get and set pair.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IAssetSettingsRepository
    {
        AssetAssignmentSettings GetAssetAssignmentSettings();
        void SetAssetAssignmentSettings(AssetAssignmentSettings newSettings);
        AssetCheckSettings GetAssetCheckSettings();
        void SetAssetCheckSettings(AssetCheckSettings newSetting);
    }
}
