/*
 * Serves the license administration pages: license details, entering and validating an activation
 * key, sending a license change request to the configured AddinWeb service, and recounting solvers
 * and requesters. The class admits Administrator and SettingsManager, but every key and
 * change-request action narrows this to Administrator. The LicenseChange_Sent property ties the
 * flows together: it is set after a change request succeeds, shown on the request page, and
 * cleared once a new key is saved.
 */
using Mimerex.API.Common.Repository;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.License;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.ViewModels.Admin.License.LicenseChange;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading.Tasks;

namespace WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator,SettingsManager")]
    public class LicenseController : Mimerex.WebApp.Infrastructure.Controller
    {
        private readonly ICheckSettingsService checkSettingsService;

        private readonly IConfiguration _configuration;
        private readonly ILogger<LicenseController> _logger;
        private readonly IPropertyRepository propertyRepository;

        public LicenseController(ICheckSettingsService checkSettingsService, IConfiguration configuration, ILogger<LicenseController> logger, IPropertyRepository propertyRepository)
            : base("license", AppIds.Admin)
        {
            this.checkSettingsService = checkSettingsService;
            _configuration = configuration;
            _logger = logger;
            this.propertyRepository = propertyRepository;
        }

        public ActionResult Index()
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.LicenseIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/licenses");
            // Null-conditional calls leave the bar text null if no version can be read.
            ViewBag.NavigationBarText = Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToDisplayString();
            var licenseDetail = checkSettingsService.GetLicenseDetail();
            return View(licenseDetail);
        }

        [AccessAuthorize(Roles = "Administrator")]
        public ActionResult EnterKey()
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/licenses/activation");

            var model = new LicenseEnterKeyModel();
            return View(model);
        }

        [AccessAuthorize(Roles = "Administrator")]
        public ActionResult LicenseChange()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/licenses/request");
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitSend);

            var model = new LicenseChangeViewModel
            {
                LastRequestSent = propertyRepository.LicenseChange_Sent.Value,
                isSaasKey = ActivationHelper.Key.isSaasKey()
            };
            return View("~/Views/Admin/License/LicenseChange.cshtml", model);
        }

        [AccessAuthorize(Roles = "Administrator")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> LicenseChange(string comment, string organization)
        {
            try
            {
                var addinWebUrl = propertyRepository.AddinWebUrl.Value;
                if (!string.IsNullOrEmpty(addinWebUrl))
                {
                    try
                    {
                        using var client = new HttpClient();
                        var request = new
                        {
                            organizationKey = string.IsNullOrEmpty(organization) ? ActivationHelper.Key.Organization : organization,
                            email = PersonPrincipal.CurrentPerson.sPersonEmail,
                            comment = comment ?? string.Empty
                        };
                        // Trailing slashes are trimmed so the base URL joins "/api/ticket" with a
                        // single slash.
                        var response = await client.PostAsJsonAsync(addinWebUrl.TrimEnd('/') + "/api/ticket", request);
                        // A non-success status is turned into an exception so that it takes the
                        // same path as network failures and returns the localized unavailable
                        // message.
                        if (!response.IsSuccessStatusCode)
                            throw new HttpRequestException($"HTTP {(int)response.StatusCode}");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "LicenseChange: request to AddinWeb failed.");
                        return Json(new
                        {
                            success = false,
                            errorMessage = Localization.RequestLicenseChange_ServiceUnavailable
                        });
                    }
                    // Reached only after a successful post; the time is stored in server local
                    // time.
                    propertyRepository.LicenseChange_Sent.Value = DateTime.Now;
                }
                return Json(new
                {
                    success = true
                });
            }
            catch (Exception ex)
            {
                // Failures outside the HTTP call, such as reading the URL setting, return the raw
                // exception message instead.
                _logger.LogError(ex, "LicenseChange: unexpected error.");
                return Json(new
                {
                    success = false,
                    errorMessage = ex.Message
                });
            }
        }

        [AccessAuthorize(Roles = "Administrator")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EnterKey(LicenseEnterKeyModel model)
        {
            // An empty key redisplays the form with a field error.
            if (string.IsNullOrEmpty(model.ActivationKey))
            {
                ModelState.AddModelError("ActivationKey", Localization.FillInThisField);
                return View(model);
            }

            model.ParseKey();
            // Invalid keys, and keys not newer than the current one, redirect without saving
            // unless OverwriteNewerKey is true; a null OverwriteNewerKey counts as false.
            if (!model.IsKeyValid || (!model.IsKeyNewerThanCurrent && !model.OverwriteNewerKey.GetValueOrDefault()))
            {
                return RedirectToAction(nameof(LicenseController.Index), "License");
            }

            // The sent-request timestamp is cleared only when SaveKey reports success.
            if (model.SaveKey())
            {
                // If the key is saved, remove the record of sent request
                propertyRepository.LicenseChange_Sent.Value = null;
            }
            // The cached key is refreshed whether or not the save succeeded.
            ActivationHelper.RefreshCachedKey();
            return RedirectToAction(nameof(LicenseController.Index), "License");
        }

        /// <summary>
        /// Parses the key without saving it and returns its validity and expiry flags as JSON.
        /// </summary>
        [AccessAuthorize(Roles = "Administrator")]
        public JsonResult ValidateKey(string ActivationKey)
        {
            var model = new LicenseEnterKeyModel { ActivationKey = ActivationKey };
            model.ParseKey();
            return Json(new
            {
                isKeyValid = model.IsKeyValid,
                isKeyNewerThanCurrent = model.IsKeyNewerThanCurrent,
                isKeyExpiredPartialy = model.IsKeyExpiredPartialy,
                isKeyExpiredCompletely = model.IsKeyExpiredCompletely,
                expiredModules = model.ExpiredModules
            });
        }

        /// <summary>
        /// Has no narrower role attribute, so SettingsManager can call it too; the JSON 1 is a
        /// fixed acknowledgement.
        /// </summary>
        public JsonResult RecalculateLicensesCount()
        {
            Mimerex.API.SD.Section.RecountSolversAndRequesters();
            return Json(1);
        }

    }
}
