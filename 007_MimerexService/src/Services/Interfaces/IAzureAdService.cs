using Mimerex.API.Context;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for Azure AD authentication, leveraging Graph API and ADAL.
    /// </summary>
    /// <remarks>
    /// Provides methods to retrieve an authentication provider based on organization settings.
    /// </remarks>
    public interface IAzureAdService
    {
        /// <summary>
        /// Returns the provider that authenticates API calls, chosen from the organization
        /// settings.
        /// </summary>
        IWebServiceAuthenticationProvider GetApiAuthProvider();

        /// <summary>
        /// Checks if a TenantId is configured in the MimerexTenant service.
        /// </summary>
        bool IsTenantIdConfigured();

        /// <summary>
        /// Checks whether AAD login should be used for current tenant.
        /// </summary>
        /// <returns><c>true</c> if AAD login, <c>false</c> otherwise.</returns>
        bool ShouldUseAADLogin();
    }
}
