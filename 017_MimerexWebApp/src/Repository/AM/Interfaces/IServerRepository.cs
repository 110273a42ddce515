/*
 * Declares reading and saving the software library settings model.
 */
using Mimerex.WebApp.Models.Admin.SettingsAM;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IServerRepository
{
    SwLibModel GetSwLibSetting();
    void UploadSwLibSettings(SwLibModel model);

}
