/*
 * Builds a Rebex GraphApiClient that is already connected and logged in to Microsoft Graph with an
 * app-only token. GetAsync first checks the credentials and applies proxy and
 * certificate-revocation settings from configuration. It then gets the token through MSAL's
 * client-credentials flow in GetApplicationAccessTokenAsync and optionally sets mailbox
 * impersonation. Finally it connects to the URL and port held by IPropertyService.
 */
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Rebex.Net;

namespace Mimerex.Service.Services
{
	public class GraphApiClientService : ServiceBase, IGraphApiClientService
	{
		private readonly IConfiguration configuration;
		private readonly IPropertyService propertyService;

		/// <summary>
		/// The .default scope asks for the application permissions already granted to the app
		/// registration, which is the form the client-credentials flow requires.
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

		public async Task<GraphApiClient> GetAsync(
			string clientId,
			string tenantId,
			string clientSecret,
			string? impersonationEmail = null,
			CancellationToken cancellationToken = default)
		{
			if (MissingAnyRequiredFields(clientId, tenantId, clientSecret))
			{
				throw new ArgumentException("One or more required fields for Microsoft Graph API client are missing.");
			}

			string webserviceUrl = propertyService.Microsoft_GraphApi_Url;

			var client = new GraphApiClient();
			client.UseSystemProxy(webserviceUrl, configuration.GetValue<bool>("DontUseSystemProxy"));
			RebexHelper.SetupServerCertificateRevocation(client.Settings, configuration.GetValue<bool>("SkipCertRevocationCheck"));

			// Leaves downloaded messages in their unread state in the mailbox.
			client.Settings.MarkDownloadedMessageAsRead = false;
			// The token is fetched before connecting, so a failed sign-in throws before any
			// connection is opened.
			string accessToken = await GetApplicationAccessTokenAsync(clientId, tenantId, clientSecret, cancellationToken);

			if (!String.IsNullOrEmpty(impersonationEmail))
			{
				client.Settings.Impersonation = new GraphImpersonation(impersonationEmail);
			}

			await client.ConnectAsync(webserviceUrl, propertyService.Microsoft_GraphApi_Port);
			await client.LoginAsync(accessToken);

			return client;
		}

		private async Task<string> GetApplicationAccessTokenAsync(string clientId, string tenantId, string clientSecret, CancellationToken cancellationToken)
		{
			IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(clientId)
				.WithAuthority(AzureCloudInstance.AzurePublic, tenantId, true)
				.WithClientSecret(clientSecret)
				.Build();

			string[] scopes = new[] { ScopeUrl };
			AuthenticationResult? authResult = null;

			try
			{
				authResult = await app.AcquireTokenForClient(scopes).ExecuteAsync(cancellationToken);
			}
			catch (MsalUiRequiredException e)
			{
				logger.LogInformation("Error acquiring token:\n{Message}", e.Message);
			}

			if (authResult == null)
			{
				throw new Exception("Microsoft Entra ID login failed.");
			}

			return authResult.AccessToken;
		}

		private static bool MissingAnyRequiredFields(string clientSecret, string tenantId, string clientId)
		{
			// Null and empty values count as missing, but whitespace-only values pass. Because the
			// checks are joined by OR, the order of the parameters does not change the result.
			return String.IsNullOrEmpty(clientId) || String.IsNullOrEmpty(tenantId) || String.IsNullOrEmpty(clientSecret);
		}
	}
}
