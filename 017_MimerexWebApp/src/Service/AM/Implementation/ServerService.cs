/*
 * Maps the SW library update settings between their stored fields and a single update kind.
 * Reading derives the kind from which fields are set. Uploading clears the fields the chosen kind
 * does not use, so a later read derives the same kind.
 */
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;

namespace Mimerex.WebApp.Service.AM.Implementation;

public class ServerService : IServerService
{
    public IServerRepository serverRepository = new ServerRepository();

    public SwLibModel GetSwLibSetting()
    {
        var model = serverRepository.GetSwLibSetting();

        // CheckNewLibDays takes precedence, so 7 days together with a load path still give
        // Internet.
        if (model.CheckNewLibDays.HasValue)
        {
            model.UpdateKindId = SwLibModel.UpdateKind.Internet;
        }
        else if (!string.IsNullOrEmpty(model.LoadFromPath))
        {
            model.UpdateKindId = SwLibModel.UpdateKind.File;
        }
        else
        {
            model.UpdateKindId = SwLibModel.UpdateKind.None;
        }

        return model;
    }

    public void UploadSwLibSettings(SwLibModel model)
    {
        // Each kind nulls the field of the other kind. None clears both fields and turns off the
        // download and the evaluation after download.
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
            default:
                model.DownloadLib = false;
                model.LoadFromPath = null;
                model.CheckNewLibDays = null;
                model.EvalAllDetAfterDownload = false;
                break;
        }

        // Sending anonymously drops any contact email before the settings are saved.
        if (model.SendAnonymously)
        {
            model.SendContactEmail = null;
        }

        serverRepository.UploadSwLibSettings(model);
    }
}
