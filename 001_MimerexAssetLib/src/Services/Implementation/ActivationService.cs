/*
 * Answers the organization name and module licensing queries by forwarding each call to
 * Activation, with no caching or checks of its own; the logger is only passed to the base class.
 */
using Mimerex.ActivationKey.Modules;
using Mimerex.API.Common;
using static Mimerex.Global.ModuleInfo;
using Microsoft.Extensions.Logging;

namespace Mimerex.Asset.Lib.Services.Implementation
{
  public class ActivationService : ServiceBase, IActivationService
  {
    public ActivationService(ILogger<ActivationService> logger) : base(logger)
    {
    }

    public string OrganizationName => Activation.OrganizationName;

    public LicenseModule GetModule(ModuleId moduleId)
    {
      return Activation.GetModule(moduleId);
    }

    public bool IsModuleActivated(ModuleId moduleId)
    {
      return Activation.IsModuleActivated(moduleId);
    }
  }
}
