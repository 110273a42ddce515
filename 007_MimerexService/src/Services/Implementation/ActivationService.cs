using Mimerex.ActivationKey.Modules;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using static Mimerex.Global.ModuleInfo;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Thin wrapper so callers can depend on IActivationService instead of the static Activation
    /// class; every member forwards without adding checks.
    /// </summary>
    public class ActivationService : ServiceBase, IActivationService
    {
        public ActivationService(ILogger<ActivationService> logger) : base(logger) { }

        /// <summary>
        /// Returns true if specified module is activated.
        /// </summary>
        /// <param name="moduleId">Module id</param>
        public bool IsModuleActivated(ModuleId moduleId)
        {
            // Whatever Activation returns for an unknown module id passes through unchanged.
            return Activation.IsModuleActivated(moduleId);
        }

        /// <summary>
        /// Gets the organization name
        /// </summary>
        public string OrganizationName => Activation.OrganizationName;

        /// <summary>
        /// Gets license module.
        /// </summary>
        /// <param name="moduleId">Module id</param>
        public LicenseModule GetModule(ModuleId moduleId)
        {
            // No null check here; the caller gets whatever Activation.GetModule returns.
            return Activation.GetModule(moduleId);
        }
    }
}
