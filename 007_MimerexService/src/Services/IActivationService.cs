/*
 * Reports whether a module is activated, its license details, and the organization name.
 */
using Mimerex.ActivationKey.Modules;
using Mimerex.Global;

namespace Mimerex.Service.Services;
public interface IActivationService
{
    bool IsModuleActivated(ModuleInfo.ModuleId moduleId);
    string OrganizationName { get; }
    LicenseModule GetModule(ModuleInfo.ModuleId moduleId);
}
