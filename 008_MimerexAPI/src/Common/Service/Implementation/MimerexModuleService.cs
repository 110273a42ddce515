/*
 * Lists the modules that fall outside autopilot by combining two activation checks from
 * IActivationKeyService.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.API.Common.Service.Implementation
{
    public class MimerexModuleService : ServiceBase, IMimerexModuleService
    {
        private IActivationKeyService activationKeyService;

        public MimerexModuleService(IActivationKeyService activationKeyService)
        {
            this.activationKeyService = activationKeyService;
        }

        public List<MimerexModule.ModuleId> GetModulesOutsideAutopilot()
        {
            Log.Trace("");

            List<MimerexModule.ModuleId> result = new List<MimerexModule.ModuleId>();

            // The checks use Global.ModuleInfo.ModuleId, while the result holds
            // MimerexModule.ModuleId values. The list gets EndpointManagementConnectors only when
            // that module is activated and WANgateway is not; otherwise it stays empty.
            if (!activationKeyService.IsModuleActivated(ModuleId.WANgateway) && activationKeyService.IsModuleActivated(ModuleId.EndpointManagementConnectors))
                result.Add(MimerexModule.ModuleId.EndpointManagementConnectors);

            return result;
        }
    }
}
