/*
 * Exposes request context details (application name, user IP address, computer name and
 * organization) by passing each call straight to the statically imported
 * ApplicationContextProvider, plus one fixed application name.
 */
namespace Mimerex.API.Common.Service
{
    using Mimerex.API.Common.Service.Interfaces;
    using static Mimerex.API.Setting.ProviderSetting;

    internal class ApplicationContextService : ServiceBase, IApplicationContextService
    {
        /// <summary>
        /// ScimAppName returns this constant as is; it is not read from the provider.
        /// </summary>
        private const string ScimApp = "Scim";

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
