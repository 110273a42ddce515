/*
 * Contract giving the organization name and, for a ModuleId, its LicenseModule and whether it is
 * activated.
 */
using Mimerex.ActivationKey.Modules;
using Mimerex.API.Common;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.Asset.Lib.Services;

public interface IActivationService
{
    string OrganizationName { get; }
    LicenseModule GetModule(ModuleId moduleId);
    bool IsModuleActivated(ModuleId moduleId);
}
