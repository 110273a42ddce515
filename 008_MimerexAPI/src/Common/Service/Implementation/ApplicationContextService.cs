/*
 * Exposes request and application context by passing each call straight to the static
 * ApplicationContextProvider, keeping no state of its own apart from the fixed Scim application
 * name.
 */
using Mimerex.API.Setting.ProviderSetting;

namespace Mimerex.API.Common.Service.Implementation
{
    internal class ApplicationContextService : ServiceBase, IApplicationContextService
    {
        private const string ScimApp = "Scim";
        /// <summary>
        /// Returns the constant "Scim" on every call.
        /// </summary>
        public string ScimAppName => ScimApp;

        public string GetApplicationName()
        {
            return ApplicationContextProvider.GetApplicationName();
        }

        public string GetUserIPAddress()
        {
            return ApplicationContextProvider.GetUserIPAddress();
        }

        public string GetUserComputerName()
        {
            return ApplicationContextProvider.GetUserComputerName();
        }

        public string GetOrganization()
        {
            return ApplicationContextProvider.GetOrganization();
        }
    }
}
