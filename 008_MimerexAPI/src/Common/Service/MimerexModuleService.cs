/*
 * Works out which modules count as available outside Autopilot by asking the injected activation
 * key service which modules are activated.
 */
namespace Mimerex.API.Common.Service
{
    using Mimerex.API.Common.Model.Database;
    using static Mimerex.API.Common.Model.Database.MimerexModule;
    using Mimerex.API.Common.Service.Interfaces;
    using static Mimerex.API.Setting.ProviderSetting;
    using Mimerex.Global;
    using System.Collections.Generic;

    public class MimerexModuleService : ServiceBase, IMimerexModuleService
    {
        private IActivationKeyService activationKeyService;

        public MimerexModuleService(IActivationKeyService activationKeyService)
        {
            this.activationKeyService = activationKeyService;
        }
        
        public List<ModuleId> GetModulesOutsideAutopilot()
        {
            Log.Trace("");

            var result = new List<ModuleId>();

            // EndpointManagementConnectors is added only when IntuneConnector is activated and
            // Autopilot is not; in every other case the list comes back empty. The checks use
            // ModuleInfo.ModuleId, and the result uses MimerexModule.ModuleId.
            if (!activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.Autopilot)
                && activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.IntuneConnector))
            {
                result.Add(ModuleId.EndpointManagementConnectors);
            }

            return result;
        }
    }
}
