/*
 * Answers license questions: whether a module is active, by number or by ModuleId, with shortcuts
 * for SD, AM and advanced workflow, and whether a key is loaded.
 */
using Mimerex.ActivationKey.Modules;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.API.Common.Service.Interfaces
{
    public interface IActivationKeyService
    {
        bool IsModuleActivated(int moduleNumber);

        bool IsSDAdvancedWorkflowActivated();

        bool IsAmActivated();

        bool IsKeyLoaded();

        string OrganizationName { get; }

        LicenseModule GetModule(int moduleNumber);

        bool IsModuleActivated(ModuleId module);
        bool IsSdActivated();
    }
}
