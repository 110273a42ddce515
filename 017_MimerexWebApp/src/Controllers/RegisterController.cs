/*
 * Handles the anonymous registration form for an administrator account. The steps run in a fixed
 * order: ValidateAdmin, an optional CAPTCHA check, CreateAdmin, AddSlasToAdmin, then a password
 * sign-in with the new credentials. After a successful sign-in it adds a performance record, tries
 * to insert sample data, and redirects either to the first-login setup page or to the site root.
 * Each failure path shows UserRegistration.cshtml again with the submitted model.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Authentication.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers
{
    public class RegisterController : Mimerex.WebApp.Infrastructure.Controller
    {
        private IAuthenticationService authenticationService;

        private IAdminRegisterService adminRegisterService;

        private ILoginProtectionService loginProtectionService;

        public RegisterController(IAuthenticationService authenticationService, IAdminRegisterService adminRegisterService, ILoginProtectionService loginProtectionService)
            : base("", AppIds.SD)
        {
            this.authenticationService = authenticationService;
            this.adminRegisterService = adminRegisterService;
            this.loginProtectionService = loginProtectionService;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AllowAnonymous]
        public async Task<ActionResult> CreateAsync(UserRegistration model, CancellationToken cancellationToken)
        {
            // When the admin checks fail, FormRegistration is set before the form is shown again.
            if (!this.adminRegisterService.ValidateAdmin(ModelState, model.Username, model.Password, model.Password2))
            {
                model.FormRegistration = true;

                return View("~/Views/Account/UserRegistration.cshtml", model);
            }

            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch(); //Performance
            DateTime requestStarted = DateTime.UtcNow; //Performance
            stopWatch.Start();

            // ModelState can still be invalid after ValidateAdmin succeeds; that case skips
            // straight to the Password2 error at the end.
            if (ModelState.IsValid)
            {
                // The CAPTCHA is checked only when the model's LoginProtection asks for it, using
                // the "g-recaptcha-response" form field; a failed check returns before any account
                // is created.
                if (model.LoginProtection.UseCAPTCHA)
                {
                    var captchaResponse = Request.Form["g-recaptcha-response"];
                    bool captchaValid = await this.loginProtectionService.ValidateAsync(model.LoginProtection, captchaResponse, cancellationToken);

                    if (!captchaValid)
                    {
                        this.ModelState.AddModelError("", Localization.CAPTCHA);
                        return View("~/Views/Account/UserRegistration.cshtml", model);
                    }
                }

                // The account and its SLAs exist before the sign-in attempt, so a failed sign-in
                // below leaves them in place.
                int personId = this.adminRegisterService.CreateAdmin(model.Username, model.Password);
                this.adminRegisterService.AddSlasToAdmin(personId);

                int result = this.authenticationService.AuthenticateByPassword(model.Username, model.Password, false, true);

                // ProcessDelay is told whether sign-in succeeded; a result above 0 counts as
                // success.
                model.LoginProtection.ProcessDelay(result > 0);

                if (result > 0)
                {
                    Uri url = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetEncodedUrl(Request)); //Performance (host name)

                    stopWatch.Stop();
                    // Elapsed time is stored in seconds, so 1500 ms becomes 1.5; the record uses
                    // the OnUserFirstLogin operation type, the username as data, and the
                    // lowercased host name.
                    Mimerex.Global.Performance.Performance.Instance.Data.Add(new Mimerex.Global.Performance.Models.AppOperationRecord(Mimerex.Global.Performance.Performance.Instance.AppOperations.GetOperationByType(Mimerex.Global.Performance.Models.AppOperation.OperationType.OnUserFirstLogin), requestStarted, stopWatch.ElapsedMilliseconds / 1000F, 0, result, new Mimerex.Global.Performance.Models.AppOperationData[] { new Mimerex.Global.Performance.Models.AppOperationData("UserName", model.Username) }, url.DnsSafeHost.ToLower()));

                    // The person is looked up by login to get the iPersonId used for sample data.
                    var person = Mimerex.API.Common.Person.GetByLogin(model.Username);
                    try
                    {
                        SampleData.InsertSampleData(person.iPersonId);
                    }
                    catch(Exception e)
                    {
                        // A sample-data failure is logged and swallowed, so registration still
                        // goes on to redirect.
                        API.Internal.TenantDiagnosticsLog.Get().Error(e, "Exception thrown while creating sample data.");
                    }


                    // When the setup flag is on, the user goes to Person/OnUserFirstLogin in place
                    // of the site root.
                    if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup)
                        return RedirectToAction("OnUserFirstLogin", "Person");

                    return Redirect("~/");
                }
            }

            // Reached when ModelState is invalid or sign-in returned 0 or less; the generic error
            // is attached to Password2.
            ModelState.AddModelError("Password2", Localization.ErrorTryAgain);
            return View("~/Views/Account/UserRegistration.cshtml", model);
        }
    }
}
