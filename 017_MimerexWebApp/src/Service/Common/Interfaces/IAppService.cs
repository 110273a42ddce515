/*
 * Works with applications by id: fetch, compile, load as a MimerexApplicationXmlModel, import such
 * a model with a nullable int result, and map advanced settings from a JSON string.
 */
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Models.Admin.Applications;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IAppService
    {
        AppModel GetById(int appId);
        void Compile(int appId);
        MimerexApplicationXmlModel LoadApp(int appId);
        int? Import(MimerexApplicationXmlModel xml);
        List<AdvancedSetting> MapAdvancedSettings(string advancedSettingsJson);
    }
}
