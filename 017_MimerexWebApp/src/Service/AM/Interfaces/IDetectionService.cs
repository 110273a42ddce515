/*
 * Reads and writes detection settings as a single DetectionModel.
 */
using Mimerex.WebApp.Models.Admin.SettingsAM;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IDetectionService
    {
        DetectionModel GetDetectionSettings();

        void UploadDetectionSettings(DetectionModel model);
    }
}
