using Mimerex.API.Common.Model;

namespace Mimerex.API.Context;

/// <summary>
/// Authentication contract used to resolve authorization headers for web service calls.
/// </summary>
public interface IWebServiceAuthenticationProvider
{
	/// <summary>
	/// Specifies whether entra authentication should be used for web service calls.
	/// </summary>
	bool ShouldUseAuthentication { get; }

	/// <summary>
	/// Resolves the final authorization header value for the requested target scope/application.
	/// When <paramref name="tenantId"/> is supplied, its value takes precedence over the tenant resolved from the authentication service.
	/// Should return an empty string if the current configuration cannot be used to authenticate the request.
	/// </summary>
	/// <param name="scope">Scope for which the access token should be requested.</param>
	/// <param name="applicationType">Logical application identifier used to resolve the matching authentication service.</param>
	/// <param name="tenantId">Optional tenant identifier used to override the resolved tenant for the requested application type.</param>
	/// <returns>Authorization header value for the target service.</returns>
	string GetAuthorizationHeaderValue(string scope, ApplicationType applicationType = ApplicationType.Default, string? tenantId = null);
	/// <summary>
	/// Resolves the Azure AD setting for the requested application type and optional tenant.
	/// When <paramref name="tenantId"/> is supplied, its value takes precedence over the tenant resolved from the authentication service.
	/// </summary>
	/// <param name="applicationType">Logical application identifier used to resolve the matching authentication service.</param>
	/// <param name="tenantId">Optional tenant identifier used to override the resolved tenant for the requested application type.</param>
	/// <returns>Resolved Azure AD configuration.</returns>
	AadSetting GetAadSetting(ApplicationType applicationType = ApplicationType.Default, string? tenantId = null);

	/// <summary>
	/// Logical application identifier used to resolve the matching authentication service configuration.
	/// </summary>
	public enum ApplicationType
	{
		/// <summary>
		/// Default application type.
		/// </summary>
		Default,
		/// <summary>
		/// Application type for sending notifications to Teams Channels.
		/// </summary>
		TeamsNotification,
		/// <summary>
		/// Application type for user portrait synchronization jobs.
		/// </summary>
		UserPortraitSynchronization,
		/// <summary>
		/// Application type for Intune device inventory operations.
		/// </summary>
		Intune,
		/// <summary>
		/// Application type for Telemetry Presence updates.
		/// </summary>
		UsersPresence,
		/// <summary>
		/// Authentication provider for Knowledge Base SharePoint operations.
		/// </summary>
		KnowledgeBaseSharePoint,
		/// <summary>
		/// Authentication provider for Microsoft 365 Licences
		/// </summary>
		M365Licenses,
		/// <summary>
		/// Authentication provider for Automatic Replies management
		/// </summary>
		AutomaticReplies,
		/// <summary>
		/// Authentication provider for Office 365 calendar
		/// </summary>
		Calendar,
		/// <summary>
		/// Authentication provider for Shifts management
		/// </summary>
		Shifts
	}
}
