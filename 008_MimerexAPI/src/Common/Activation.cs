/*
 * Static entry points answer activation-key questions: whether a module is activated, whether a
 * key is loaded, the organization name and a module's license data. Each one runs its query
 * against the IActivationKeyService obtained through ActionInvoker.
 */
using Mimerex.ActivationKey;
using Mimerex.ActivationKey.Modules;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.API.Common
{
    public static class Activation
    {
        public static bool IsModuleActivated(ModuleId moduleId)
        {
            return ActionInvoker<IActivationKeyService>.InvokeAction(service => service.IsModuleActivated(moduleId));
        }

        public static bool IsKeyLoaded()
        {
            return ActionInvoker<IActivationKeyService>.InvokeAction(service => service.IsKeyLoaded());
        }

        public static string OrganizationName => ActionInvoker<IActivationKeyService>.InvokeAction(service => service.OrganizationName);


        public static LicenseModule GetModule(ModuleId moduleId)
        {
            // The service looks modules up by int, so the enum value is cast before the call.
            return ActionInvoker<IActivationKeyService>.InvokeAction(service => service.GetModule((int)moduleId));
        }
    }
}
