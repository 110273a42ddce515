using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Wraps the static MSEntraTenant API behind an injectable service.
    /// </summary>
    public class MSEntraTenantService : ServiceBase, IMSEntraTenantService
    {
        public MSEntraTenantService(ILogger<MSEntraTenantService> logger) : base(logger) { }

        /// <summary>
        /// Gets a list of entra tenants defined within the application
        /// </summary>
        /// <returns>List of AzureAdTenant objects</returns>
        public IEnumerable<AzureAdTenant> GetAll()
        {
            return MSEntraTenant.GetAll();
        }

        /// <summary>
        /// Gets a MS Entra Tenant ID that should be used as default for login
        /// </summary>
        public string GetForLogin()
        {
            // Returns a tenant ID string; what it returns when no tenant is defined depends on
            // MSEntraTenant.
            return MSEntraTenant.GetForLogin();
        }

        /// <summary>
        /// Test if any MS Entra tenant has the specified feature enabled.
        /// </summary>
        /// <param name="feature">MS Entra tenant feature</param>
        public bool IsFeatureEnabled(MSEntraTenant.Feature feature)
        {
            // True if any tenant has the feature, not all of them.
            return MSEntraTenant.IsFeatureEnabled(feature);
        }
    }
}
