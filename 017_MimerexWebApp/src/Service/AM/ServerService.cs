/*
 * Reads and saves software library update settings. On read the update kind is derived from the
 * stored fields; on save, fields that do not belong to the chosen kind are cleared before the
 * model reaches the repository.
 */
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Service.AM
{
    public class ServerService : IServerService
    {
        public IServerRepository serverRepository = new ServerRepository();        

        public SwLibModel GetSwLibSetting()
        {
            var swLibSetting = serverRepository.GetSwLibSetting();
            // CheckNewLibDays wins over LoadFromPath: a setting with both filled reads as
            // Internet, and a path alone reads as File.
            if (swLibSetting.CheckNewLibDays != null)
            {
                swLibSetting.UpdateKindId = SwLibModel.UpdateKind.Internet;
            }
            else if (!string.IsNullOrEmpty(swLibSetting.LoadFromPath))
            {
                swLibSetting.UpdateKindId = SwLibModel.UpdateKind.File;
            }
            else
            {
                swLibSetting.UpdateKindId = SwLibModel.UpdateKind.None;
            }
            return swLibSetting;
        }

        public void UploadSwLibSettings(SwLibModel model)
        {
            // Each branch clears the source of the other update kind, so the stored fields match
            // the chosen kind when read back.
            switch (model.UpdateKindId)
            {                
                case SwLibModel.UpdateKind.Internet:
                    model.DownloadLib = true;
                    model.LoadFromPath = null;
                    break;
                case SwLibModel.UpdateKind.File:
                    model.DownloadLib = true;
                    model.CheckNewLibDays = null;
                    break;
                // None and any unknown value are handled the same way: downloading is off, both
                // sources are cleared and EvalAllDetAfterDownload is reset.
                case SwLibModel.UpdateKind.None:                
                default:
                    model.DownloadLib = false;
                    model.LoadFromPath = null;
                    model.CheckNewLibDays = null;
                    model.EvalAllDetAfterDownload = false;
                    break;
            }

            // When sending anonymously, the contact email is dropped before the settings are
            // saved.
            if (model.SendAnonymously)
            {
                model.SendContactEmail = null;
            }

            serverRepository.UploadSwLibSettings(model);
        }
    }
}
