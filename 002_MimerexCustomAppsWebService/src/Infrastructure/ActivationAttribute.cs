/*
 * Authorization filter that rejects a request unless the Mimerex modules chosen by RequiredModules
 * are activated; each failure is written to the event log and rethrown.
 */
using System;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Mimerex.API.Common;
using Mimerex.Custom.Apps.WebService.Exceptions;
using Mimerex.Global;

namespace Mimerex.Custom.Apps.WebService.Infrastructure
{
    public class ActivationAttribute : AuthorizationFilterAttribute
    {
        public string ForbiddenRoles = "OnlyTreeUser";
        private ModulesCombination requiredModules;
        public enum ModulesCombination
        {
            None,
            SDCustomApps,
            AMCustomApps,
            AMorSDCustomApps
        }

        public ModulesCombination RequiredModules
        {
            get { return requiredModules; }
            set { requiredModules = value; }
        }
        public bool HideInSaaS { get; set; }
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            try
            {
                CheckModulesActivation(actionContext);
            }
            catch (Exception ex)
            {
                LogUtils.LogErrorMessage(ex.ToString());
                // Rethrowing with a bare throw keeps the original stack trace after LogUtils has
                // recorded it.
                throw;
            }
        }

        private void CheckModulesActivation(HttpActionContext actionContext)
        {
            if (!AreRequiredModulesActivated())
            {
                throw new CustomAppException("SD or AM Custom Apps module is not activated.");
            }
        }

        private bool AreRequiredModulesActivated()
        {
            // The AMorSD case is met by either module and checks AM only when SD is not activated.
            // None, the enum default when RequiredModules is never set, falls to the default
            // branch and throws ArgumentException, which OnAuthorization logs and rethrows just
            // like a missing module.
            switch (RequiredModules)
            {
                case ModulesCombination.SDCustomApps:
                    return Activation.IsModuleActivated(ModuleInfo.ModuleId.SDCustomApps);
                case ModulesCombination.AMCustomApps:
                    return Activation.IsModuleActivated(ModuleInfo.ModuleId.AmCustomApps);
                case ModulesCombination.AMorSDCustomApps:
                    return Activation.IsModuleActivated(ModuleInfo.ModuleId.SDCustomApps)
                        || Activation.IsModuleActivated(ModuleInfo.ModuleId.AmCustomApps);

                default:
                    throw new ArgumentException("Invalid module combination");
            }
        }
    }
}
