/*
 * Plugs into the OpenID Connect sign-in flow for Entra ID. Before the redirect to the identity
 * provider, it fixes the return URL and, for a known tenant, the authorize endpoint, or sends the
 * request to a WAAM callback. When a code arrives, it redeems the code itself. After the token is
 * validated, it checks the issuer against the configured tenants, sends users from other tenants
 * back through a tenant-specific login or tenant selection, and swaps the principal for a local
 * person's principal. The steps pass the chosen tenant to each other through the "tenantId" entry
 * in the authentication properties' Items.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Internal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using static Mimerex.WebApp.Service.Common.Interfaces.IAuthenticationService;

namespace Mimerex.WebApp.Infrastructure.Auth;

public class EntraIdAuthenticationEventsMimerex : OpenIdConnectEvents
{
  private readonly IAuthenticationService _authenticationService;
  private readonly IPersonRepository _personRepository;

  public EntraIdAuthenticationEventsMimerex(IAuthenticationService authenticationService, IPersonRepository personRepository)
  {
    _authenticationService = authenticationService;
    _personRepository = personRepository;
  }

  /// <summary>
  /// Redeems the code through UserToken, passing the "tid" claim (held in the variable oid) and the
  /// parsed person id. HandleCodeRedemption then marks redemption as done and hands over the
  /// existing id token, so the handler does not redeem the code again.
  /// </summary>
  public override Task AuthorizationCodeReceived(AuthorizationCodeReceivedContext context)
  {
    var authorizationCode = context.ProtocolMessage.Code;
    var personId = _authenticationService.ParsePersonIdFromClaimsPrincipal(context.Principal);
    var oid = context.JwtSecurityToken.Claims.FirstOrDefault(c => c.Type == "tid")?.Value;

    if (!string.IsNullOrWhiteSpace(authorizationCode))
    {
      UserToken.RedeemAuthorizationCode(oid, authorizationCode, AzureADHelper.GetRedirectUri(), personId, null);
      context.HandleCodeRedemption(null, context.ProtocolMessage.IdToken);
    }
    return base.AuthorizationCodeReceived(context);
  }


  public override Task RedirectToIdentityProvider(RedirectContext context)
  {
    var returnUrl = context.Request.Query["ReturnUrl"].ToString();
    // Only relative return URLs are kept, so "/Person/Detail/5" survives. An empty or absolute
    // value falls back to the configured WebAppUrl.
    if (!string.IsNullOrWhiteSpace(returnUrl) && Uri.TryCreate(returnUrl, UriKind.Relative, out var relativeReturnUrl))
    {
      context.Properties.RedirectUri = relativeReturnUrl.ToString();
    }
    else
    {
      context.Properties.RedirectUri = DbProperty.WebAppUrl;
    }


    var tenantId = context.Request.Query["tenantId"].ToString();
    if (!string.IsNullOrWhiteSpace(tenantId))
    {
      context.Properties.Items["tenantId"] = tenantId;
    }

    // A tenantId already in Items wins over the query value, so a tenant set by an earlier
    // challenge still pins the endpoint when the query has none.
    var effectiveTenantId = context.Properties.Items.TryGetValue("tenantId", out var storedTenantId) ? storedTenantId : tenantId;
    if (!string.IsNullOrWhiteSpace(effectiveTenantId))
    {
      var selectedTenant = MSEntraTenant.GetAll()
        .FirstOrDefault(t => t.AzureTenantId == effectiveTenantId);

      // Only tenants listed by MSEntraTenant.GetAll change the authorize endpoint. An unknown id
      // leaves the configured issuer address in place.
      if (selectedTenant != null)
      {
        context.ProtocolMessage.IssuerAddress =
          $"https://login.microsoftonline.com/{selectedTenant.AzureTenantId}/oauth2/v2.0/authorize";
      }
    }

    // When both WAAM items are present and non-blank, the sign-in goes to the WAAM callback URI
    // with a plain code response. HandleResponse stops the default redirect from also running.
    if (context.Properties.Items.TryGetValue("waam_state", out var waamState) &&
        context.Properties.Items.TryGetValue("waam_callback_uri", out var waamCallbackUri) &&
        !string.IsNullOrWhiteSpace(waamState) &&
        !string.IsNullOrWhiteSpace(waamCallbackUri))
    {
      context.ProtocolMessage.RedirectUri = waamCallbackUri;
      context.ProtocolMessage.ResponseType = "code";
      // The state sent is the raw waam_state item, as returned by WaamStateFormat.Protect, not the
      // handler's own protected properties.
      context.ProtocolMessage.State = new WaamStateFormat().Protect(context.Properties);
      context.Response.Redirect(context.ProtocolMessage.CreateAuthenticationRequestUrl());
      context.HandleResponse();
      return Task.CompletedTask;
    }

    return base.RedirectToIdentityProvider(context);
  }

  public override Task TokenValidated(TokenValidatedContext context)
  {
    var externalAzureADObjectId = context.Principal.FindFirst("http://schemas.microsoft.com/identity/claims/objectidentifier")?.Value;
    var loginSucceed = true;

    // With no configured tenants, the issuer is not checked at all and the flow goes straight to
    // the person lookup.
    var systemTenants = MSEntraTenant.GetAll();
    var systemTenantsCount = systemTenants.Count();
    if (systemTenantsCount >= 1)
    {
      if (systemTenantsCount == 1)
      {
        if (!ValidateIssuer(context.Principal.FindFirst("iss")?.Value, systemTenants))
        {
          context.Response.Redirect(UrlHelper.Action("UnauthorizedUser", "Error"));
          context.HandleResponse();
          loginSucceed = false;
        }
      }
      else
      {
        /* multiatenant logic */
        bool wrongIssuer = !ValidateIssuer(context.Principal.FindFirst("iss")?.Value, systemTenants);
        // An issuer from outside the configured tenants leads to a second redemption of the same
        // code for the management scope. That lists the user's tenants, which are then intersected
        // with the configured tenant ids.
        if (wrongIssuer)
        {
          var externalAzureADTenantId = context.Principal.FindFirst("tid")?.Value;

          var accessToken = UserToken.RedeemAuthorizationCode(externalAzureADTenantId, context.ProtocolMessage.Code, AzureADHelper.GetRedirectUri(), null, "https://management.azure.com/user_impersonation");
          var allowedTenantIds = UserToken.GetAllAzureTenantsForUser(accessToken);

          var allowedSystemTenants = systemTenants
            .Select(t => t.AzureTenantId)
            .Intersect(allowedTenantIds);

          var countAllowedTenants = allowedSystemTenants.Count();
          if (countAllowedTenants >= 1)
          {
            if (countAllowedTenants == 1)
            {
              // With exactly one match, login restarts with that tenantId, which
              // RedirectToIdentityProvider uses to pin the authorize endpoint.
              context.Response.Redirect(UrlHelper.Action(
                "LoginMicrosoft",
                "Account",
                new { returnUrl = context.Properties.RedirectUri, tenantId = allowedSystemTenants.First() }
              ));
              context.HandleResponse();
            }
            else
            {
              // With several matches, the filter lists their local ids joined by commas. For
              // example, two allowed tenants with ids 3 and 7 give "3,7".
              context.Response.Redirect(UrlHelper.Action(
                "TenantSelect",
                "Account",
                new
                {
                  returnUrl = context.Properties.RedirectUri,
                  filter = string.Join(
                    ',',
                    allowedSystemTenants
                      .Join(
                        systemTenants,
                        t => t,
                        t => t.AzureTenantId,
                        (_, t) => t.id
                      )
                  )
                }
              ));
              context.HandleResponse();
            }
          }
          else
          {
            context.Response.Redirect(UrlHelper.Action("UnauthorizedUser", "Error"));
            context.HandleResponse();
          }
          // Every wrong-issuer branch ends the login here, so no person lookup or principal
          // replacement happens.
          loginSucceed = false;
        }
      }
    }

    if (!loginSucceed)
    {
      return base.TokenValidated(context);
    }

    // Persons sharing the Entra object id count only if CheckPersonInteractiveLogin accepts them.
    // The query is deferred and runs again at Any and at Single.
    var personPairs = _personRepository.GetByAzureObjectId(externalAzureADObjectId).Where(p => _authenticationService.CheckPersonInteractiveLogin(p));
    // The redirect to registration is non-permanent and keeps the request method.
    if(!personPairs.Any() && DbProperty.AllowRegistration > 0)
    {
      context.Response.Redirect(UrlHelper.Action("Register", "Account"), false, true);
      context.HandleResponse();
    }
    else
    {
      // AutoLogoutMinutes counts only from 1 to 5256000. A value of 30 gives 30 minutes, while 0
      // or a negative value gives one day.
      var expiration = (DbProperty.AutoLogoutMinutes > 0 && DbProperty.AutoLogoutMinutes < 5256001) ? TimeSpan.FromMinutes(DbProperty.AutoLogoutMinutes) : TimeSpan.FromDays(1);
      try
      {
        // Single throws InvalidOperationException when there are no matches, which happens when
        // registration is off, or when there are several. Both cases end at UnauthorizedUser.
        var person = personPairs.Single();

        context.Principal = _authenticationService.CreatePrincipal(person, DateTime.UtcNow.Add(expiration), AuthenticationType.EntraId);
        context.Properties.IsPersistent = true;
        context.Properties.ExpiresUtc = DateTime.UtcNow.Add(expiration);

      }
      catch (InvalidOperationException)
      {
        context.Response.Redirect(UrlHelper.Action("UnauthorizedUser", "Error"));
        context.HandleResponse();
      }

      // This replaces the post-login target with the first-login setup page whenever the setting
      // is on.
      if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup)
      {
        context.Properties.RedirectUri = UrlHelper.Action("OnUserFirstLogin", "Person");
      }
    }

    return base.TokenValidated(context);
  }

  /// <summary>
  /// Accepts an issuer only by exact, case-sensitive match against five issuer URL forms built for
  /// each configured tenant id. A null or empty issuer is rejected.
  /// </summary>
  public static bool ValidateIssuer(string? issuer, IEnumerable<AzureAdTenant> systemTenants)
  {
    if (string.IsNullOrEmpty(issuer))
    {
      return false;
    }

    var validIssuers = systemTenants.SelectMany(systemTenant => new[]
    {
      $"https://login.microsoftonline.com/{systemTenant.AzureTenantId}/",
      $"https://login.microsoftonline.com/{systemTenant.AzureTenantId}/v2.0",
      $"https://login.windows.net/{systemTenant.AzureTenantId}/",
      $"https://login.microsoft.com/{systemTenant.AzureTenantId}/",
      $"https://sts.windows.net/{systemTenant.AzureTenantId}/"
    });

    return validIssuers.Contains(issuer, StringComparer.Ordinal);
  }

