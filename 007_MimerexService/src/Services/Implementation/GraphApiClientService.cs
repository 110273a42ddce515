/*
 * Builds a Rebex GraphApiClient for Microsoft Graph that is already connected and logged in.
 * GetAsync validates the three credentials and sets proxy use and certificate revocation checking
 * from configuration, and it turns off marking messages as read. It then gets an app-only token
 * through MSAL's client credentials flow and sets impersonation if asked. Finally it connects to
 * the Graph URL and port read from the property service and logs in with the token.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Mimerex.Service.Infrastructure.EmailClient;
using Rebex.Net;
using Mimerex.Service.Utils;

namespace Mimerex.Service.Services.Implementation
{
    public class GraphApiClientService : ServiceBase, IGraphApiClientService
    {
        private readonly IConfiguration configuration;
        private readonly IPropertyService propertyService;

        /// <summary>
        /// The .default scope requests every application permission already granted to the app
        /// registration, which is the form the client credentials flow requires.
        /// </summary>
        public const string ScopeUrl = "https://graph.microsoft.com/.default";

        public GraphApiClientService(
            ILogger<GraphApiClientService> logger,
            IConfiguration configuration,
            IPropertyService propertyService)
            : base(logger)
        {
            this.configuration = configuration;
            this.propertyService = propertyService;
        }

        /// <summary>
        /// Gets a new client for Microsoft Graph API
        /// </summary>
        /// <param name="clientId">Microsoft Entra application client ID</param>
        /// <param name="tenantId">Microsoft Entra organization tenant ID</param>
        /// <param name="clientSecret">Microsoft Entra application client secret</param>
        /// <param name="impersonationEmail">Email used for impersonation</param>
        /// <returns>Client for Microsoft Graph API</returns>
        public async Task<GraphApiClient> GetAsync(
            string clientId,
            string tenantId,
            string clientSecret,
            string? impersonationEmail = null,
            CancellationToken cancellationToken = default)
        {
            // Validation runs before any network work, so an empty value never reaches MSAL.
            if (MissingAnyRequiredFields(clientId, tenantId, clientSecret))
            {
                throw new ArgumentException("One or more required fields for Microsoft Graph API client are missing.");
            }

            string graphApiUrl = propertyService.Microsoft_GraphApi_Url;

            var client = new GraphApiClient();

            client.UseSystemProxy(url: graphApiUrl, dontUseSystemProxy: configuration.GetValue<bool>("DontUseSystemProxy"));
            RebexHelper.SetupServerCertificateRevocation(client.Settings, configuration.GetValue<bool>("SkipCertRevocationCheck"));
            // Messages downloaded through this client keep their read state unchanged on the
            // server.
            client.Settings.MarkDownloadedMessageAsRead = false;

            // The token is fetched before the client connects, and if this throws, the configured
            // client is simply dropped.
            var accessToken = await GetApplicationAccessTokenAsync(clientId, tenantId, clientSecret, cancellationToken);
            if (!string.IsNullOrEmpty(impersonationEmail))
            {
                client.Settings.Impersonation = new GraphImpersonation(impersonationEmail);
            }

            // ConnectAsync and LoginAsync are not given the cancellation token, so only the token
            // request honours cancellation.
            await client.ConnectAsync(graphApiUrl, propertyService.Microsoft_GraphApi_Port);
            await client.LoginAsync(accessToken);

            return client;
        }

       /// <summary>
        /// Gets application access token for Microsoft Graph API (OAuth 2.0 with client credentials flow)
        /// </summary>
        /// <param name="clientId">Microsoft Entra application client ID</param>
        /// <param name="tenantId">Microsoft Entra organization tenant ID</param>
        /// <param name="clientSecret">Microsoft Entra application client secret</param>
        private async Task<string> GetApplicationAccessTokenAsync(
            string clientId,
            string tenantId,
            string clientSecret,
            CancellationToken cancellationToken)
        {
            // A new confidential client is built on every call, so MSAL's in-memory token cache is
            // not reused between calls.
            IConfidentialClientApplication app = ConfidentialClientApplicationBuilder
                .Create(clientId)
                .WithAuthority(AzureCloudInstance.AzurePublic, tenantId)
                .WithClientSecret(clientSecret)
                .Build();

            string[] scopes = [ScopeUrl];

            AuthenticationResult? authResult = null;
            try
            {
                // Only MsalUiRequiredException is caught and logged here, and any other MSAL or
                // network exception passes up to GetAsync unchanged.
                authResult = await app
                    .AcquireTokenForClient(scopes)
                    .ExecuteAsync(cancellationToken);
            }
            catch (MsalUiRequiredException uiRequiredException)
            {
                logger.LogInformation("Error acquiring token:\n{Message}", uiRequiredException.Message);
            }

            // A null result can only come from the caught exception above, and it is turned into
            // this generic failure.
            if (authResult is null)
            {
                throw new Exception("Microsoft Entra ID login failed.");
            }

            return authResult.AccessToken;
        }

        /// <summary>
        /// Returns true when any of the three values is null or empty. Since all three are tested
        /// the same way, the order of the arguments does not change the result.
        /// </summary>
        private static bool MissingAnyRequiredFields(string clientSecret, string tenantId, string clientId)
        {
            return string.IsNullOrEmpty(clientId) ||
                   string.IsNullOrEmpty(tenantId) ||
                   string.IsNullOrEmpty(clientSecret);
        }
    }
}
