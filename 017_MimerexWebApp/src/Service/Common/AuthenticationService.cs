/*
 * Signs people in to the web app, by password or by first-time registration from an
 * identity-provider token, and signs them out. Every sign-in goes through CreatePrincipal, which
 * puts a new session GUID into the cookie claims and stores a WebAppActiveSession row with the
 * same GUID. CheckActiveSessionAsync later matches a cookie against that row, and
 * DeauthenticateAsync deletes it. The person ID and login type travel as the MimerexPersonId and
 * MimerexLoginType claims, which the Parse methods read back. FirstUserRegistration creates the
 * tenant, person, group memberships and SCIM user inside one database transaction and lowers the
 * registration allowance by one.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Internal;
using Mimerex.Context.DB;
using Mimerex.PortalLibs;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using static Mimerex.WebApp.Infrastructure.Data.DelayedNotification;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using static Mimerex.API.Common.Model.Database.tblKind;

namespace Mimerex.WebApp.Service.Common
{
    public class AuthenticationService : IAuthenticationService
    {

        /// <summary>
        /// Injected dependencies, assigned once in the constructor and shared by all methods; the
        /// session repository links CreatePrincipal, CheckActiveSessionAsync and
        /// DeauthenticateAsync.
        /// </summary>
        IHttpContextAccessor httpContextAccessor;
        IWebAppActiveSessionRepository webAppActiveSessionRepository;
        IDbContext dbContext;
        IConfigureNamedOptions<OpenIdConnectOptions> openIdOptionsConfigurator;
        ITenantRepository tenantRepository;
        IAdminRegisterService adminRegisterService;

        public AuthenticationService(IHttpContextAccessor httpContextAccessor,
            IWebAppActiveSessionRepository webAppActiveSessionRepository,
            IDbContext dbContext,
            IConfigureNamedOptions<OpenIdConnectOptions> openIdOptionsConfigurator,
            ITenantRepository tenantRepository,
            IAdminRegisterService adminRegisterService)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.webAppActiveSessionRepository = webAppActiveSessionRepository;
            this.dbContext = dbContext;
            this.openIdOptionsConfigurator = openIdOptionsConfigurator;
            this.tenantRepository = tenantRepository;
            this.adminRegisterService = adminRegisterService;
        }


        /// <summary>
        /// The cookie and session row are created only when the credentials pass and the expiry
        /// check does not fire; both the 0 and the -1 results leave the caller signed out.
        /// </summary>
        public int AuthenticateByPassword(string usernameFull, string password, bool infiniteLogin, bool checkPasswordExpiration)
        {

            var (sUserName, sUserDomain) = SplitUsernameDomain(usernameFull);
            var person = new Infrastructure.Person(sUserName, sUserDomain);
            // A null password is sent as an empty string, so Authenticate never receives null.
            bool authenticated = person.Authenticate(password ?? "");

            // The expiry check runs only when the caller asks for it and the person has an empty
            // sPersonAdGuid; people with a value there skip it. The -1 return comes before
            // SetCookie, so an expired password produces no cookie.
            if (authenticated && checkPasswordExpiration && string.IsNullOrEmpty(person.Details.sPersonAdGuid) && PasswordExpired(person.Details.iPersonId))
            {
                return -1;
            }

            if (authenticated)
            {
                SetCookie(person.Details, infiniteLogin);
            }

            /*
             return 0: failed login, 
                    1 and more: login Ok (PersonId) 
                     -1: expired 
            */
            if (!authenticated)
                return 0;

            return person.Details.iPersonId;
        }

        public async Task DeauthenticateAsync()
        {
            var httpContext = httpContextAccessor.HttpContext;
            // Without a current HttpContext nothing happens: the cookie is not cleared and no
            // session row is removed.
            if (httpContext is not null)
            {
                await httpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

                // Delete the session record from DB on explicit logout
                var sessionGuidStr = httpContext.User?.FindFirst("SessionGuid")?.Value;
                // A missing or malformed SessionGuid claim skips the database removal, but the
                // cookie has already been signed out above.
                if (!string.IsNullOrEmpty(sessionGuidStr) && Guid.TryParse(sessionGuidStr, out var sessGuid))
                {
                    webAppActiveSessionRepository.RemoveSession(sessGuid);
                }

                // Also drops the ASP.NET Core request-culture cookie, so the chosen language is
                // not kept after sign-out.
                ReleaseLangCookie();
            }
        }

        /// <summary>
        /// Opens its own database scope and passes that scope's legacy connection and transaction
        /// to the expiry check.
        /// </summary>
        private bool PasswordExpired(int personId)
        {
            using var scope = dbContext.GetScope();
            return WebPerson.IsPasswordExpired(personId, scope.LegacyConnection, scope.LegacyTransaction);
        }

        // split usernameFull to Name and Domain
        private (string userName, string userDomain) SplitUsernameDomain(string usernameFull)
        {
            string? userDomain = null;
            string? userName = null;

            // 1) determine `username` and `domain` parts
            var tempUsername = usernameFull.Split('\\');
            // For example, "DOM\jdoe" gives the domain "DOM" and the name "jdoe". A name with two
            // or more backslashes gives more than two parts and takes the else branch, so the
            // whole string becomes the user name.
            if (tempUsername.Length == 2)
            {
                userDomain = tempUsername[0];
                userName = tempUsername[1];
            }
            else
            {
                userName = usernameFull;
                // A name containing '@' keeps a null domain. A bare name such as "jdoe" gets the
                // configured default domain.
                if (!usernameFull.Contains('@'))
                {
                    userDomain = DbProperty.Authentication_DefaultDomain;
                }
            }

            return (userName, userDomain);
        }

        public async Task<bool> CheckActiveSessionAsync(string sessionGuid, string currentClientAddress, int personId)
        {
            var session = await webAppActiveSessionRepository.GetBySessionGuidAsync(sessionGuid);
            if (session is null)
            {
                return false; // session not in DB (expired or removed)
            }

            // A null ClientAddress means the session was created while WaSessionBoundToIp was off,
            // so any address is accepted. Otherwise the stored address must match exactly, with a
            // case-sensitive comparison.
            if (session.ClientAddress != null && !session.ClientAddress.Equals(currentClientAddress, StringComparison.Ordinal))
            {
                return false; // IP/User-Agent mismatch
            }

            // The GUID lookup alone is not enough: the row must also belong to the person ID that
            // the caller read from the cookie.
            return session.PersonId == personId;
        }


        private void SetCookie(tPerson identity, bool infiniteLogin)
        {
            // Define responsibility for create a cookie
            DateTime logonExpirationLimit;
            if (infiniteLogin)
            {
                logonExpirationLimit = DateTime.UtcNow.AddMonths(1);
            }
            else
            {
                int autoLogoutMinutes = DbProperty.AutoLogoutMinutes;
                // Accepts 1 to 5,256,000 minutes (60*24*365*10, ten 365-day years). For example,
                // 30 gives a 30-minute limit, while 0, a negative value or anything larger falls
                // back to four hours.
                if (autoLogoutMinutes > 0 && autoLogoutMinutes < (60 * 24 * 365 * 10 + 1))
                {
                    logonExpirationLimit = DateTime.UtcNow.AddMinutes(autoLogoutMinutes);
                }
                else
                {
                    logonExpirationLimit = DateTime.UtcNow.AddHours(4);
                }
            }

            // CreatePrincipal stores this same limit as the session row's ExpireDate, so the
            // cookie expiry and the database expiry are equal.
            var principal = CreatePrincipal(identity, logonExpirationLimit, IAuthenticationService.AuthenticationType.Forms);
            var authProperties = new AuthenticationProperties
            {
                IsPersistent = true,
                ExpiresUtc = logonExpirationLimit
            };

            // The method is synchronous, so it blocks on the sign-in task before the principal is
            // set on the request.
            httpContextAccessor.HttpContext!.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal, authProperties).Wait();
            // The rest of this request (the first administrator's sample data) acts as the person signed in.
            httpContextAccessor.HttpContext.User = principal;
        }

        private void ReleaseLangCookie()
        {
            httpContextAccessor.HttpContext!.Response.Cookies.Delete(CookieRequestCultureProvider.DefaultCookieName);
        }

        /// <summary>
        /// The explicit interface member forwards to the static method below, so code without a
        /// service instance can parse the claim the same way.
        /// </summary>
        int? IAuthenticationService.ParsePersonIdFromClaimsPrincipal(ClaimsPrincipal claimsPrincipal)
        {
            return ParsePersonIdFromClaimsPrincipal(claimsPrincipal);
        }

        public static int? ParsePersonIdFromClaimsPrincipal(ClaimsPrincipal claimsPrincipal)
        {
            var value = claimsPrincipal?.FindFirst("MimerexPersonId")?.Value;
            // Returns null when the principal is null, the claim is missing or its value is not an
            // integer.
            return (int.TryParse(value, out int personId)) ? personId : (int?)null;
        }

        public IAuthenticationService.AuthenticationType? ParseAuthenticationTypeFromClaimsPrincipal(ClaimsPrincipal claimsPrincipal)
        {
            var res = claimsPrincipal?.FindFirst("MimerexLoginType")?.Value;
            // Returns null for a missing or empty claim and for a value that Enum.TryParse cannot
            // map to AuthenticationType.
            if (!string.IsNullOrEmpty(res) && Enum.TryParse(res, out IAuthenticationService.AuthenticationType type))
            {
                return type;
            }

            return null;
        }



        public ClaimsPrincipal CreatePrincipal(tPerson person, DateTime logonExpiration, IAuthenticationService.AuthenticationType authenticationType)
        {
            // Generate a unique session ID marker
            var sessionGuid = Guid.NewGuid();

            // The SessionGuid value here and TicketGUID in the row below come from the same GUID;
            // the session checks and the logout path rely on that link.
            var claims = new List<Claim>
            {
                new Claim("MimerexPersonId", person.iPersonId.ToString()),
                new Claim("SessionGuid", sessionGuid.ToString()),
                new Claim("MimerexLoginType", Enum.GetName(authenticationType)),
                new Claim("sub", $"MimerexPersonId: {person.iPersonId}")
            };

            // Giving the identity an authentication type makes IsAuthenticated true, which the
            // cookie handler needs in order to issue a sign-in cookie.
            var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
            var principal = new ClaimsPrincipal(identity);

            // Cookie lifetime in DB
            var session = new WebAppActiveSession
            {
                PersonId = person.iPersonId,
                ExpireDate = logonExpiration,
                TicketGUID = sessionGuid,
                ClientAddress = null
            };

            // Binding is decided at creation time. If RemoteIpAddress is unavailable,
            // ClientAddress stays null and the session is treated as unbound.
            if (DbProperty.WaSessionBoundToIp)
            {
                session.ClientAddress = httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
            }

            // The row is written before the caller issues the cookie, so every issued cookie has a
            // matching session record.
            webAppActiveSessionRepository.InsertNewSession(session);

            return principal;
        }

        public bool CheckPersonInteractiveLogin(tPerson person)
        {
            // Null, disabled, removed, guest, system and App persons are all refused; only a
            // person passing every test may log in interactively.
            return (person is not null)
                && !person.bPersonAccountDisabled
                && (person.dPersonRemoved == null)
                && !person.bPersonGuest
                && !person.bPersonSystem
                && !person.App;
        }


        public void FirstUserRegistration(string token)
        {
            // AllowRegistration is a countdown of remaining registrations and is lowered by one
            // after each success; for example, 1 allows one more registration, after which 0
            // blocks further ones.
            if (DbProperty.AllowRegistration <= 0)
              throw new Exception("User registration is not allowed");

            if (String.IsNullOrWhiteSpace(token))
              throw new Exception("Login token expected");

            // An invalid token throws here, before any database work starts.
            var principal = ValidateToken(token);

            string azureTenantId = AzureADHelper.GetTenantId();
            string displayName = principal.FindFirst(c => c.Type == "name")?.Value;
            string loginName = principal.FindFirst(c => c.Type == "preferred_username")?.Value; //login in Entra
            // The email comes from the first claim present in this order: the SOAP-schema email
            // claim, "email", "upn", and finally the login name.
            string email = principal.FindFirst(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")?.Value
                  ?? principal.FindFirst(c => c.Type == "email")?.Value
                  ?? principal.FindFirst(c => c.Type == "upn")?.Value
                  ?? loginName;
            string identityId = principal.FindFirst(c => c.Type == "http://schemas.microsoft.com/identity/claims/objectidentifier")?.Value
                  ?? principal.FindFirst(c => c.Type == "oid")?.Value;
            string userTenantId = principal.FindFirst(c => c.Type == "http://schemas.microsoft.com/identity/claims/tenantid")?.Value
                  ?? principal.FindFirst(c => c.Type == "tid")?.Value;

            int tenantId = 0;

            using (var scopeDetails = ConnectionScope.Get())
            {
            // All work up to CommitTransaction runs in one transaction on this scope; an exception
            // thrown in between skips the commit.
            scopeDetails.BeginTransaction();

            // Read before the person is created, so the result reflects the database as it was
            // before this registration.
            bool isEmpty = adminRegisterService.CheckForAdmin(); //database is empty 

            // When a tenant ID is configured, the token's tenant must equal it and a tenant row
            // for it must already exist. With no configured ID, every registration creates a new
            // tenant named "Default".
            if (!String.IsNullOrEmpty(azureTenantId)) //singletenant expected
            {
              if (userTenantId != azureTenantId)
                  throw new Exception($"User registration is allowed only for tenant {azureTenantId}. User is from tenant {userTenantId}.");

              tenantId = tenantRepository.GetByEntraId(azureTenantId)?.id ?? 0;
            }
            else //multitenant expected, but not a use case for Mimerex In-house solution
            {
              AzureAdTenant tenant = new AzureAdTenant { AzureTenantId = userTenantId, Name = "Default" };
              tenantId = tenantRepository.Create(tenant);
            }

            if (tenantId == 0)
               throw new Exception("User could not be registered because tenant was not found or could not be created.");


            int personId = API.Common.Person.Create(fullName: displayName, login: loginName, email: email, phone: null, personalNumber: null, azureAdObjectId: identityId, azureAdTenantId: tenantId);
            var adminRole = Role.GetSystemRole(RoleBehavior.BehaviorId.Administrator);
            var electronicServicesRole = Role.GetSystemRole(RoleBehavior.BehaviorId.RoleElectronicServices);

            int roleElectronicServiceProvider = 7;
            int roleAssetOperator = 8;

            // The person joins the two system roles looked up above plus the groups with the fixed
            // IDs 7 and 8.
            API.Common.Person.AddToGroup(personId, new List<int>() { adminRole.iRoleId, electronicServicesRole.iRoleId, roleElectronicServiceProvider, roleAssetOperator });
            adminRegisterService.AddSlasToAdmin(personId);


            Dictionary<KindCode, object> scimExtensionProperties = new Dictionary<KindCode, object>
            {
              { KindCode.Scim_UserEmails, email ?? string.Empty },
              { KindCode.Scim_UserIdExternal, loginName },
              { KindCode.Scim_UserId, displayName }
            };

            API.AM.Scim.CreateUser(loginName, identityId, email, tenantId, scimExtensionProperties, new Dictionary<int, object>());
            // Lowers the allowance checked at the start of this method.
            DbProperty.AllowRegistration = DbProperty.AllowRegistration - 1;

            // The audit properties are built after the decrement, so AllowRegistrationCounter
            // records the remaining count.
            List<KeyValuePair<string, string>> userProperties = new List<KeyValuePair<string, string>>(5)
                  {
                    new KeyValuePair<string, string>("Name", displayName),
                    new KeyValuePair<string, string>("Email", email),
                    new KeyValuePair<string, string>("Login", loginName),
                    new KeyValuePair<string, string>("ID", personId.ToString()),
                    new KeyValuePair<string, string>("AllowRegistrationCounter", DbProperty.AllowRegistration.ToString()),
                  };

            #region Insert SampleData

            //Insert SampleData only for administrator when new database is installed
            if (!isEmpty)
            {
              // Sample data is inserted only when CheckForAdmin returned false. Any failure is
              // logged and swallowed, so it never stops the registration or its commit.
              try
              {
                SampleData.InsertSampleData(personId);
              }
              catch (Exception ex)
              {
                TenantDiagnosticsLog.Get().Error(ex, "Exception thrown while creating sample data.");
              }
            }

            #endregion

          // The audit record is queued on the scope's notification list instead of being written
          // here.
          scopeDetails.Notification.Add(new DelayedNotification.Notification(() =>
          {
            AuditLog.LogAuditRecord(AuditLog.MessageType.RegisterNewUser, properties: userProperties);
          })); 

          scopeDetails.CommitTransaction();
        }

        // Runs after the scope has been disposed, so tenant data is reloaded on the next lookup.
        AzureADHelper.ClearCache();
      }

      private ClaimsPrincipal ValidateToken(string token)
      {
        // Builds fresh options through the named configurator for the OpenID Connect scheme, so
        // the token is checked with the same validation parameters as interactive sign-in.
        var options = new OpenIdConnectOptions();
        openIdOptionsConfigurator.Configure(OpenIdConnectDefaults.AuthenticationScheme, options);

        var handler = new JwtSecurityTokenHandler();

        // JwtSecurityTokenHandler.ValidateToken throws when validation fails, so this method
        // either returns a principal or throws.
        ClaimsPrincipal principal = handler.ValidateToken(
            token,
            options.TokenValidationParameters,
            out SecurityToken validatedToken); 

        return principal;
      }


    }
}
