/*
 * Configures the default OpenID Connect scheme for sign-in with Microsoft Entra ID. The class is
 * registered as an options initializer, so the framework calls the named Configure when it builds
 * that scheme's options. Configure sets the authority, client credentials from configuration,
 * callback and sign-out paths and correlation cookie handling, then requests the scopes of each
 * entry in the static feature table whose predicate holds at that moment. Token validation uses
 * signing keys from the tenant's discovery document, requested through a one-day cache, and an
 * issuer check that applies only when exactly one tenant is registered.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure.Auth;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;

namespace Mimerex.WebApp.Infrastructure;


/// <summary>
/// Pairs a predicate with the scopes to request when it returns true; AddScopes calls the predicate
/// each time it runs, not at construction.
/// </summary>
public class FeatureScopes(Func<bool> isEnabledFunction, params string[] scopes)
{
    public Func<bool> IsEnabledFunction = isEnabledFunction;

    public IEnumerable<string> Scopes { get; private set; } = scopes;
}

public class OpenIdConnectOptionsInitializer : IConfigureNamedOptions<OpenIdConnectOptions>, IConfigureOptions<OpenIdConnectOptions>
{
    /// <summary>
    /// Tenant segment that the authority URL and the discovery URL fall back to when no tenant id
    /// is configured.
    /// </summary>
    private const string commonTenant = "common";

    // Scope values go here.
    private static readonly List<FeatureScopes> _FeatureScopeValues = [
        new FeatureScopes(() => MSEntraTenant.IsFeatureEnabled(MSEntraTenant.Feature.Documents), "https://graph.microsoft.com/Files.Read.All", "https://graph.microsoft.com/Sites.Read.All", "https://graph.microsoft.com/User.Read", "https://microsoft.sharepoint.com/AllSites.Read", "https://microsoft.sharepoint.com/MyFiles.Read"),
        new FeatureScopes(() => MSEntraTenant.IsFeatureEnabled(MSEntraTenant.Feature.Teams), "https://graph.microsoft.com/Files.Read.All", "https://graph.microsoft.com/Sites.Read.All", "https://graph.microsoft.com/User.Read", "https://microsoft.sharepoint.com/AllSites.Read", "https://microsoft.sharepoint.com/MyFiles.Read"),
        new FeatureScopes(() => MSEntraTenant.IsFeatureEnabled(MSEntraTenant.Feature.Planner), "https://graph.microsoft.com/Tasks.ReadWrite"),
        new FeatureScopes(() => Activation.IsModuleActivated(ModuleInfo.ModuleId.cmMicrosoftConnectMultipleTenants) && MSEntraTenant.GetAll().Count() > 1, "https://management.azure.com/user_impersonation")
        ];

    private readonly IConfiguration _configuration;

    public OpenIdConnectOptionsInitializer(IConfiguration configurationManager)
    {
        _configuration = configurationManager;
    }

    /// <summary>
    /// Downloads the OpenID discovery document for the configured tenant, or the common endpoint
    /// when the id is null, and returns its signing keys. It blocks on the asynchronous fetch
    /// through Result. Configure passes it to CacheUtil.GetOrCreateCachedItem as the factory, with
    /// a one-day lifetime.
    /// </summary>
    private static ICollection<SecurityKey> GetSigningKeys()
    {
        var manager = new ConfigurationManager<OpenIdConnectConfiguration>($"https://login.microsoftonline.com/{AzureADHelper.GetTenantId() ?? commonTenant}/v2.0/.well-known/openid-configuration", new OpenIdConnectConfigurationRetriever());
        var result = manager.GetConfigurationAsync();
        var openIdConfig = result.Result;
        return openIdConfig.SigningKeys;
    }

    /// <summary>
    /// Returns the issuer unchanged when zero tenants or more than one are registered; for example,
    /// 2 tenants take the default branch. With exactly one tenant,
    /// EntraIdAuthenticationEventsMimerex.ValidateIssuer must accept the issuer, or token
    /// validation fails with SecurityTokenInvalidIssuerException.
    /// </summary>
    string OnlyOneTenantIssuerValidator(string issuer, SecurityToken token, TokenValidationParameters prms)
    {
        var AzureADTenants = MSEntraTenant.GetAll();

        switch (AzureADTenants.Count())
        {
            default:
                return issuer;
            case 0:
                return issuer;
            case 1:
                {
                    if (EntraIdAuthenticationEventsMimerex.ValidateIssuer(issuer, AzureADTenants))
                    {
                        return issuer;
                    }
                    else
                    {
                        throw new SecurityTokenInvalidIssuerException($"Issuer {issuer} does not match.");
                    }
                }
        }
    }

    /// <summary>
    /// Applies only to the default OpenID Connect scheme name; options for any other name are
    /// returned unchanged.
    /// </summary>
    public void Configure(string? name, OpenIdConnectOptions options)
    {
        if (!string.Equals(name, OpenIdConnectDefaults.AuthenticationScheme, StringComparison.Ordinal))
        {
            return;
        }

        var ClientId = AzureADHelper.GetClientId();
        var TenantId = AzureADHelper.GetTenantId();

        // A null or empty tenant id falls back to the common endpoint in the authority URL.
        if (string.IsNullOrEmpty(TenantId))
        {
            TenantId = commonTenant;
        }

        options.Authority = $"https://login.microsoftonline.com/{TenantId}/v2.0";
        options.CallbackPath = "/Account/LoginMicrosoftEndpoint";
        options.ClientSecret = _configuration["AAD_ClientSecret"];
        options.ClientId = ClientId;
        // Hybrid flow: the authorization response carries both an authorization code and an ID
        // token.
        options.ResponseType = "code id_token";
        AddScopes(options);
        // The handler's default response mode posts the sign-in result to CallbackPath from the
        // Microsoft login host as a cross-site form. The correlation cookie therefore needs
        // SameSite=None, which browsers accept only together with Secure, hence SecurePolicy
        // Always.
        options.CorrelationCookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.None;
        options.CorrelationCookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.Always;
        options.CorrelationCookie.HttpOnly = true;
        options.CorrelationCookie.Expiration = TimeSpan.FromMinutes(5); //<<-- default expiration is null. 5 minutes should be more than enough.
        options.RemoteSignOutPath = "/Account/MicrosoftLogout";
        options.SignInScheme = "Cookies";
        options.SignOutScheme = "Cookies";
        // The handler resolves its events object from dependency injection by this type, so
        // EntraIdAuthenticationEventsMimerex must be registered as a service.
        options.EventsType = typeof(EntraIdAuthenticationEventsMimerex);
        options.SaveTokens = false;
        options.GetClaimsFromUserInfoEndpoint = false; //Claims come from the ID token only. In SPAs, the idea is to use the ID token to authenticate and the access token to make API calls

        // The audience must equal this app's client id. The signing key set is read here once,
        // when the options are built, from the "AADSigningKeys" cache entry.
        options.TokenValidationParameters = new TokenValidationParameters()
        {
            ValidAudiences = new string[] { ClientId },
            IssuerValidator = OnlyOneTenantIssuerValidator,
            ValidateIssuer = true,
            IssuerSigningKeys = CacheUtil.GetOrCreateCachedItem("AADSigningKeys", GetSigningKeys, TimeSpan.FromDays(1), CacheUtil.SpecialCacheFlags.OnlyThisWebSessionSqlServerKey),
            ValidateIssuerSigningKey = true
        };
    }

    /// <summary>
    /// Unnamed configuration does nothing; every setting is applied through the named overload
    /// above.
    /// </summary>
    public void Configure(OpenIdConnectOptions options)
    {
    }

    /// <summary>
    /// Always requests offline_access first, then adds every scope of each FeatureScopes entry
    /// whose predicate returns true during this call.
    /// </summary>
    private static void AddScopes(OpenIdConnectOptions options)
    {
        options.Scope.Add("offline_access");

        foreach (var value in _FeatureScopeValues)
        {
            if (value.IsEnabledFunction())
            {
                foreach (var scope in value.Scopes) { options.Scope.Add(scope); }
            }
        }
    }
}