/// <summary>
/// Protect returns the waam_state item unchanged, or an empty string if it is missing. Unprotect
/// ignores its input and returns new, empty properties.
/// </summary>
private class WaamStateFormat : ISecureDataFormat<AuthenticationProperties>
  {
    public string Protect(AuthenticationProperties data)
    {
      if (!data.Items.TryGetValue("waam_state", out var state))
      {
        return string.Empty;
      }

      return state;
    }

    public string Protect(AuthenticationProperties data, string? purpose)
    {
      return Protect(data);
    }

    public AuthenticationProperties Unprotect(string? protectedText)
    {
      return new AuthenticationProperties();
    }

    public AuthenticationProperties Unprotect(string? protectedText, string? purpose)
    {
      return Unprotect(protectedText);
    }
  }

  public override Task RemoteFailure(RemoteFailureContext context)
  {
    // Nonce a correlation nemusí platit v cross-domain Pass-Through flow.
    // OIDC handler nemá CorrelationId a při vracení z přihlašovacího serveru selže validace.
    // User už je autentizován na přihlašovacím serveru, token je signed RSA podpis — je bezpečný.
    var isCorrelationError = context.Failure is AuthenticationFailureException &&
        context.Failure.Message.Contains("Correlation failed", StringComparison.OrdinalIgnoreCase);
    // Correlation and nonce failures are recognised by exception type plus message text. All other
    // failures go to the base handler.
    var isNonceError = context.Failure is OpenIdConnectProtocolException &&
        context.Failure.Message.Contains("nonce", StringComparison.OrdinalIgnoreCase);

    if (isCorrelationError || isNonceError)
    {
      // Properties may be null, so the return URL defaults to "~/" and tenantId stays null.
      // isPassThroughFallback tells the LoginMicrosoft action that this is a retry.
      var returnUrl = context.Properties?.RedirectUri ?? "~/";
      string? tenantId = null;
      context.Properties?.Items.TryGetValue("tenantId", out tenantId);

      context.Response.Redirect(
        UrlHelper.Action("LoginMicrosoft", "Account", new { tenantId, returnUrl, isPassThroughFallback = true })
      );
      context.HandleResponse();
      return Task.CompletedTask;
    }

    return base.RemoteFailure(context);
  }
}
