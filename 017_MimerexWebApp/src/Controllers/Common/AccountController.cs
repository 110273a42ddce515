/*
 * Handles sign-in, sign-out and first-user registration, and also serves account and company
 * suggestion lists as JSON. Password logins check an optional CAPTCHA, then call
 * AuthenticateByPassword and the login-protection delay, and then either show a change-password
 * form or redirect. Windows integrated, mixed-mode and Microsoft Entra (OpenID Connect) logins end
 * in a cookie sign-in. When the originWA options are enabled, the Entra challenge carries a state
 * string from StateJwtFactory, and LoginWAAMCallback finishes the flow by redeeming a code through
 * WaamTokenRedeemer. Return URLs are checked by IsReturnUrlValid before redirecting, and
 * successful logins can be routed to first-login setup.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Global.Performance.Models;
using Mimerex.Global.Performance;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Auth.OriginWA;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Authentication.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc; 
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Common
{
	/// <summary>
	/// Controller for authentication.
	/// </summary>
	public class AccountController : Infrastructure.Controller
	{
		private readonly Service.Common.Interfaces.IAuthenticationService mAuthenticationService;
		private readonly IConfiguration mConfiguration;
		private readonly ICurrentPersonService mCurrentPersonService;
		private readonly IAdminRegisterService mAdminRegisterService;
		/// <summary>
		/// Used only when originWA is enabled: the factory builds the state for the Entra
		/// challenge, and the redeemer turns the callback code into a principal.
		/// </summary>
		private readonly StateJwtFactory mStateJwtFactory;
		private readonly WaamTokenRedeemer mWaamTokenRedeemer;
		private readonly OriginWAOptions originWAOptions;
		private readonly ILoginProtectionService mLoginProtectionService;

		public AccountController(
			Service.Common.Interfaces.IAuthenticationService authenticationService,
			IConfiguration configuration,
			ICurrentPersonService currentPersonService,
			IAdminRegisterService adminRegisterService,
			IOptions<OriginWAOptions> originWAOptions,
			StateJwtFactory stateJwtFactory,
			WaamTokenRedeemer waamTokenRedeemer,
			ILoginProtectionService loginProtectionService)
			: base("", AppIds.SD)
		{
			this.mAuthenticationService = authenticationService;
			this.mConfiguration = configuration;
			this.mCurrentPersonService = currentPersonService;
			this.mAdminRegisterService = adminRegisterService;
			this.mStateJwtFactory = stateJwtFactory;
			this.mWaamTokenRedeemer = waamTokenRedeemer;
			this.mLoginProtectionService = loginProtectionService;
			// Reads the options value once here, and every action of this instance uses this copy.
			this.originWAOptions = originWAOptions.Value;
		}

		public ActionResult Index()
		{
			return View();
		}

		/// <summary>
		/// Loads Login page.
		/// </summary>
		/// <param name="returnUrl"></param>
		/// <returns></returns>
		[AllowAnonymous]
		public ActionResult Login(string returnUrl)
		{
			ViewBag.ReturnUrl = returnUrl;
			ViewBag.HelpUrl = Help.GetUrl("ui/login");

			// Runs before either view is returned, so both the registration branch and the login
			// branch start without the previous authentication.
			PersonPrincipal.ClearAuthentication();

			// The first visitor gets the registration form instead of the login form when
			// registration is allowed and CheckForAdmin reports false. For example,
			// AllowRegistration 1 with no admin shows UserRegistration with FormRegistration set.
			if (DbProperty.AllowRegistration > 0 && !mAdminRegisterService.CheckForAdmin())
			{
				UserRegistration userReg = new UserRegistration();
				userReg.FormRegistration = true;
				return View(@"~/Views/Account/UserRegistration.cshtml", userReg);
			}
		
			LoginModel lm = new LoginModel();
			lm.showEntraLogin = mCurrentPersonService.ShowEntraLogin();

			return View(lm);
		}

		/// <summary>
		/// Process login with credentials model post method.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="returnUrl"></param>
		/// <returns></returns>
		[HttpPost]
		[AllowAnonymous]
		[ValidateAntiForgeryToken]
		[RequireMode("loginOnly")]
		public async Task<ActionResult> LoginAsync(LoginModel model, string returnUrl, CancellationToken cancellationToken)
		{
			// Measures the time from request start to successful authentication for the
			// PersonLogin performance record.
			var stopWatch = new System.Diagnostics.Stopwatch();
			var requestStarted = DateTime.UtcNow;
			stopWatch.Start();
			
			ViewBag.HelpUrl = Help.GetUrl("ui/login");

			// An invalid model, and any personId that is neither -1 nor positive, falls through to
			// the generic invalid-login error at the end.
			if (ModelState.IsValid)
			{
				// The CAPTCHA token is validated before the password check, so a failed CAPTCHA
				// never reaches AuthenticateByPassword.
				if (model.LoginProtection.UseCAPTCHA)
				{
					var response = Request.Form["g-recaptcha-response"];
					bool captchaResponse = await mLoginProtectionService.ValidateAsync(model.LoginProtection, response, cancellationToken);

					if (captchaResponse == false)
					{
						ModelState.AddModelError("", Localization.CAPTCHA);
						return View(model);
					}
				}

				int personId = mAuthenticationService.AuthenticateByPassword(model.Username, model.Password, model.InfiniteLogin, true);

				// Called after every checked attempt and before branching, so success and failure
				// both pass through the delay logic with their outcome.
				model.LoginProtection.ProcessDelay(personId > 0);

				// -1 means an expired password. The change-password form receives the username and
				// InfiniteLogin but not the password, so the user must type it again.
				if (personId == -1)
				{
					ModelState.AddModelError(string.Empty, Localization.PasswordExpired);
					ViewBag.ReturnUrl = returnUrl;
					var lcpm = new LoginChangePasswordModel()
					{
						Username = model.Username,
						InfiniteLogin = model.InfiniteLogin
					};
					return View("LoginChangePassword", lcpm);
				}
				else if (personId > 0)
				{
					var url = new Uri(Request.GetEncodedUrl());
					stopWatch.Stop();
					// Elapsed milliseconds become seconds (1500 ms gives 1.5), and the host is
					// lowercased.
					Performance.Instance.Data.Add(new AppOperationRecord(
							Performance.Instance.AppOperations.GetOperationByType(AppOperation.OperationType.PersonLogin),
							requestStarted,
							stopWatch.ElapsedMilliseconds / 1000f,
							0,
							personId,
							new[] { new AppOperationData("UserName", model.Username) },
							url.DnsSafeHost.ToLower()
						));
					// First-login setup takes precedence over the return URL and receives it to
					// pass on. An invalid or missing return URL falls back to setup or the site
					// root.
					if (IsReturnUrlValid(returnUrl))
					{
						if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup)
						{
							return RedirectToAction("OnUserFirstLogin", "Person", new { returnUrl });
						}

						return Redirect(returnUrl);
					}

					if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup)
					{
						return RedirectToAction("OnUserFirstLogin", "Person");
					}

					return Redirect("~/");
				}
			}

			ModelState.AddModelError(string.Empty, Localization.InvalidLoginPassword);
			return View(model);
		}

		public ActionResult RedirectByReturnUrl(string returnUrl)
		{
			// Any URL rejected by IsReturnUrlValid goes to the site root instead.
			if (IsReturnUrlValid(returnUrl))
			{
				return Redirect(returnUrl);
			}
			return Redirect("~/");
		}

		private bool IsReturnUrlValid(string returnUrl)
		{
			// IsLocalUrl returns false for null or empty input, which short-circuits before Length
			// is read. The extra checks require a single leading slash and more than one
			// character. For example, "/Home/Index" passes, while "/", "~/Home", "//host" and
			// "/\host" are rejected.
			return this.Url.IsLocalUrl(returnUrl) && returnUrl.Length > 1 && returnUrl.StartsWith("/")
					&& !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\");
		}
		

		/// <summary>
		/// Process login with change password post method.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="returnUrl"></param>
		/// <returns></returns>
		[HttpPost]
		[AllowAnonymous]
		[ValidateAntiForgeryToken]
		[RequireMode("changePassword")]
		public async Task<ActionResult> LoginAsync(LoginChangePasswordModel model, string returnUrl, CancellationToken cancellationToken)
		{
			ViewBag.HelpUrl = Help.GetUrl("ui/login");
			
			if (ModelState.IsValid)
			{
				if (model.LoginProtection.UseCAPTCHA)
				{
					var response = Request.Form["g-recaptcha-response"];
					bool captchaResponse = await mLoginProtectionService.ValidateAsync(model.LoginProtection, response, cancellationToken);

					if (captchaResponse == false)
					{
						ModelState.AddModelError("", Localization.CAPTCHA);
						return View("LoginChangePassword", model);
					}
				}

				// Authenticates with the current password before any new-password checks, so a
				// wrong current password ends at the generic error.
				int personId = mAuthenticationService.AuthenticateByPassword(model.Username, model.CurrentPassword, model.InfiniteLogin, false);

				model.LoginProtection.ProcessDelay(personId > 0);

				// The mismatch check runs after authentication, so the authentication just
				// established is cleared before the form is shown again.
				if (model.NewPassword != model.NewPasswordAgain)
				{
					PersonPrincipal.ClearAuthentication();
					ModelState.AddModelError("NewPasswordAgain", Localization.PasswordMismatch);
					return View("LoginChangePassword", model);
				}

				if (personId > 0)
				{
					// Null entries become empty strings, so validation and the change receive
					// non-null values. Two null entries pass the comparison above and are
					// validated as "".
					model.NewPassword = model.NewPassword ?? "";
					model.NewPasswordAgain = model.NewPasswordAgain ?? "";

					// Receives ModelState so its validation messages appear on the returned form.
					if (!PersonPrincipal.ValidateNewPassword(this.ModelState, personId, model.NewPassword))
					{
						PersonPrincipal.ClearAuthentication();
						return View("LoginChangePassword", model);
					}
					// Unlike the other login paths, a successful change redirects without the
					// first-login setup step.
					PersonPrincipal.ChangePassword(personId, model.NewPassword); //password change

					if (IsReturnUrlValid(returnUrl))
					{
						return Redirect(returnUrl);
					}
					return Redirect("~/");
				}
			}

			ModelState.AddModelError(string.Empty, Localization.InvalidLoginPassword);
			return View("LoginChangePassword", model);
		}

		/// <summary>
		/// Login with integrated Windows authentication
		/// </summary>
		/// <returns></returns>
		[Authorize(AuthenticationSchemes = Microsoft.AspNetCore.Authentication.Negotiate.NegotiateDefaults.AuthenticationScheme)]
		public async Task<ActionResult> LoginIntegrated(string returnUrl)
		{
			var stopWatch = new System.Diagnostics.Stopwatch();
			var requestStarted = DateTime.UtcNow;
			stopWatch.Start();

			// The Negotiate scheme is required by the attribute, but an unauthenticated user is
			// still answered with Forbid.
			if (!HttpContext.User.Identity.IsAuthenticated)
			{
				return Forbid();
			}

			// The cookie is persistent for a fixed day, unlike the WAAM callback, which uses
			// AutoLogoutMinutes.
			var authProperties = new AuthenticationProperties
			{
				IsPersistent = true,
				ExpiresUtc = DateTimeOffset.UtcNow.AddDays(1)
			};

			// Copies the Windows principal into the cookie scheme, so later requests can
			// authenticate from the cookie.
			await HttpContext.SignInAsync(
				CookieAuthenticationDefaults.AuthenticationScheme,
				HttpContext.User,
				authProperties);

			var url = new Uri(Request.GetEncodedUrl());
			var personId = mAuthenticationService.ParsePersonIdFromClaimsPrincipal(HttpContext.User);
			stopWatch.Stop();
			// A principal without a parsable person id skips the performance record, but the
			// redirect below still happens.
			if (personId != null)
			{
				Performance.Instance.Data.Add(new AppOperationRecord(
					Performance.Instance.AppOperations.GetOperationByType(AppOperation.OperationType.IntegratedWindowsAuthLogin),
					requestStarted,
					stopWatch.ElapsedMilliseconds / 1000f,
					0,
					(int)personId,
					new[] { new AppOperationData("UserName", PersonPrincipal.CurrentPerson.sPersonLogin) },
					url.DnsSafeHost.ToLower()
				));
			}
			if (IsReturnUrlValid(returnUrl))
			{
				if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup)
				{
					return RedirectToAction("OnUserFirstLogin", "Person", new { returnUrl });
				}

				return Redirect(returnUrl);
			}
			if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup)
			{
				return RedirectToAction("OnUserFirstLogin", "Person");
			}

			return Redirect("~/");
		}

		[AllowAnonymous]
		public ActionResult MixedModeLogin()
		{
			// With no remote address, null is passed to the range check.
			string ip = HttpContext.Connection.RemoteIpAddress?.ToString();

			if (Infrastructure.Person.IntegratedIpRangeContains(ip))
			{
				// The configured redirect target falls back to LoginIntegrated when it is blank.
				var target = mConfiguration.GetValue<string>("MixedModeIntegratedRedirect");

				if (string.IsNullOrWhiteSpace(target))
				{
					target = "~/Account/LoginIntegrated";
				}

				if (Request.Query.ContainsKey("ReturnUrl"))
				{
					// ReturnUrl is only URL-encoded and forwarded here; it is checked by the
					// action it reaches. For example, "/a?b=1" becomes "%2fa%3fb%3d1".
					return Redirect($"{target}?ReturnUrl={System.Web.HttpUtility.UrlEncode(Request.Query["ReturnUrl"])}");
				}

				return Redirect(target);
			}

			if (Request.Query.ContainsKey("ReturnUrl"))
			{
				return Redirect($"~/Account/Login?ReturnUrl={System.Web.HttpUtility.UrlEncode(Request.Query["ReturnUrl"])}");
			}

			return Redirect("~/Account/Login");
		}

		[AllowAnonymous]
		public async Task<ActionResult> LoginMicrosoft(string tenantId, string returnUrl = "~/", bool retry = false)
		{
			//returnUrl is url to be returned after authorization
			//returnUrl from login form could be weird, so lets sanitize/normalize it
			// 1) must be well-formed URI
			// 2) must be local relative url, so in case redirect attack is attempted, it would fail as external redirect
			if (!Uri.TryCreate(returnUrl, UriKind.Relative, out Uri _) || !Url.IsLocalUrl(returnUrl))
			{
				returnUrl = "~/";
			}

			//props are something like cookie that holds extra data, in our case only returnUrl that will be returned after authorization
			var authProperties = new AuthenticationProperties
			{
				RedirectUri = returnUrl
			};

			// The requested tenant is used only if it matches a configured tenant. Otherwise a
			// single configured tenant with a non-empty id is used; otherwise no tenant is set.
			// For example, two tenants and an unknown id give null.
			List<AzureAdTenant> azureAdTenants = MSEntraTenant.GetAll().ToList();

			string loginTenantId = azureAdTenants.Any(t => t.AzureTenantId == tenantId) ? tenantId :
				(azureAdTenants.Count == 1 && !string.IsNullOrEmpty(azureAdTenants[0].AzureTenantId) ) ? azureAdTenants[0].AzureTenantId : null;

			if (originWAOptions.IsEnabled)
			{
				string originId = originWAOptions.ResolveOriginIdentifier(Request.Host.Host);
				// Builds an absolute URL for LoginWAAMCallback from the current scheme and host,
				// which is placed into the state for the WAAM side to return to.
				string callback = Url.Action(
					nameof(LoginWAAMCallback),
					"Account",
					null,
					Request.Scheme,
					Request.Host.Value);

				string state = await mStateJwtFactory.CreateAsync(
					returnUrl,
					callback,
					originId, 
					loginTenantId);

				authProperties.Items["waam_state"] = state;

				// callback uri to our own waam redirect
				authProperties.Items["waam_callback_uri"] =
					originWAOptions.WaamBaseUrl.TrimEnd('/') + "/Auth/EntraCallback";
			}

			bool isAuthenticated = HttpContext.User?.Identity?.IsAuthenticated ?? false;

			// retry forces a new challenge even for a signed-in user, and the cookie sign-out
			// first drops the existing session.
			if (retry || !isAuthenticated)
			{
				await HttpContext.SignOutAsync("Cookies");

				if (!String.IsNullOrEmpty(loginTenantId))
				{
					authProperties.Items["tenantId"] = loginTenantId;
				}
				return Challenge(authProperties, "OpenIdConnect");
			}
			else
			{
				// For an already signed-in user, a tenantId that differs from the person's own
				// tenant triggers a challenge with that raw tenantId. Any other case redirects to
				// the sanitized returnUrl.
				if (!string.IsNullOrEmpty(tenantId))
				{
					tPerson personToLogin = mCurrentPersonService.GetCurrentPerson();
					if (personToLogin.AzureAdTenantId != null)
					{
						AzureAdTenant at = MSEntraTenant.GetById(personToLogin.AzureAdTenantId.Value);
						if (at.AzureTenantId != tenantId)
						{
							authProperties.Items["tenantId"] = tenantId;
							return Challenge(authProperties, "OpenIdConnect");
						}
					}
				}
				return Redirect(returnUrl);
			}
		}

		private AdminConsentModel GetAdminConsentModel()
		{
			// Returns null unless admin_consent equals "True", ignoring case, so ordinary visits
			// to the endpoint are not treated as consent replies.
			if (!StringComparer.OrdinalIgnoreCase.Equals(bool.TrueString, Request.Query["admin_consent"]))
			{
				return null;
			}

			string error = Request.Query["error"];
			string rawState = Request.Query["state"];
			int tenantId = 0;
			string feature = string.Empty;

			if (!string.IsNullOrEmpty(rawState))
			{
				// State is expected as "tenantId:feature". For example, "12:mail" gives TenantId
				// 12 and Feature "mail". Any other shape keeps 0 and "", and a non-numeric first
				// part leaves TenantId 0 but still sets Feature.
				string[] stateParts = rawState.Split(':');
				if (stateParts.Length == 2)
				{
					int.TryParse(stateParts[0], out tenantId);
					feature = stateParts[1];
				}
			}

			// Consent counts as granted exactly when the error query parameter is absent or empty.
			AdminConsentModel model = new()
			{
				TenantId = tenantId,
				Feature = feature,
				Granted = string.IsNullOrEmpty(error),
				Error = error,
				ErrorDescription = Request.Query["error_description"]
			};

			return model;
		}

		public ActionResult LoginMicrosoftEndpoint()
		{
			var consentModel = GetAdminConsentModel();

			if (consentModel != null)
			{
				return View(
					consentModel.Granted ? "AdminConsentOK" : "AdminConsentError",
					consentModel
				);
			}

			// Requests that are not consent replies go to the site root.
			return Redirect("~/");
		}

		[AllowAnonymous]
		[HttpPost]
		[Route("Account/Register")]
		public async Task<ActionResult> UserRegister()
		{
			StringValues loginToken;

			var form = await Request.ReadFormAsync();
			// The posted id_token is carried into the registration form as LoginToken for the
			// later UserRegisterProcess post.
			loginToken = form["id_token"];
			
			return View("UserRegistration", new UserRegistration() { LoginToken = loginToken });
		}

		[HttpGet]
		[Route("Account/Register")]
		[AllowAnonymous]
		public ActionResult Register()
		{
			// Redirects home only when registration is off and an admin exists. Without an admin,
			// the form is shown even when registration is off.
			if (DbProperty.AllowRegistration <= 0 && mAdminRegisterService.CheckForAdmin())
			{
				return Redirect("~/");
			}

			// With SaaS_HideSettings set, registration goes through the Microsoft login instead of
			// this form.
			if (DbProperty.SaaS_HideSettings)
			{
				return Redirect("~/Account/LoginMicrosoft");
			}

			UserRegistration userReg = new UserRegistration();
			userReg.FormRegistration = true;
			return View(@"~/Views/Account/UserRegistration.cshtml", userReg);
		}

		[AllowAnonymous]
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult UserRegisterProcess(UserRegistration model)
		{
			// Registers with the token from the form. Afterwards, the user is sent to the
			// Microsoft login while registration is allowed, and to the site root otherwise.
			mAuthenticationService.FirstUserRegistration(model.LoginToken);

			if (DbProperty.AllowRegistration > 0)
			{
				return Redirect("~/Account/LoginMicrosoft");
			}
			return Redirect("~/");
		}

		public async Task<ActionResult> Logout()
		{
			// Collected before the cache is cleared and the session ends, so the audit record
			// names the person logging out.
			List<KeyValuePair<string, string>> auditProperties = new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Person Id", PersonPrincipal.CurrentPersonId.ToString()),
				new KeyValuePair<string, string>("Person", PersonPrincipal.CurrentPerson.sPerson),
			};

			// Drops both the rights cache and the cached person entry for this id, so a later
			// login loads fresh data.
			ClearUserCache(PersonPrincipal.CurrentPersonId);

			await mAuthenticationService.DeauthenticateAsync();

			var url = mConfiguration.GetValue<string>("RedirectUrlAfterLogout");

			AuditLog.LogAuditRecord(AuditLog.MessageType.Logout, auditProperties, true);

			// A configured RedirectUrlAfterLogout wins. Otherwise an enabled originWA goes to the
			// Microsoft common logout endpoint, and anything else returns to Login.
			if (!string.IsNullOrEmpty(url))
			{
				return Redirect(url);
			} 
			else
			{
				if (originWAOptions.IsEnabled)
				{
					return Redirect("https://login.microsoftonline.com/common/oauth2/v2.0/logout");
				} else
				{
					return RedirectToAction("Login");
				}
			}
		}

		[AllowAnonymous]
		public ActionResult TenantSelect([FromQuery] string filter, [FromQuery] string ReturnUrl)
		{
			TenantSelectModel model = new TenantSelectModel();
			model.ReturnUrl = ReturnUrl;
			// A filter such as "3,5" limits the list to tenants with id 3 or 5 and shows the
			// new-login option. Without a filter, all tenants are listed and that option is
			// hidden.
			if (!string.IsNullOrEmpty(filter))
			{
				var filterList = filter.ToIntList(',').ToHashSet();
				model.Tenants = MSEntraTenant.GetAll().Where(t => filterList.Contains(t.id));
				model.ShowNewLogin = true;
			}
			else
			{
				model.Tenants = MSEntraTenant.GetAll();
				model.ShowNewLogin = false;
			}
			
			return View("TenantSelect", model);
		}

		[HttpPost]
		[AllowAnonymous]
		[IgnoreAntiforgeryToken]
		public async Task<ActionResult> LoginWAAMCallback(string code)
		{
			// With originWA disabled, the callback does nothing but return to Login.
			if (!originWAOptions.IsEnabled)
			{
				return RedirectToAction(nameof(Login));
			}

			if (string.IsNullOrWhiteSpace(code))
			{
				ModelState.AddModelError(string.Empty, Localization.InvalidLoginPassword);
				return RedirectToAction(nameof(Login));
			}

			string originId = originWAOptions.ResolveOriginIdentifier(Request.Host.Host);

			// A non-null tokenToRegistration takes precedence over the principal and shows the
			// registration form with that token.
			var (principal, returnUrl, tokenToRegistration) = await mWaamTokenRedeemer.RedeemAsync(
				code,
				originId,
				HttpContext.RequestAborted);

			if (tokenToRegistration != null)
			{
				return View("~/Views/Account/UserRegistration.cshtml", new UserRegistration() { LoginToken = tokenToRegistration });
			}

			if (principal == null)
			{
				ModelState.AddModelError(string.Empty, Localization.InvalidLoginPassword);
				return RedirectToAction(nameof(Login));
			}

			// re-create cookies
			TimeSpan cookieLifeTime = DbProperty.AutoLogoutMinutes > 0 && DbProperty.AutoLogoutMinutes < 60 * 24 * 365 * 10 + 1 ?
				TimeSpan.FromMinutes(DbProperty.AutoLogoutMinutes) : TimeSpan.FromDays(1); //max 10 years

			await HttpContext.SignInAsync(
				CookieAuthenticationDefaults.AuthenticationScheme,
				principal,
				new AuthenticationProperties
				{
					IsPersistent = true,
					IssuedUtc = DateTimeOffset.UtcNow,
					ExpiresUtc = DateTimeOffset.UtcNow.Add(cookieLifeTime)
				});

			// Redirects the same way as the other login paths, with first-login setup before the
			// return URL and the site root last.
			if (!string.IsNullOrWhiteSpace(returnUrl) && IsReturnUrlValid(returnUrl))
			{
				if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup)
				{
					return RedirectToAction("OnUserFirstLogin", "Person", new { returnUrl });
				}

				return Redirect(returnUrl);
			}

			if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup)
			{
				return RedirectToAction("OnUserFirstLogin", "Person");
			}

			return Redirect("~/");
		}

		private static void ClearUserCache(int personId)
		{
			tPerson.ClearUserRightsCache(personId);
			CacheUtil.RemoveItem(Service.Common.CurrentPersonService.GetCacheIdForPerson(personId));
		}

		[HttpPost]
		public JsonResult Suggest(SuggestQueryModel model)
		{
			// Adds performance headers before either branch runs, so they are set even when an
			// unknown type ends in an exception.
			PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, Array.Empty<Global.Performance.Models.AppOperationData>(), this);

			if (model.Type == "suggestion")
			{
				// Returns at most the first 50 matches, read dynamically through iAccountId and
				// sAccount.
				var query = tAccount.Suggest(model.Query);
				List<SuggestAccountModel> returnData = new List<SuggestAccountModel>();
				foreach (dynamic item in query.Take(50))
				{
					returnData.Add(new SuggestAccountModel(item.iAccountId, item.sAccount));
				}

				return Json(returnData);
			}
			else if (model.Type == "value")
			{
				List<SuggestAccountModel> response = new List<SuggestAccountModel>();
				if (!string.IsNullOrEmpty(model.Query))
				{
					// Query holds ids split on the first Delimiter character. For example, "4;9"
					// with ";" looks up 4 and 9 and skips nulls. A non-numeric item makes
					// int.Parse throw, and an empty Delimiter throws when indexed.
					string[] items = model.Query.Split(model.Delimiter[0]);
					foreach (var item in items)
					{
						dynamic account = tAccount.SuggestSpecific(int.Parse(item));
						if (account != null)
						{
							response.Add(new SuggestAccountModel(account.iAccountId, account.sAccount));
						}
					}
				}
				return Json(response);
			}

			// Any type other than "suggestion" or "value" is answered with a BadRequest exception.
			throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
		}

		[HttpPost]
		public JsonResult SuggestNames(SuggestQueryModel model)
		{
			PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, Array.Empty<Global.Performance.Models.AppOperationData>(), this);

			if (model.Type == "suggestion")
			{
				var query = tAccount.Suggest(model.Query);
				List<SuggestAccountModel> returnData = new List<SuggestAccountModel>();
				foreach (dynamic item in query.Take(50))
				{
					returnData.Add(new SuggestAccountModel(item.iAccountId, item.sAccount));
				}

				return Json(returnData);
			}
			else if (model.Type == "value")
			{
				List<SuggestAccountModel> response = new List<SuggestAccountModel>();
				if (!string.IsNullOrEmpty(model.Query))
				{
					// Unlike Suggest, the "value" branch does no lookup and echoes the query text
					// as one result with id 0.
					response.Add(new SuggestAccountModel(0, model.Query, false, SuggestionRowType.Result));
				}
				return Json(response);
			}

			throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
		}

		[HttpPost]
		public JsonResult SuggestAmCompany(SuggestQueryModel model)
		{
			// Creates the company service directly on each call and adds no performance headers,
			// unlike the two account suggestion actions.
			ICompanyService mCompanyService = new Service.AM.CompanyService();
			if (model.Type == "suggestion")
			{
				var query = mCompanyService.SuggestCompany(model.Query);
				List<SuggestAccountModel> returnData = new List<SuggestAccountModel>();
				foreach (dynamic item in query.Take(50))
				{
					returnData.Add(new SuggestAccountModel(item.id, item.Name));
				}

				return Json(returnData);
			}
			else if (model.Type == "value")
			{
				List<SuggestAccountModel> response = new List<SuggestAccountModel>();
				if (!string.IsNullOrEmpty(model.Query))
				{
					int compId;
					// Only a single numeric id is looked up, so a non-numeric query or an unknown
					// id gives an empty list.
					if (int.TryParse(model.Query, out compId))
					{
						var comp = mCompanyService.GetById(compId);
						if (comp is not null)
						{
							response.Add(new SuggestAccountModel(comp.intCompanyId, comp.txtName, false, SuggestionRowType.Result));
						}
					}
				}
				return Json(response);
			}

			throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
		}

	}
}
