/*
 * Reads and stores detection settings, with a separate update for whether only one detection is
 * kept.
 */
using Mimerex.WebApp.Models.Admin.SettingsAM;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IDetectionRepository
    {
        DetectionModel GetDetectionSettings();
        void UploadDetectionSettings(DetectionModel model);
        void UpdateDetectionCountRestrictionSettings(bool keepOneDetection);
    }
}
