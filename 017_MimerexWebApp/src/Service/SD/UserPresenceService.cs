/*
 * Reads a user's Microsoft Teams presence from Microsoft Graph by Entra object id. Results are
 * cached per object id for five minutes. Both the global and the tenant-level UserPresence feature
 * must be enabled. The local person record supplies the tenant, and an app-only token for that
 * tenant authorizes the Graph call, which is run synchronously. Missing data, a disabled feature
 * or any failure yields null.
 */
using Mimerex.API.Common;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Users;
using Mimerex.WebApp.Service.SD.Interfaces;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Graph.Users.Item.Presence;
using Microsoft.Identity.Client;
using System;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD
{
    public class UserPresenceService : IUserPresenceService
    {
        public UserPresence GetUserPresence(string azureAdObjectId)
        {
            if (MSEntraTenant.IsFeatureEnabled(MSEntraTenant.Feature.UserPresence) && !string.IsNullOrEmpty(azureAdObjectId))
            {
               // Presence results are stored in one cache dictionary, keyed by object id, and
               // expire after five minutes.
               return CacheUtil.GetOrCreateCachedDictionaryItem("UserPresenceCache", azureAdObjectId, GetUserPresenceApiCall, TimeSpan.FromMinutes(5));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves the person and their tenant, then checks the feature for that specific tenant.
        /// Without a person, a tenant id or a tenant record, the method returns null before Graph
        /// is contacted.
        /// </summary>
        private static UserPresence GetUserPresenceApiCall(string azureObjectId)
        {
            var person = API.Common.Person.GetByAzureIdSidOrEmail(azureObjectId, null, null);
            if (person is null || !person.AzureAdTenantId.HasValue)
            {
                return null;
            }

            var tenant = MSEntraTenant.GetById(person.AzureAdTenantId.Value);
            if (tenant is null)
            {
                return null;
            }

            if (MSEntraTenant.IsFeatureEnabled(MSEntraTenant.Feature.UserPresence, person.AzureAdTenantId.Value))
            {
                try
                {
                    var graphClient = CreateGraphApiClient(tenant.AzureTenantId);
                    // The async Graph call is run on the thread pool and then blocked on, because
                    // this method is synchronous.
                    var presence = Task.Run(async () => await graphClient.Users[azureObjectId].Presence.GetAsync()).Result;

                    if (presence is not null)
                    {
                        // A null presence response gives an empty UserPresence rather than null.
                        return new UserPresence(azureObjectId, presence);
                    }

                    return new UserPresence();
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets an app-only token for Graph's default scope through the tenant's confidential
        /// client application. If no access token comes back, null is returned.
        /// </summary>
        private static GraphServiceClient CreateGraphApiClient(string entraTenantId)
        {
            var confidentialClientApplication = AzureADHelper.GetApp(IWebServiceAuthenticationProvider.ApplicationType.UsersPresence, entraTenantId);

            var authResult = confidentialClientApplication
                .AcquireTokenForClient(new[] { "https://graph.microsoft.com/.default" })
                .ExecuteAsync().Result;

            if (authResult is null || string.IsNullOrEmpty(authResult.AccessToken))
            {
                return null;
            } 

            var authProvider = new BaseBearerTokenAuthenticationProvider(new TokenProvider(authResult.AccessToken));

            return new GraphServiceClient(authProvider);
        }
    }
}
