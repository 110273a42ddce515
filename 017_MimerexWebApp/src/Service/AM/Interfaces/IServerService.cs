/*
 * Reads and writes the software library setting as a single SwLibModel.
 */
using Mimerex.WebApp.Models.Admin.SettingsAM;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IServerService
    {
        SwLibModel GetSwLibSetting();
        void UploadSwLibSettings(SwLibModel model);
    }
}
