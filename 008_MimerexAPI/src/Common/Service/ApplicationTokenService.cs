/*
 * Checks which Microsoft Graph permissions an Entra application holds. Two methods query the
 * configured application's service principal over plain HTTP, using an Authorization header built
 * by ProviderSetting, and return its app role ids or its tenant-wide delegated scopes. A third
 * signs in with a supplied client secret through the Graph SDK and checks a list of required app
 * roles. All three block on async calls and turn any exception into a logged warning and a
 * fallback: an empty sequence for the two queries, and true for the check.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Logs through the inherited Log, except HasApplicationPermissions, which uses the tenant
    /// diagnostics logger.
    /// </summary>
    internal class ApplicationTokenService : ServiceBase, IApplicationTokenService
    {
        /// <summary>
        /// Turns permission names, matched without regard to case, into app role id strings for
        /// HasApplicationPermissions; a name missing here makes that method throw, and its catch
        /// then returns true.
        /// </summary>
        private readonly static Dictionary<string, string> GraphAppRoles = new(StringComparer.OrdinalIgnoreCase)
        {
            { "Mail.ReadWrite", "e2a3a72e-5f79-4c64-b1b1-878b674786c9" },
            { "Mail.Send", "b633e1c5-b582-4048-a93e-9f11b44c7e96" }
        };

        private readonly ITenantLogService _tenantLogService;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// The .default scope asks for the permissions already granted to the app instead of naming
        /// them one by one.
        /// </summary>
        private const string GraphApiScopeUrl = "https://graph.microsoft.com/.default";

        public ApplicationTokenService(ITenantLogService tenantLogService, IHttpClientFactory httpClientFactory)
        {
            _tenantLogService = tenantLogService;
            _httpClientFactory = httpClientFactory;
        }

        public IEnumerable<string> GetAssignedApplicationRoleIds(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId = null)
        {
            try
            {
                // When authentication is off, no header can be built, so Graph is not called at
                // all.
                if (!ProviderSetting.WebServiceAuthenticationProvider.ShouldUseAuthentication)
                {
                    return Enumerable.Empty<string>();
                }

                AadSetting aadSetting = ProviderSetting.WebServiceAuthenticationProvider.GetAadSetting(applicationType, tenantId);

                // $select trims each assignment down to appRoleId, the only field read below.
                string url = "https://graph.microsoft.com/v1.0/servicePrincipals(appId='" + aadSetting.ApplicationId + "')/appRoleAssignments?$select=appRoleId";
                using HttpClient client = _httpClientFactory.CreateClient();
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                // The provider builds the whole header value for the Graph scope, so it is added
                // unchanged.
                string authorizationHeaderValue = ProviderSetting.WebServiceAuthenticationProvider.GetAuthorizationHeaderValue(GraphApiScopeUrl, applicationType, tenantId);
                request.Headers.Add("Authorization", authorizationHeaderValue);

                using HttpResponseMessage response = client.SendAsync(request).Result;

                if (!response.IsSuccessStatusCode)
                {
                    // The response body is read here only so it can be written to the log.
                    Log.Warn("Getting application roles for application {appId} failed with code {code}, and text {message}", aadSetting.ApplicationId, (int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
                    return Enumerable.Empty<string>();
                }

                // The path collects appRoleId from every element of value; for example,
                // {"value":[{"appRoleId":"a"},{"appRoleId":"b"}]} yields a and b.
                return JObject.Parse(response.Content.ReadAsStringAsync().Result)
                    .SelectTokens("$.value[*].appRoleId")
                    .Select(jtoken => jtoken.Value<string>());
            }
            catch (Exception exception)
            {
                // Token, network and parse errors all end here, so an empty result means either no
                // roles or a failed lookup.
                Log.Warn(exception, "Getting application roles failed.");

                return Enumerable.Empty<string>();
            }
        }

        public IEnumerable<string> GetGrantedDelegatedPermissions(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId = null)
        {
            try
            {
                if (!ProviderSetting.WebServiceAuthenticationProvider.ShouldUseAuthentication)
                {
                    return Enumerable.Empty<string>();
                }

                AadSetting aadSetting = ProviderSetting.WebServiceAuthenticationProvider.GetAadSetting(applicationType, tenantId);

                // Lists the delegated permission grants made to this service principal.
                string url = "https://graph.microsoft.com/v1.0/servicePrincipals(appId='" + aadSetting.ApplicationId + "')/oauth2PermissionGrants";
                using HttpClient client = _httpClientFactory.CreateClient();
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                string authorizationHeaderValue = ProviderSetting.WebServiceAuthenticationProvider.GetAuthorizationHeaderValue(GraphApiScopeUrl, applicationType, tenantId);
                request.Headers.Add("Authorization", authorizationHeaderValue);

                using HttpResponseMessage response = client.SendAsync(request).Result;

                if (!response.IsSuccessStatusCode)
                {
                    Log.Warn("Getting granted delegated permissions for application {appId} failed with code {code}, and text {message}", aadSetting.ApplicationId, (int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
                    return Enumerable.Empty<string>();
                }

                return JObject.Parse(response.Content.ReadAsStringAsync().Result)
                        .SelectTokens("$.value[*]")
                        .SelectMany(grant =>
                        {
                            string consentType = grant.SelectToken("consentType")?.Value<string>();
                            // Only tenant-wide (AllPrincipals) grants count; per-user grants add
                            // no scopes.
                            if (consentType != "AllPrincipals")
                                return Enumerable.Empty<string>();

                            string scopeString = grant.SelectToken("scope")?.Value<string>();
                            // Scopes are separated by spaces; "Mail.Read  User.Read" gives
                            // Mail.Read and User.Read, and the Distinct call merges repeats across
                            // grants.
                            return scopeString.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        }).Distinct();
            }
            catch (Exception exception)
            {
                Log.Warn(exception, "Getting granted delegated permissions failed.");

                return Enumerable.Empty<string>();
            }
        }

        public bool HasApplicationPermissions(string clientId, string tenantId, string clientSecret, List<string> appRoleIdsOrNames)
        {
            try
            {
                // An empty list needs nothing and passes. A null list gives a null Count, which is
                // not 0, so it reaches the loop, fails there, and the catch returns true.
                if (appRoleIdsOrNames?.Count == 0)
                {
                    return true;
                }

                // Authenticates as the supplied client rather than with the configured settings,
                // so any app can be checked.
                var credential = new ClientSecretCredential(tenantId, clientId, clientSecret);
                using var graphClient = new GraphServiceClient(credential, [GraphApiScopeUrl]);

                // Step 1: Lookup Service Principal by App ID
                ServicePrincipal servicePrincipal = graphClient.ServicePrincipals
                    .GetAsync(req => req.QueryParameters.Filter = $"appId eq '{clientId?.Replace("'", "''")}'").GetAwaiter().GetResult().Value.First();

                // Step 2: Get app role assignments
                HashSet<Guid> grantedRoleIds = new(graphClient.ServicePrincipals[servicePrincipal.Id]
                    .AppRoleAssignments.GetAsync().GetAwaiter().GetResult().Value
                    .Where(a => a.AppRoleId != null)
                    .Select(a => a.AppRoleId.Value));

                // Every entry must be granted; the first one that is missing returns false.
                foreach (string str in appRoleIdsOrNames)
                {
                    // An entry that is not a GUID, such as "Mail.Send", is treated as a name and
                    // resolved through GraphAppRoles.
                    if (!Guid.TryParse(str, out Guid appRoleId))
                    {
                        if (GraphAppRoles.TryGetValue(str, out string appRoleGuid))
                        {
                            if (!Guid.TryParse(appRoleGuid, out appRoleId))
                                throw new InvalidOperationException($"Invalid App Role ID format for '{str}'.");
                        }
                        else
                        {
                            // An unknown name aborts the whole check, and the catch below then
                            // reports it as granted.
                            throw new InvalidOperationException($"Permission '{str}' not in map. Add it to GraphAppRoles.");
                        }
                    }

                    if (!grantedRoleIds.Contains(appRoleId))
                        return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                // Lookup errors, including a service principal that cannot be found, are logged,
                // and true is returned, so a failed check does not block the caller.
                _tenantLogService.GetDiagnosticsLogger().Warn(exception, "Getting application permissions {0} for application ID {1} failed.", string.Join(", ", appRoleIdsOrNames), clientId);

                return true;
            }
        }
    }
}
