/*
 * Obtains and stores per-person OAuth access tokens from the Microsoft identity platform token
 * endpoint. It also lists the Azure tenants a user can reach. Authorization codes are redeemed for
 * tokens, and brokered tokens are accepted as given. In each case the refresh token is saved on
 * the person record and the access token is saved per scope, in one database transaction that also
 * clears expired tokens. GetToken serves the stored access token until five minutes before it
 * expires and then redeems the refresh token. Tenant listing calls the Azure management API with
 * such a token, following paging links. The list is then matched against the configured Entra
 * tenants and cached for an hour per person.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// ucet-module
    /// </summary>
    internal partial class UserTokenService : ServiceBase, IUserTokenService
    {
        private readonly IUserTokenRepository userTokenRepository;
        private readonly IPersonRepository personRepository;
        private readonly IDbContext dbContext;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IActivationKeyService activationKeyService;
        private readonly IMSEntraTenantRepository entraTenantRepository;
        private readonly IHttpClientFactory httpClientFactory;

        /// <summary>
        /// Management API address that lists the tenants visible to the bearer of the token.
        /// </summary>
        private const string AzureTenantsUrl = "https://management.azure.com/tenants?api-version=2022-12-01";

        public UserTokenService(IUserTokenRepository userTokenRepository, 
                IPersonRepository personRepository, 
                IDbContext dbContext,
                ICurrentPersonService currentPersonService,
                IActivationKeyService activationKeyService,
                IMSEntraTenantRepository entraTenantRepository,
                IHttpClientFactory httpClientFactory)
        {
            this.userTokenRepository = userTokenRepository;
            this.personRepository = personRepository;
            this.dbContext = dbContext;
            this.currentPersonService = currentPersonService;
            this.activationKeyService = activationKeyService;
            this.entraTenantRepository = entraTenantRepository;
            this.httpClientFactory = httpClientFactory;
        }
        
        /// <summary>
        /// Maps the token endpoint's JSON response. expiresSeconds holds the lifetime in seconds
        /// relative to when the response is received.
        /// </summary>
        private class TokenResponseModel
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }

            [JsonProperty("refresh_token")]
            public string RefreshToken { get; set; }

            [JsonProperty("expires_in")]
            public int expiresSeconds { get; set; }
        }
        /// <summary>
        /// Maps the identity platform's error JSON. StatusCode is not part of that JSON and is
        /// filled in from the HTTP response.
        /// </summary>
        private class TokenServiceError
        {
            public int StatusCode { get; set; }
            [JsonProperty("error_description")]
            public string Description { get; set; }
            [JsonProperty("error")]
            public string Message { get; set; }
            [JsonProperty("error_codes")]
            public List<int> ErrorCodes { get; set; }
            [JsonProperty("timestamp")]
            public DateTime Timestamp { get; set; }
            [JsonProperty("trace_id")]
            public string TraceId { get; set; }
            [JsonProperty("correlation_id")]
            public string CorrelationId { get; set; }
            [JsonProperty("suberror")]
            public string SubError { get; set; }
        }

        /// <summary>
        /// One page of the tenant listing. A non-empty NextLink means more pages follow.
        /// </summary>
        private class TenantListResult
        {
            [JsonProperty("value")]
            public IEnumerable<TenantDescription> Tenants { get; set; }
            [JsonProperty("nextLink")]
            public string NextLink { get; set; }
        }

        private class TenantDescription
        {
            [JsonProperty("tenantId")]
            public string TenantId { get; set; }
            [JsonProperty("displayName")]
            public string DisplayName { get; set; }
        }

        /// <summary>
        /// Stores tokens obtained elsewhere. The refresh token update, the scope token upsert and
        /// the purge of expired tokens commit together or not at all. Expiration is counted from
        /// now, e.g. 3600 seconds gives one hour from this call.
        /// </summary>
        public void StoreBrokeredTokens(int personId, string scope, string accessToken, string refreshToken, int expiresInSeconds)
        {
            using (var scope1 = dbContext.GetScope())
            {
                scope1.BeginTransaction();
                SetRefreshToken(personId, refreshToken);
                var token = new Token
                {
                    PersonId = personId,
                    Scope = scope,
                    AccessToken = accessToken,
                    Expiration = DateTime.UtcNow.AddSeconds(expiresInSeconds)
                };
                userTokenRepository.SetUserTokenForScope(token);
                userTokenRepository.ClearTokensExpiredBefore(DateTime.UtcNow);

                scope1.CommitTransaction();
            }
        }
        /// <summary>
        /// Exchanges an authorization code for tokens. Without a personId the access token is only
        /// returned and nothing is stored. The redirect URI must be the one used to obtain the
        /// code.
        /// </summary>
        public string RedeemAuthorizationCode(string tenantId, string authorizationCode, string originalRedirectUri, int? personId = null, string scope = null)
        {
            var aadSettings = GetAadSettings();
            if (aadSettings == null)
            {
                throw new InvalidOperationException("Microsoft Entra ID settings was not provided");
            }
            if (string.IsNullOrEmpty(scope))
            {
                // With no scope given, requests the application's default scope, formed from its
                // application id.
                scope = aadSettings.ApplicationId + "/.default";
            }
            
            Dictionary<string, string> requestBody = new Dictionary<string, string>
            {
                { "client_id", aadSettings.ApplicationId },
                { "scope", scope },
                { "code", authorizationCode },
                { "redirect_uri", originalRedirectUri },
                { "grant_type", "authorization_code" },
                { "client_secret", aadSettings.Secret }
            };
            
            // An empty tenantId is sent to the "common" endpoint by SendRequest.
            var tokens = SendRequest(requestBody, tenantId);
            if (personId != null)
            {
                using (var scope1 = dbContext.GetScope())
                {
                    scope1.BeginTransaction();
                    SetRefreshToken(personId.Value, tokens.RefreshToken);
                    var token = new Token
                    {
                        PersonId = personId.Value,
                        Scope = scope,
                        AccessToken = tokens.AccessToken,
                        Expiration = DateTime.UtcNow.AddSeconds(tokens.expiresSeconds)
                    };
                    userTokenRepository.SetUserTokenForScope(token);
                    userTokenRepository.ClearTokensExpiredBefore(DateTime.UtcNow);
                    scope1.CommitTransaction();
                }
            }
            return tokens.AccessToken;
        }

        public string GetToken(int personId, string scope)
        {
            var token = userTokenRepository.GetUserTokenForScope(personId, scope);
            // Refreshes when no token is stored or when it expires within five minutes, e.g.
            // expiry 12:04 minus 5 minutes is 11:59, which is before 12:00 now, so the token is
            // refreshed.
            if (token == null || token.Expiration - TimeSpan.FromMinutes(5) < DateTime.UtcNow)
            {
                //refresh token
                return RefreshToken(personId, scope);
            }
            return token.AccessToken;
        }

        public IEnumerable<string> GetAllAzureTenantsForUser(string token = null)
        {
            if (string.IsNullOrEmpty(token))
            {
                // Without a token, uses the current person's token for the management API scope,
                // fetching or refreshing it through GetToken.
                token = GetToken(currentPersonService.Get().iPersonId, "https://management.azure.com/user_impersonation");
            }

            List<string> result = new List<string>();

            // Sends synchronously and reads with .Result, so the calling thread blocks for every
            // page.
            using var client = httpClientFactory.CreateClient();
            using HttpRequestMessage message = new (HttpMethod.Get, AzureTenantsUrl);
            message.Content = null;
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage response = client.Send(message);
            // Any failure status throws before the body is parsed.
            CheckAndReportError(response);
            string content = response.Content.ReadAsStringAsync().Result;
            TenantListResult tenants = JsonConvert.DeserializeObject<TenantListResult>(content);
            result.AddRange(tenants.Tenants.Select(t => t.TenantId));
            // Keeps requesting nextLink pages until a page comes back without one, and collects
            // the tenant ids of all pages in order.
            while (!string.IsNullOrEmpty(tenants.NextLink))
            {
                // A new request message is created for every page, since a sent message cannot be sent again.
                using HttpRequestMessage pageMessage = new (HttpMethod.Get, new Uri(tenants.NextLink));
                pageMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                response = client.SendAsync(pageMessage).Result;
                CheckAndReportError(response);
                content = response.Content.ReadAsStringAsync().Result;
                tenants = JsonConvert.DeserializeObject<TenantListResult>(content);
                result.AddRange(tenants.Tenants.Select(t => t.TenantId));
            }
            return result;
        }

        public IEnumerable<AzureAdTenant> GetUsableTenantsForUser()
        {
            // Cached per person for one hour under a key that includes the person id, so changes
            // to tenants or modules can take up to an hour to show.
            return CacheUtil.GetOrCreateCachedItem($"UsableTenantsForUser_{currentPersonService.Get().iPersonId}", () =>
            {
                var allTenants = entraTenantRepository.GetAll();
                // Filtering applies only with the background services module active and more than
                // one configured tenant. Otherwise the result is empty, and it is cached like any
                // other result.
                if (activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.BackgroundServices) && allTenants.Count() > 1)
                {
                    var userTenants = GetAllAzureTenantsForUser().ToHashSet();
                    // Keeps the configured tenants whose Azure tenant id appears in the user's
                    // tenant list.
                    return allTenants.Where(t => userTenants.Contains(t.AzureTenantId));
                }
                else
                {
                    return Array.Empty<AzureAdTenant>();
                }
            }, TimeSpan.FromHours(1));
        }

        private TokenResponseModel SendRequest(IEnumerable<KeyValuePair<string, string>> data, string tenantId)
        {
            // An empty tenant id falls back to the "common" tenant segment of the token endpoint
            // URL.
            if (string.IsNullOrEmpty(tenantId))
            {
                tenantId = "common";
            }
            var uri = $"https://login.microsoftonline.com/{tenantId}/oauth2/v2.0/token";

            using var client = httpClientFactory.CreateClient();
            using HttpRequestMessage message = new (HttpMethod.Post, uri);
            // The token endpoint takes form-url-encoded fields, so the dictionary entries are sent
            // as form pairs.
            message.Content = new FormUrlEncodedContent(data);

            HttpResponseMessage response = client.Send(message);
            // Throws UserTokenServiceError on any non-success status, so the parsing below runs
            // only for successful responses.
            CheckAndReportError(response);
            string content = response.Content.ReadAsStringAsync().Result;
            TokenResponseModel tokenResponse = JsonConvert.DeserializeObject<TokenResponseModel>(content);
            return tokenResponse;
        }

        private string GetTenantIdForPerson(int personId)
        {
            var person = personRepository.GetById(personId);
            // Returns null when the person does not exist or has no tenant assigned, which sends
            // the refresh request to "common".
            if ((person == null) || (!person.AzureAdTenantId.HasValue))
                return null;

            var tenant = entraTenantRepository.GetById(person.AzureAdTenantId.Value);
            return tenant?.AzureTenantId;
        }

        private void CheckAndReportError(HttpResponseMessage response)
        {
            // Reads the body only for failures, and always ends by logging and throwing.
            if (response.IsSuccessStatusCode) return;
            string responseString = response.Content.ReadAsStringAsync().Result;
            UserTokenServiceError error;
            try
            {
                // If the body is not the expected error JSON, any exception here, including a null
                // result, drops to the catch, which reports the raw body instead.
                var errorMessage = JsonConvert.DeserializeObject<TokenServiceError>(responseString);
                errorMessage.StatusCode = (int)response.StatusCode;
                error = new UserTokenServiceError($"Received error {errorMessage.StatusCode} from {response.RequestMessage?.RequestUri?.ToString()}. Error: {errorMessage.Message}, Description: {errorMessage.Description}", errorMessage.ErrorCodes);
                // The parsed fields are copied into Data so that callers can inspect them without
                // parsing the message text.
                error.Data.Add("StatusCode", errorMessage.StatusCode);
                error.Data.Add("Description", errorMessage.Description);
                error.Data.Add("Message", errorMessage.Message);
                error.Data.Add("ErrorCodes", errorMessage.ErrorCodes);
                error.Data.Add("SubError", errorMessage.SubError);
            }
            catch
            {
                error = new UserTokenServiceError($"Received error {(int)response.StatusCode} from {response.RequestMessage?.RequestUri?.ToString()}. Received message: {responseString}", (IEnumerable<int>)null);
                error.Data.Add("StatusCode", (int)response.StatusCode);
            }
            Log.Error(error.Message);
            throw error;
        }

        /// <summary>
        /// The person must exist, because the loaded record is changed without a null check.
        /// Callers run this inside their transaction.
        /// </summary>
        private void SetRefreshToken(int personId, string refreshToken)
        {
            var person = personRepository.GetById(personId);
            person.RefreshToken = refreshToken;
            personRepository.Update(person);
        }

        /// <summary>
        /// Redeems the person's stored refresh token at the person's tenant for a new access token
        /// to the scope, and stores both tokens as RedeemAuthorizationCode does. With no stored
        /// refresh token there is nothing to redeem, and null is returned.
        /// </summary>
        private string RefreshToken(int personId, string scope)
        {
            var refreshToken = GetRefreshToken(personId);
            if (string.IsNullOrEmpty(refreshToken))
            {
                return null;
            }

            // The person's tenant selects both the Entra settings and the token endpoint, so the
            // refresh goes to the tenant that issued the token.
            var tenantId = GetTenantIdForPerson(personId);
            var aadSettings = GetAadSettings(tenantId);
            if (aadSettings == null)
            {
                throw new InvalidOperationException("Microsoft Entra ID settings was not provided");
            }

            Dictionary<string, string> requestBody = new Dictionary<string, string>
            {
                { "client_id", aadSettings.ApplicationId },
                { "scope", scope },
                { "refresh_token", refreshToken },
                { "grant_type", "refresh_token" },
                { "client_secret", aadSettings.Secret }
            };

            var tokens = SendRequest(requestBody, tenantId);
            using (var scope1 = dbContext.GetScope())
            {
                scope1.BeginTransaction();
                // Keeps the current refresh token when the response carries none, so a later
                // refresh still has one to redeem.
                SetRefreshToken(personId, tokens.RefreshToken ?? refreshToken);
                userTokenRepository.SetUserTokenForScope(new Token
                {
                    PersonId = personId,
                    Scope = scope,
                    AccessToken = tokens.AccessToken,
                    Expiration = DateTime.UtcNow.AddSeconds(tokens.expiresSeconds)
                });
                userTokenRepository.ClearTokensExpiredBefore(DateTime.UtcNow);
                scope1.CommitTransaction();
            }
            return tokens.AccessToken;
        }

        private string GetRefreshToken(int personId)
        {
            var person = personRepository.GetById(personId);
            return person?.RefreshToken;
        }
        private Common.Model.AadSetting GetAadSettings(string tenantId = null)
        {
            // Reads settings from the web service authentication provider. A null provider or
            // missing settings give null, which is logged here, and the callers throw on it.
            var aad = Setting.ProviderSetting.WebServiceAuthenticationProvider?.GetAadSetting(Context.IWebServiceAuthenticationProvider.ApplicationType.Default, tenantId);
            if (aad == null)
                Log.Error("Microsoft Entra ID Settings was not provided.");

            return aad;
        }
    }
}
