/*
 * Serves the administration settings pages: each section has a GET action that builds a model for
 * a view or partial view, and a POST action that validates the submitted values, saves them and
 * redirects to the settings index. On failure the POST sets the same view extras again and shows
 * the form with its errors. Most sections load and save through static Get/Save methods on their
 * models, while themes, advanced properties, email subscriptions, connection probes and the chat
 * and embedding model pages go through injected services. The status probes share one helper that
 * falls back to the stored URL and turns errors into JSON. The intelligence pages work from the
 * embedding models' status values: at most one enabled model and one model being reindexed are
 * read from the list to fill the form, count the embeddings and control recalculation.
 */
using Mimerex.API;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.Settings;
using Mimerex.WebApp.Models.CheckSettings;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.Settings;
using Mimerex.WebApp.ViewModels.Admin.Settings.Intelligence;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.Common.Helpers.StringConstants;

namespace Mimerex.WebApp.Controllers.Admin {
    /// <summary>
    /// The class-level rule admits only administrators; actions marked with OverrideAuthorization
    /// carry their own AccessAuthorize, which may admit more roles or require other modules.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class SettingsController : Infrastructure.Controller {

        private readonly ICustomThemeService _customThemeService;
        private readonly IPropertyRepository _propertyRepository;
        private readonly IDbPropertyService _dbPropertyService;
        private readonly IConfiguration _configuration;
        private readonly IDbMaintenanceRepository _dbMaintenanceRepository;
        private readonly ILocaleService _localeService;
        private readonly IEmailSubscriptionsService _emailSubscriptionsService;
        private readonly IAzureAISearchService _azureAISearchService;
        private readonly IChatModelService _chatModelService;
        private readonly IEmbeddingModelService _embeddingModelService;
        private readonly IAssistantClientService _assistantClientService;
        /// <summary>
        /// Runs the connection probes behind the RestApi, Caws and WebApp status endpoints.
        /// </summary>
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Builds the command-bar setup that most pages put into ViewBag.Navigation before
        /// rendering.
        /// </summary>
        private readonly ICommandsWrapperService _commandsWrapperService;

        /// <summary>
        /// All collaborators come from dependency injection; the base controller gets the
        /// "settings" name and the admin app id.
        /// </summary>
        public SettingsController(
            ICustomThemeService customThemeService,
            IPropertyRepository propertyRepository,
            IDbPropertyService dbPropertyService,
            IConfiguration configuration,
            IDbMaintenanceRepository dbMaintenanceRepository,
            ILocaleService localeService,
            IEmailSubscriptionsService emailSubscriptionsService,
            IAzureAISearchService azureAISearchService,
            IChatModelService chatModelService,
            IEmbeddingModelService embeddingModelService,
            IAssistantClientService assistantClientService,
            ISettingsService settingsService,
            ICommandsWrapperService commandsWrapperService
            ) : base("settings", AppIds.Admin) {
            _customThemeService = customThemeService;
            _propertyRepository = propertyRepository;
            _dbPropertyService = dbPropertyService;
            _configuration = configuration;
            _dbMaintenanceRepository = dbMaintenanceRepository;
            _localeService = localeService;
            _emailSubscriptionsService = emailSubscriptionsService;
            _azureAISearchService = azureAISearchService;
            _chatModelService = chatModelService;
            _embeddingModelService = embeddingModelService;
            _assistantClientService = assistantClientService;
            _settingsService = settingsService;
            _commandsWrapperService = commandsWrapperService;
        }

        #region actions

        #region index

        /// <summary>
        /// Landing page for the settings sections; SettingsManager may also open it, and the
        /// command bar is hidden here.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult Index() {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings");
            ViewBag.ShowCommandsBar = false;

            AdminSettingsSitesModel sites = new AdminSettingsSitesModel();

            return View(sites);
        }

        #endregion

        #region messages

        /// <summary>
        /// The form is filled from stored values through the model's static Get.
        /// </summary>
        public ActionResult SendingMessages() {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/messaging");

            SettingsSendingMessagesModel model = SettingsSendingMessagesModel.Get();
            return View(model);
        }

        /// <summary>
        /// Each SMTP and OAuth text field is capped at 255 characters; a null field passes because
        /// the null-conditional length comparison is false.
        /// </summary>
        [HttpPost]
        public ActionResult SendingMessages(SettingsSendingMessagesModel model) {
            if (model.Smtp.sSmtpLogin?.Length > 255) { ModelState.AddModelError(nameof(model.Smtp.sSmtpLogin), string.Format(Localization.StringMaxLength, string.Empty, 255)); }

            if (model.Smtp.sSmtpAddress?.Length > 255) { ModelState.AddModelError(nameof(model.Smtp.sSmtpAddress), string.Format(Localization.StringMaxLength, string.Empty, 255)); }

            if (model.Smtp.ClientId?.Length > 255) { ModelState.AddModelError(nameof(model.Smtp.ClientId), string.Format(Localization.StringMaxLength, string.Empty, 255)); }

            if (model.Smtp.TenantId?.Length > 255) { ModelState.AddModelError(nameof(model.Smtp.TenantId), string.Format(Localization.StringMaxLength, string.Empty, 255)); }

            if (model.Smtp.ClientSecret?.Length > 255) { ModelState.AddModelError(nameof(model.Smtp.ClientSecret), string.Format(Localization.StringMaxLength, string.Empty, 255)); }

            if (model.OAuthEmail?.Length > 255) { ModelState.AddModelError(nameof(model.OAuthEmail), string.Format(Localization.StringMaxLength, string.Empty, 255)); }

            if (model.StandardSenderAddress?.Length > 255) { ModelState.AddModelError(nameof(model.StandardSenderAddress), string.Format(Localization.StringMaxLength, string.Empty, 255)); }

            // The permission check runs only when every length check passed, the new Exchange
            // Online method is chosen and all four credential values (mailbox, client id, tenant
            // id and secret) are present, so the remote call is never made with partial input.
            if (ModelState.IsValid && model.Smtp.SendEmailMethodTypeId == API.Common.Model.SendEmailMethodTypes.ExchangeOnlineNew && !string.IsNullOrWhiteSpace(model.OAuthEmail) && !string.IsNullOrWhiteSpace(model.Smtp.ClientId) && !string.IsNullOrWhiteSpace(model.Smtp.TenantId) && !string.IsNullOrWhiteSpace(model.Smtp.ClientSecret)) {
                string applicationId = model.Smtp.ClientId;
                string tenantId = model.Smtp.TenantId;
                string clientSecret = model.Smtp.ClientSecret;
                // Asks whether the app registration has been granted the mail-send permission; if
                // not, a model-level error names the permission and the client id.
                if (!ApplicationToken.HasApplicationPermissions(applicationId, tenantId, clientSecret, [ThirdParty.Microsoft.EntraId.Permissions.Mail_Send])) {
                    ModelState.AddModelError(string.Empty, string.Format(Localization.GraphApiPermissionsNotGranted, ThirdParty.Microsoft.EntraId.Permissions.Mail_Send, model.Smtp.ClientId));
                }
            }

            // Navigation is set before the valid/invalid branch because the redisplayed form needs
            // it too.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            if (ModelState.IsValid) {
                SettingsSendingMessagesModel.Save(model);
                return RedirectToAction("Index", "Settings");
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/messaging");

            return View(model);
        }

        #endregion

        #region webapp

        /// <summary>
        /// SettingsManager may also edit the web app settings.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult WebApp() {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/webapp");
            return View(SettingsWebAppModel.Get());
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        [HttpPost]
        public ActionResult WebApp(SettingsWebAppModel model, IFormFile file_logo, IFormFile file_background) {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            if (ModelState.IsValid) {
                // Only the background upload is checked against the size limit, multiplied by 1024
                // before comparing with IFormFile.Length in bytes; a limit of 500 allows 512000
                // bytes, and a missing file counts as length 0. A too-big file gets a JSON message
                // instead of a view.
                if ((file_background?.Length ?? 0) > GetMaxFileSize() * 1024) {
                    return Json(new { message = Localization.AttachmentIsTooBig });
                }
                // Both uploads go to the model's Save together with the form values; either file
                // may be null.
                SettingsWebAppModel.Save(model, file_logo, file_background);
                return RedirectToAction("Index", "Settings");
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/webapp");
            return View(model);
        }

        #endregion

        #region webservices

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult WebServices() {
            // The model reads its values from the application configuration.
            SettingsWebServicesModel model = new SettingsWebServicesModel(_configuration);
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/web-services");
            return View(model);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        [HttpPost]
        public async Task<ActionResult> WebServices(SettingsWebServicesModel model, CancellationToken cancellationToken) {
            // Links the action token with the request-aborted token so that the remote check stops
            // when either is cancelled.
            var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            // IsValidUrl accepts an empty value, so leaving a URL field blank is not an error.
            if (!IsValidUrl(model.CustomAppsServiceUrl)) {
                ModelState.AddModelError(nameof(model.CustomAppsServiceUrl), Localization.InvalidUrl);
            }

            if (!IsValidUrl(model.RestApiUrl)) {
                ModelState.AddModelError(nameof(model.RestApiUrl), Localization.InvalidUrl);
            }

            // The OCR and document-intelligence sections are checked only when present in the
            // post; a failing check puts the error on the matching summary field.
            if (model.OCR != null && !model.OCR.CheckEndSave(_configuration)) {
                ModelState.AddModelError(nameof(model.AzureComputerVisionServiceSummary), Localization.EndpointOrKeyIsNotSetCorrectly);
            }

            if (model.DocumentIntelligence != null && !await model.DocumentIntelligence.CheckEndSaveAsync(_configuration, combinedCts.Token)) {
                ModelState.AddModelError(nameof(model.DocumentIntelligenceSummary), Localization.EndpointOrKeyIsNotSetCorrectly);
            }

            // Even a valid form is not saved while SaaS_HideSettings is set; the view is shown
            // again instead.
            if (ModelState.IsValid && !DbProperty.SaaS_HideSettings) {
                model.Save();
                return RedirectToAction("Index", "Settings");
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/web-services");
            return View(model);
        }

        /// <summary>
        /// Called by the page with a JSON body holding a "url" entry; a missing body or entry falls
        /// back to the stored REST API URL.
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public async Task<JsonResult> RestApiStatusAsync([FromBody] Dictionary<string, string>? request, CancellationToken cancellationToken) {
            string? url = request?.GetValueOrDefault("url");
            return await ServiceStatusAsync(url, _propertyRepository.RestApiUrl.Value, async (u, ct) => {
                // Probes the system-settings endpoint under the base URL first, and the base URL
                // itself only after that probe reports Ok true, so a failed first probe is the
                // result returned.
                var result = await _settingsService.GetConnectionStatusResultAsync(u.TrimEnd('/') + "/v1/systemSettings", createClient: true, ct);
                if (result.Ok!.Value) {
                    result = await _settingsService.GetConnectionStatusResultAsync(u.TrimEnd('/'), createClient: true, ct);
                }
                return result;
            }, cancellationToken);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public Task<JsonResult> CawsStatusAsync([FromBody] Dictionary<string, string>? request, CancellationToken cancellationToken) {
            string? url = request?.GetValueOrDefault("url");
            // Probes the URL exactly as given, without trimming or appending a path and with
            // createClient false.
            return ServiceStatusAsync(url, _propertyRepository.CustomAppsWebServiceUrl.Value, (u, ct) => _settingsService.GetConnectionStatusResultAsync(u, createClient: false, ct), cancellationToken);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public Task<JsonResult> WebAppStatusAsync([FromBody] Dictionary<string, string>? request, CancellationToken cancellationToken) {
            string? url = request?.GetValueOrDefault("url");
            // Probes the build-version page under the web app URL; a trailing slash is trimmed
            // first so the path is not doubled.
            return ServiceStatusAsync(url, _propertyRepository.WebAppUrl.Value, (u, ct) => _settingsService.GetConnectionStatusResultAsync((u.TrimEnd('/') + "/Page/WebAppBuildVersion"), createClient: true, ct), cancellationToken);
        }

        /// <summary>
        /// Shared by the three status endpoints: picks the URL, runs the given probe and returns
        /// JSON with ok, message and content.
        /// </summary>
        private async Task<JsonResult> ServiceStatusAsync(string? url, string? fallbackUrl, Func<string, CancellationToken, Task<ConnectionStatusResult>> getResult, CancellationToken cancellationToken) {
            // A posted URL that is present but blank means the field was cleared, so no probe runs
            // and all three values come back null instead of testing the stored fallback.
            if (url != null && string.IsNullOrWhiteSpace(url)) {
                return Json(new { ok = (bool?)null, message = (string?)null, content = (string?)null });
            }
            // A null URL means none was posted; the stored URL is used, and when that is empty too
            // the same all-null answer is returned.
            url = !string.IsNullOrWhiteSpace(url) ? url : fallbackUrl;
            if (string.IsNullOrWhiteSpace(url)) {
                return Json(new { ok = (bool?)null, message = (string?)null, content = (string?)null });
            }

            try {
                var result = await getResult(url, cancellationToken);
                return Json(new { ok = result.Ok, message = result.Message, content = result.Content });
            } catch (Exception ex) when (ex is not TaskCanceledException and not OperationCanceledException) {
                return Json(new { ok = false, message = "500 " + Localization.SomethingWentWrong, content = ex.Message });
            }
        }

        #endregion

        #region integrated auth

        /// <summary>
        /// HideInSaaS is set on all integrated-authentication actions.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM, HideInSaaS = true)]
        public ActionResult IntegratedAuthentication() {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.IntegratedAuthentication);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/authentication");
            return View(new SettingsIntegratedAuthenticationModel());
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM, HideInSaaS = true)]
        [HttpPost]
        public ActionResult DeleteIntegratedAuthentication(string ids) {
            // The id string is handed to the model's Delete as posted; the JSON 1 tells the page
            // the call finished.
            SettingsIPRangeModel.Delete(ids);
            return Json(1);
        }

        //Integrated Authentication - details for IP range
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM, HideInSaaS = true)]
        public ActionResult IPRange(int id) {
            // Returns the range editor partial for the given id.
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/authentication/new-ip-range");
            return PartialView("~/Views/Settings/_IPRange.cshtml", SettingsIPRangeModel.Get(id));
        }

        //Integrated Authentication - new or edit IP range
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM, HideInSaaS = true)]
        [HttpPost]
        public ActionResult IPRange(SettingsIPRangeModel model) {
            // Returns JSON 1 when the range was saved, otherwise the partial again with its
            // errors, so the caller can tell the two apart by content type.
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/authentication/new-ip-range");
            try {
                // Required-field checks: the start address is always needed, the end address only
                // when the range is not a single address.
                if (string.IsNullOrEmpty(model.FromIPAddress) || (string.IsNullOrEmpty(model.ToIPAddress) && (!model.UseOneAddress))) {
                    if (string.IsNullOrEmpty(model.FromIPAddress)) { ModelState.AddModelError(nameof(model.FromIPAddress), Localization.FillInThisField); }
                    if (string.IsNullOrEmpty(model.ToIPAddress) && (!model.UseOneAddress)) { ModelState.AddModelError(nameof(model.ToIPAddress), Localization.FillInThisField); }
                }

                // A format error is added even when the field was empty, so an empty field shows
                // both messages.
                if (!IPAddress.TryParse(model.FromIPAddress, out IPAddress? adr1)) {
                    ModelState.AddModelError(nameof(model.FromIPAddress), Localization.WrongFormat);
                }

                // With UseOneAddress set, a missing or malformed end address is ignored.
                if (!IPAddress.TryParse(model.ToIPAddress, out IPAddress? adr2) && (!model.UseOneAddress)) {
                    ModelState.AddModelError(nameof(model.ToIPAddress), Localization.WrongFormat);
                }

                // Returning here guarantees that adr1, and adr2 when needed, were parsed before
                // the numeric conversion below.
                if (!ModelState.IsValid) {
                    return PartialView("~/Views/Settings/_IPRange.cshtml", model);
                }

                uint currentFrom = BitConverter.ToUInt32(adr1.GetAddressBytes().Reverse().ToArray(), 0);
                // A single address is stored as a range whose end equals its start.
                uint currentTo = (model.UseOneAddress) ? currentFrom : BitConverter.ToUInt32(adr2.GetAddressBytes().Reverse().ToArray(), 0);

                // An end below the start is flagged on both the field (with a blank message) and a
                // "ToIP" key that carries the text.
                if ((currentTo < currentFrom) && (!model.UseOneAddress)) {
                    ModelState.AddModelError(nameof(model.ToIPAddress), " ");
                    ModelState.AddModelError("ToIP", string.Format(Localization.MustBeSmallerOrEven, Localization.From, Localization.ToDate2));
                }

                // The new range is compared with every stored range to keep ranges disjoint.
                IEnumerable<SettingsIPRangeModel> ipRanges = SettingsIPRangeModel.GetIPRanges();

                foreach (SettingsIPRangeModel dbItem in ipRanges) {
                    uint currentFrom2 = (uint)dbItem.FromIP!;
                    uint currentTo2 = (uint)dbItem.ToIP!;
                    // Repeats the single-address rule for each stored range; currentTo already
                    // equals currentFrom in that case.
                    currentTo = (model.UseOneAddress) ? currentFrom : currentTo;

                    // Skips the stored copy of the range being edited so it does not collide with
                    // itself.
                    if (dbItem.id != model.id) {
                        if ((currentTo >= currentFrom2) && (currentTo <= currentTo2)) {
                            ModelState.AddModelError(nameof(model.ToIPAddress), Localization.InvalidIPRange);
                        }
                        if ((currentFrom <= currentTo2) && (currentFrom >= currentFrom2)) {
                            ModelState.AddModelError(nameof(model.FromIPAddress), Localization.InvalidIPRange);
                        }
                        if ((currentFrom <= currentFrom2) && (currentTo >= currentTo2) || (currentFrom2 <= currentFrom) && (currentTo2 >= currentTo)) {
                            ModelState.AddModelError(nameof(model.ToIPAddress), Localization.InvalidIPRange);
                            ModelState.AddModelError(nameof(model.FromIPAddress), Localization.InvalidIPRange);
                        }
                    }
                }
            } catch (Exception) {
                // Any exception during validation shows the form again with the errors collected
                // so far.
                return PartialView("~/Views/Settings/_IPRange.cshtml", model);
            }

            if (ModelState.IsValid) {
                SettingsIPRangeModel.Save(model);
                return Json(1);
            }
            return PartialView("~/Views/Settings/_IPRange.cshtml", model);
        }

        #endregion

        #region active directory

        /// <summary>
        /// This page needs only the Administrator role; no HideInSaaS flag is set.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult ActiveDirectory() {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/activedirectory");
            return View(SettingsActiveDirectoryModel.Get());
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        [HttpPost]
        public ActionResult ActiveDirectory(SettingsActiveDirectoryModel model) {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            // Nothing is checked here beyond model binding; the model's Save stores the values.
            if (ModelState.IsValid) {
                SettingsActiveDirectoryModel.Save(model);
                return RedirectToAction("Index", "Settings");
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/activedirectory");
            return View(model);
        }

        #endregion

        #region password policy

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM, HideInSaaS = true)]
        public ActionResult PasswordPolicy() {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/password-policy");
            return View(SettingsPasswordPolicyModel.Get());
        }

        /// <summary>
        /// Roles are written as a literal here, the same Administrator role as the GET action.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM, HideInSaaS = true)]
        [HttpPost]
        public ActionResult PasswordPolicy(SettingsPasswordPolicyModel model) {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            // Turning on complexity raises the lowest allowed minimum length from 0 to 8; the top
            // is always 14, so with complexity a length of 6 fails and 8 passes.
            int passwordComplexityDefaultMinLength = model.PasswordComplexity ? 8 : 0;
            if ((model.PasswordMinimumLength < passwordComplexityDefaultMinLength) || (model.PasswordMinimumLength > 14)) {
                ModelState.AddModelError(nameof(model.PasswordMinimumLength), string.Format(Localization.InsertNumberBetween, passwordComplexityDefaultMinLength, 14));
            }
            // A minimum age above the maximum is rejected; 10 against 5 adds this error.
            if (model.PasswordMinimumAgeDays > model.PasswordMaximumAgeDays) {
                ModelState.AddModelError(nameof(model.PasswordMinimumAgeDays), string.Format(Localization.MinAgeGreaterThanMaxAge));
            }
            // The minimum age is limited to 0–998 and the maximum to 0–999, leaving room for the
            // minimum to stay strictly below the top of the maximum's range.
            if ((model.PasswordMinimumAgeDays < 0) || (model.PasswordMinimumAgeDays > 998)) {
                ModelState.AddModelError(nameof(model.PasswordMinimumAgeDays), string.Format(Localization.InsertNumberBetween, 0, 998));
            }
            if ((model.PasswordMaximumAgeDays < 0) || (model.PasswordMaximumAgeDays > 999)) {
                ModelState.AddModelError(nameof(model.PasswordMaximumAgeDays), string.Format(Localization.InsertNumberBetween, 0, 999));
            }
            // Number of remembered passwords, 0 to 24.
            if ((model.PasswordHistoryCount < 0) || (model.PasswordHistoryCount > 24)) {
                ModelState.AddModelError(nameof(model.PasswordHistoryCount), string.Format(Localization.InsertNumberBetween, 0, 24));
            }

            if (ModelState.IsValid) {
                SettingsPasswordPolicyModel.Save(model);
                return RedirectToAction("Index", "Settings");
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/password-policy");
            return View(model);
        }

        #endregion

        #region data analysis

        /// <summary>
        /// Hidden in SaaS like the password policy page.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM, HideInSaaS = true)]
        public ActionResult DataAnalysis() {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/analysis-db");
            return View(SettingsDataAnalysisModel.Get());
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM, HideInSaaS = true)]
        [HttpPost]
        public ActionResult DataAnalysis(SettingsDataAnalysisModel model) {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            // Saved through the model's static Save; only model binding validates the post.
            if (ModelState.IsValid) {
                SettingsDataAnalysisModel.Save(model);
                return RedirectToAction("Index", "Settings");
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/analysis-db");
            return View(model);
        }

        #endregion

        #region email subscriptions

        /// <summary>
        /// Loads both subscription categories and turns each into comma-separated id and email
        /// strings plus a display list for the view.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public async Task<ActionResult> EmailSubscriptions() {
            // Both categories come from a single service call; each maps into its own section of
            // the view model.
            var subscribers = await _emailSubscriptionsService.GetSubscribersAsync();
            var vm = new EmailSubscriptionsViewModel();

            MapCategory(vm.ServiceAndTechnicalNotifications, subscribers.ServiceAndTechnical);
            MapCategory(vm.ProductUpdatesDescriptionNotifications, subscribers.ProductUpdates);

            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/email-subscriptions");
            return View(vm);
        }

        /// <summary>
        /// Every section of the posted form replaces the subscribers of its type; an empty or
        /// missing field becomes an empty list rather than being skipped.
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public async Task<ActionResult> EmailSubscriptions(EmailSubscriptionsViewModel? model, CancellationToken cancellationToken) {
            // Each comma-separated string is parsed separately; "5,7" becomes ids 5 and 7, and a
            // null string sends an empty list.
            foreach (var item in model!.All) {
                await _emailSubscriptionsService.UpdateSubscribersAsync(item.SubscriptionsType,
                                                 item.UserIds?.ToIntList(',') ?? [],
                                                 item.RoleIds?.ToIntList(',') ?? [],
                                                 item.Emails?.Split(',') ?? [],
                                                 cancellationToken);
            }

            return RedirectToAction("Index", "Settings");
        }

        /// <summary>
        /// Splits one category's subscribers into three hidden-field strings and one display list
        /// that the view renders together.
        /// </summary>
        private static void MapCategory(EmailSubscriptionViewModel vm, EmailSubscriptionCategoryModel category) {
            // Plain email subscribers are those with neither a person id nor a role id.
            vm.Emails = string.Join(",", category.Subscribers
                .Where(s => !s.PersonId.HasValue && !s.RoleId.HasValue)
                .Select(s => s.Email));

            // Person ids are joined in list order, for example "5,7".
            vm.UserIds = string.Join(",", category.Subscribers
                .Where(s => s.PersonId.HasValue)
                .Select(s => s.PersonId!.Value));

            // Role ids are joined the same way; a subscriber carrying both ids would land in both
            // strings.
            vm.RoleIds = string.Join(",", category.Subscribers
                .Where(s => s.RoleId.HasValue)
                .Select(s => s.RoleId!.Value));

            // Builds the chip list shown in the picker; a person id wins over a role id when both
            // are set.
            vm.Subscribers = category.Subscribers.Select<EmailSubscriptionModel, SuggestUserOrGroupModel>(s => {
                // Person entries get a portrait marked as a person, which counts as having a
                // picture only when a portrait hash exists.
                if (s.PersonId is not null) {
                    return new SuggestUserOrGroupModel(s.PersonId.Value, s.Name, string.Empty, s.PortraitHash, s.Email, string.Empty, isPerson: true, false) {
                        IsPerson = true,
                        Portrait = new PortraitModel(s.Name, !string.IsNullOrEmpty(s.PortraitHash), s.PersonId!.Value, PortraitModel.PortraitSizeEnum.Extra_Small, null, null, null, true)
                    };
                } else if (s.RoleId is not null) {
                    // Role entries keep their description and get a portrait with the person flag
                    // off.
                    return new SuggestUserOrGroupModel() {
                        Id = s.RoleId!.Value,
                        Name = s.Name,
                        Description = s.Description,
                        IsPerson = false,
                        Portrait = new PortraitModel(s.Name, !string.IsNullOrEmpty(s.PortraitHash), s.RoleId!.Value, PortraitModel.PortraitSizeEnum.Extra_Small, null, null, null, false)
                    };
                } else {
                    // Email-only entries have no portrait picture and are flagged IsEmail, using
                    // the subscription's own id.
                    return new SuggestUserOrGroupModel() {
                        Name = s.Name,
                        Portrait = new PortraitModel(s.Name, false, s.Id, PortraitModel.PortraitSizeEnum.Extra_Small, null, null, null, true) { IsEmail = true }
                    };
                }
            }).ToList();

        }

        #endregion

        #region insider preview

        /// <summary>
        /// No command bar is set for this page.
        /// </summary>
        public ActionResult InsiderPreview() {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/insider-preview");
            return View(InsiderPreviewModel.Get());
        }

        [HttpPost]
        public ActionResult InsiderPreview(InsiderPreviewModel model) {
            // The flag is written straight to the stored property with no validation.
            DbProperty.InsiderPreview = model.Enabled;

            // Goes back to this same page rather than the settings index, so the new state is
            // shown at once.
            return RedirectToAction(nameof(InsiderPreview), "Settings");
        }

        #endregion

        #region language and time zone

        public ActionResult LanguagesAndTimeZone() {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.LanguagesAndTimeZone);

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/language-and-time-zone");

            // The model loads enabled languages and time zones through the locale service and the
            // configuration.
            LanguagesAndDefaultTimeZoneModel model = LanguagesAndDefaultTimeZoneModel.Get(_configuration, _localeService);

            return View(model);
        }

        /// <summary>
        /// Route names are given explicitly so this post and the workbook upload have separate
        /// addresses.
        /// </summary>
        [HttpPost("LanguagesAndTimeZone")]
        public ActionResult LanguagesAndTimeZone(LanguagesAndDefaultTimeZoneModel model) {
            // Only when content translation is licensed and switched on is the translation setup
            // tested; failing that test blocks the whole save.
            if (Mimerex.WebApp.Infrastructure.ActivationHelper.IsAutomaticContentTranslationActivated && model.AutomaticContentTranslationEnabled && !model.IsAutomaticTranslationFunctional(_configuration)) {
                // The language and time-zone lists are not posted back, so they are reloaded
                // before the view is shown again.
                model.AllEnabledLocales = _localeService.GetEnabledLanguages();
                model.AllTimeZones = _localeService.GetAllTimeZones();

                ModelState.AddModelError(nameof(model.TranslationSummary), Localization.TranslationSettingError);

                ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.LanguagesAndTimeZone);

                return View(model);
            }

            // The model saves itself through the maintenance repository.
            model.Save(_dbMaintenanceRepository);

            return RedirectToAction("Index", "Settings");
        }

        /// <summary>
        /// Imports language texts from an uploaded file and then shows the language page with the
        /// outcome.
        /// </summary>
        [HttpPost("LanguagesAndTimeZoneWorkbook")]
        public ActionResult LanguagesAndTimeZoneWorkbook(IFormFile file) {
            // The page model is loaded before the import, so the lists shown do not reflect what
            // the import just changed.
            LanguagesAndDefaultTimeZoneModel model = LanguagesAndDefaultTimeZoneModel.Get(_configuration, _localeService);

            try {
                Stream excelStream = file.OpenReadStream();
                int importComplete = ImportExportLanguagesModel.Import(excelStream);

                // Only a return value of 1 counts as success; any other value sets ImportComplete
                // to 0.
                if (importComplete == 1) {
                    model.ImportComplete = 1;
                } else {
                    model.ImportComplete = 0;
                }

                ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.LanguagesAndTimeZone);

                return View("~/Views/Settings/LanguagesAndTimeZone.cshtml", model);
            } catch (Exception) {
                ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.LanguagesAndTimeZone);

                // Any failure, including opening or reading the file, shows the same page with
                // ImportComplete 0.
                model.ImportComplete = 0;

                return View("~/Views/Settings/LanguagesAndTimeZone.cshtml", model);
            }
        }

        /// <summary>
        /// The rank is passed into the add-language dialog so the new language keeps its place in
        /// the list.
        /// </summary>
        public ActionResult AddLanguage(int rank) {
            AddLanguageModel model = new AddLanguageModel();
            model.Rank = rank;

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/language-and-time-zone/add-language");

            return PartialView("~/Views/Settings/_AddLanguage.cshtml", model);
        }

        [HttpPost]
        public ActionResult AddLanguage(AddLanguageModel model) {
            // A locale id of 0 means nothing was chosen in the picker.
            if (model.iLocaleId == 0) {
                ModelState.AddModelError(nameof(model.iLocaleId), Localization.FillInThisField);

                ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/language-and-time-zone/add-language");

                return PartialView("~/Views/Settings/_AddLanguage.cshtml", model);
            }

            // Fills in the language name and enables the entry, then returns it as JSON for the
            // page to add to its list; nothing is stored here.
            model.sLocale = AddLanguageModel.GetLanguageName(model.iLocaleId);
            model.Enabled = true;

            return Json(model);
        }

        /// <summary>
        /// Suggest endpoint for the language pickers; locale true switches to the locale lookups.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,CanReadLicenses", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public JsonResult SuggestLocal(SuggestQueryModel model, bool locale = false) {
            // "suggestion" searches by the typed text and maps each dynamic result to its name and
            // id.
            if (model.Type == "suggestion") {
                var suggest = locale ? AddLanguageModel.SuggestLocale(model.Query) : AddLanguageModel.Suggest(model.Query);
                var vm = new List<SuggestLanguage>();
                foreach (dynamic item in suggest) {
                    vm.Add(new SuggestLanguage(item.sLocale, item.iLocaleId));
                }
                return Json(vm);
            } else if (model.Type == "value") {
                var vm = new List<SuggestLanguage>();
                if (!string.IsNullOrEmpty(model.Query)) {
                    string[] idArray = model.Query.Split(model.Delimiter[0]);
                    foreach (string item in idArray) {
                        dynamic locs = locale ? tLocale.SuggestLocale(int.Parse(item)) : tLocale.SuggestOne(int.Parse(item));
                        if (locs != null) {
                            vm.Add(new SuggestLanguage(locs.sLocale, locs.iLocaleId));
                        }
                    }
                }
                return Json(vm);
            } else {
                // Any other type answers with status 400.
                throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
            }
        }

        public FileResult ExportLanguages() {
            // The file name carries the local time as year-month-day and hour-minute, so repeated
            // exports get distinct names.
            string fileName = "MimerexTranslation-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".xml";
            var stream = ImportExportLanguagesModel.Export();
            // The export stream is copied into an array and sent as an XML download.
            return File(stream.ToArray(), "application/xml", fileName);
        }

        /// <summary>
        /// Returns the import result message; the flag only chooses which message the partial
        /// shows.
        /// </summary>
        public ActionResult ImportLanguagesLoadMessage(bool success) {
            if (success) {
                ViewBag.ImportLanguageComplete = true;
            } else {
                ViewBag.ImportLanguageComplete = false;
            }

            return PartialView("~/Views/Settings/_ImportLanguageMessage.cshtml");
        }

        #endregion

        #region settings check

        /// <summary>
        /// SettingsManager may also run the settings check.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult CheckSettings() {
            CheckSettingsModel model = new CheckSettingsModel();
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/settings-check");
            return View("~/Views/CheckSettings/Index.cshtml", model);
        }

        #endregion

        #region customize colors

        public ActionResult CustomThemeColors() {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/webapp/custom-theme");
            // With no saved theme the default colours are shown.
            var vm = _customThemeService.Get() ?? CustomThemeEditItem.LoadDefault();
            return PartialView("~/Views/Settings/_CustomThemeColors.cshtml", vm);
        }

        [HttpPost]
        public JsonResult CustomThemeColors(CustomThemeEditItem model) {
            // The service creates the theme the first time and updates it afterwards; the primary
            // colour is returned so the page can apply it.
            _customThemeService.UpdateOrCreate(model);
            return Json(new { success = true, model.PrimaryColor });
        }

        [HttpPost]
        public JsonResult DeleteCustomThemeColors() {
            // Removing the custom theme returns the app to the default colours.
            _customThemeService.Delete();
            return Json(1);
        }

        #endregion

        #region webhooks
        bool IsValidUrl(string url) {
            if (string.IsNullOrEmpty(url)) { return true; }
            return Uri.TryCreate(url, UriKind.Absolute, out Uri? uriResult)
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Needs the SDandEnterpriseApi module combination instead of the SDorAM one used
        /// elsewhere.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandEnterpriseApi)]
        public ActionResult Webhooks() {
            // The webhooks helper is serialized to JSON and passed with the command bar setup.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.WebhooksIndex, JsonSerializer.Serialize(new WebhooksHelper()));
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/webhooks");

            var model = new WebhooksViewModel();

            return View(model);
        }
        #endregion

        #region advanced
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult Advanced() {
            // The command bar gets the advanced-settings helper object directly, not as JSON.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.AdvancedIndex, new AdvancedSettingsHelper());
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/advanced");

            var vm = new ViewModels.Admin.Settings.AdvancedViewModel();

            return View("~/Views/Settings/Advanced.cshtml", vm);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager},{Roles.ApplicationManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult EditAdvanced(string propertyName) {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/advanced/setting");

            // The view model reads the named property's current value from the repository.
            var vm = new AddAdvancedSettingViewModel(_propertyRepository, propertyName);
            return PartialView("~/Views/Settings/_AddAdvancedSetting.cshtml", vm);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager},{Roles.ApplicationManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult EditAdvanced(AddAdvancedSettingViewModel viewModel) {
            try {
                // Finds the editable property by its database name and sets its value; an unknown
                // name makes First throw, which ends up as the same invalid-format error as a bad
                // value.
                AdvancedModel.EditableProperties.First(p => p.DbName == viewModel.Name).SetPropertyValue(viewModel.Value, _propertyRepository);
            } catch (Exception) {
                ModelState.AddModelError(nameof(viewModel.Value), Localization.InvalidFormat);

                ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/advanced/setting");
                return PartialView("~/Views/Settings/_AddAdvancedSetting.cshtml", viewModel);
            }

            // JSON 1 signals success; otherwise the partial is returned with the error.
            return Json(1);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult DeleteAdvanced(IEnumerable<int> ids) {
            // Each posted id is removed one by one; an empty list does nothing.
            foreach (int id in ids) {
                _dbPropertyService.Remove(id);
            }

            return Json(1);
        }
        #endregion

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.OpenAIRequired)]
        public async Task<ActionResult> IntelligenceAsync(CancellationToken cancellationToken) {
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/mimerex-intelligence");

            // The chat model shown is the one the service reports as enabled, possibly none.
            var chatModel = _chatModelService.GetEnabledModel();

            var models = await _embeddingModelService.GetAllModelsAsync(cancellationToken);
            // At most one embedding model is taken per status group; a model being reindexed, fast
            // or not, is shown ahead of the enabled one.
            var enabledEmbeddingModel = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Enabled);
            var reindexingModel = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Reindexing || m.Status == (int)EmbeddingModelStatus.FastReindexing);
            var mainModel = reindexingModel ?? enabledEmbeddingModel;
            // Fast reindexing counts as a recalculation in progress too, which the progress flag
            // below includes.
            var isFastReindexing = reindexingModel?.Status == (int)EmbeddingModelStatus.FastReindexing;

            var viewModel = new IntelligenceViewModel {
                ChatModelName = chatModel?.ModelName,
                ChatDeploymentName = chatModel?.DeploymentName,
                EmbeddingsModelName = mainModel?.ModelName,
                EmbeddingsDeploymentName = mainModel?.DeploymentName,
                IsRecalculationInProgress = isFastReindexing || reindexingModel?.Status == (int)EmbeddingModelStatus.Reindexing,
                IsFastRecalculationInProgress = isFastReindexing,
                OpenAI = new OpenAISettings().Load(_configuration),
                IsSemanticSearchAvailable = _azureAISearchService.IsAvailable() || _azureAISearchService.IsDbSemanticSearchAvailable(),
                UseSemanticSearch = DbProperty.SemanticSearch_Enabled,
                RecalculationHours = DbProperty.Vectors_General_AtHours,
            };

            // Adds one row per content type with recalculated and total embedding counts.
            await UpdateEmbeddingCountsAsync(enabledEmbeddingModel, reindexingModel, viewModel, cancellationToken);

            return View("~/Views/Admin/Settings/Intelligence.cshtml", viewModel);
        }

        /// <summary>
        /// Totals come from the enabled model and progress from the model being reindexed; with no
        /// reindexing both are the enabled model's counts, and with no enabled model the totals are
        /// an empty count set.
        /// </summary>
        private async Task UpdateEmbeddingCountsAsync(EmbeddingModel? embeddingModel, EmbeddingModel? reindexingModel, IntelligenceViewModel viewModel, CancellationToken cancellationToken) {
            var totalCounts = new EmbeddingCounts();
            if (embeddingModel is not null) {
                totalCounts = await _embeddingModelService.GetEmbeddingCountsAsync(embeddingModel.Id, cancellationToken);
            }

            // Example: enabled model has 100 articles and the reindexing model 40, so the articles
            // row shows 40 of 100.
            var mainCounts = totalCounts;
            if (reindexingModel is not null) {
                mainCounts = await _embeddingModelService.GetEmbeddingCountsAsync(reindexingModel.Id, cancellationToken);
            }

            // Six rows are added in a fixed order, covering articles, external articles, news,
            // objects, services and tickets.
            viewModel.EmbeddingCounts.Add(new EmbeddingCountViewModel {
                Name = Localization.KBArticles,
                Recalculated = mainCounts.ArticleCount,
                Total = totalCounts.ArticleCount
            });
            viewModel.EmbeddingCounts.Add(new EmbeddingCountViewModel {
                Name = Localization.ExternalKBArticles,
                Recalculated = mainCounts.ExternalArticleCount,
                Total = totalCounts.ExternalArticleCount
            });
            viewModel.EmbeddingCounts.Add(new EmbeddingCountViewModel {
                Name = Localization.News,
                Recalculated = mainCounts.NewsCount,
                Total = totalCounts.NewsCount
            });
            viewModel.EmbeddingCounts.Add(new EmbeddingCountViewModel {
                Name = Localization.Objects,
                Recalculated = mainCounts.ObjectCount,
                Total = totalCounts.ObjectCount
            });
            viewModel.EmbeddingCounts.Add(new EmbeddingCountViewModel {
                Name = Localization.Services,
                Recalculated = mainCounts.ServiceCount,
                Total = totalCounts.ServiceCount
            });
            viewModel.EmbeddingCounts.Add(new EmbeddingCountViewModel {
                Name = Localization.Tickets,
                Recalculated = mainCounts.TicketCount,
                Total = totalCounts.TicketCount
            });
        }

        /// <summary>
        /// Validates the OpenAI connection, tests the embedding and chat models, then saves both
        /// models and the semantic-search flag.
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.OpenAIRequired)]
        public async Task<ActionResult> IntelligenceAsync(IntelligenceViewModel viewModel, CancellationToken cancellationToken) {
            // Empty deployment names replace nulls so the tests and saves receive strings.
            viewModel.ChatDeploymentName ??= string.Empty;
            viewModel.EmbeddingsDeploymentName ??= string.Empty;

            // CheckAndSave tests the connection; its failure goes on the service summary field.
            if (viewModel.OpenAI != null && !viewModel.OpenAI.CheckAndSave(_configuration)) {
                ModelState.AddModelError(nameof(viewModel.AzureOpenAIServiceSummary), Localization.UnableToConnectOpenAI);
            }

            // When OpenAI is enabled an embedding model name is required.
            if (viewModel.OpenAI!.IsEnabled && string.IsNullOrEmpty(viewModel.EmbeddingsModelName)) {
                ModelState.AddModelError(nameof(viewModel.EmbeddingsModelName), Localization.FillInThisField);
            }

            // URL and key are worked out once and shared by both model tests.
            var (azureUrl, azureKey) = GetAzureOpenAISetting(viewModel);

            // The embedding test runs only while the form is still valid, so an earlier error
            // skips the remote call.
            if (ModelState.IsValid && viewModel.OpenAI.IsEnabled && !string.IsNullOrEmpty(viewModel.EmbeddingsModelName)) {
                var error = await _assistantClientService.TestEmbeddingConnectionAsync(viewModel.EmbeddingsModelName, viewModel.EmbeddingsDeploymentName, azureUrl, azureKey, cancellationToken);
                if (!string.IsNullOrEmpty(error)) {
                    ModelState.AddModelError(nameof(viewModel.AzureOpenAIServiceSummary), $"{Localization.EmbeddingTestFailed}: {error}");
                }
            }

            // The chat name check and test follow the embedding test, so a failed embedding test
            // also skips the chat test.
            if (viewModel.OpenAI.IsEnabled && string.IsNullOrEmpty(viewModel.ChatModelName)) {
                ModelState.AddModelError(nameof(viewModel.ChatModelName), Localization.FillInThisField);
            }

            if (ModelState.IsValid && viewModel.OpenAI.IsEnabled && !string.IsNullOrEmpty(viewModel.ChatModelName)) {
                var error = await _assistantClientService.TestChatConnectionAsync(viewModel.ChatModelName, viewModel.ChatDeploymentName, azureUrl, azureKey, cancellationToken);
                if (!string.IsNullOrEmpty(error)) {
                    ModelState.AddModelError(nameof(viewModel.AzureOpenAIServiceSummary), $"{Localization.ChatTestFailed}: {error}");
                }
            }

            // Models are saved only when every check passed; the saves are not guarded by the
            // enabled flag.
            if (ModelState.IsValid) {
                // The semantic-search choice is stored only when some form of semantic search is
                // available; otherwise the posted value is ignored.
                if (_azureAISearchService.IsAvailable() || _azureAISearchService.IsDbSemanticSearchAvailable()) {
                    DbProperty.SemanticSearch_Enabled = viewModel.UseSemanticSearch;
                }

                await _chatModelService.SaveModelAsync(viewModel.ChatModelName!, viewModel.ChatDeploymentName!, cancellationToken);
                await _embeddingModelService.SaveModelAsync(viewModel.EmbeddingsModelName!, viewModel.EmbeddingsDeploymentName!, cancellationToken);

                return RedirectToAction("Index", "Settings");
            }

            // On error the page is rebuilt; the counts are not posted back, so models and counts
            // are loaded again.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/mimerex-intelligence");

            var models = await _embeddingModelService.GetAllModelsAsync(cancellationToken);
            var enabledEmbeddingModel = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Enabled);
            var reindexingModel = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Reindexing || m.Status == (int)EmbeddingModelStatus.FastReindexing);

            await UpdateEmbeddingCountsAsync(enabledEmbeddingModel, reindexingModel, viewModel, cancellationToken);

            return View("~/Views/Admin/Settings/Intelligence.cshtml", viewModel);
        }

        /// <summary>
        /// Switches a model in normal reindexing to fast reindexing; with none in that state
        /// nothing changes, and OK is returned either way.
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.OpenAIRequired)]
        public async Task<IActionResult> StartEmbeddingsRecalculationAsync(CancellationToken cancellationToken) {
            var models = await _embeddingModelService.GetAllModelsAsync(cancellationToken);
            var activeReindexing = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Reindexing);
            if (activeReindexing is not null) {
                await _embeddingModelService.SetStatusAsync(activeReindexing.Id, EmbeddingModelStatus.FastReindexing, cancellationToken);
            }
            return Ok();
        }

        /// <summary>
        /// Tests whether the enabled embedding model still connects and returns text telling the
        /// user whether it can be used once reindexing is stopped.
        /// </summary>
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.OpenAIRequired)]
        public async Task<IActionResult> PreviousEmbeddingsModelAvailableAsync(CancellationToken cancellationToken) {
            var models = await _embeddingModelService.GetAllModelsAsync(cancellationToken);
            var enabledEmbeddingModel = models.FirstOrDefault(m => m.Status == (int)EmbeddingModelStatus.Enabled);
            var viewModel = new IntelligenceViewModel {
                EmbeddingsModelName = enabledEmbeddingModel?.ModelName,
                EmbeddingsDeploymentName = enabledEmbeddingModel?.DeploymentName,
                OpenAI = new OpenAISettings().Load(_configuration)
            };

            var (azureUrl, azureKey) = GetAzureOpenAISetting(viewModel);

            // With no enabled model the name and deployment passed are null, and the service's
            // answer decides the message.
            var error = await _assistantClientService.TestEmbeddingConnectionAsync(viewModel.EmbeddingsModelName, viewModel.EmbeddingsDeploymentName, azureUrl, azureKey, cancellationToken);
            // An empty error means the previous model answered.
            if (string.IsNullOrEmpty(error)) {
                return Content($"{Localization.StoppingReindexingCancelUpdate} {Localization.PreviousEmbeddingModelBeUsed}");
            } else { 
                return Content($"{Localization.StoppingReindexingCancelUpdate} {Localization.PreviousEmbeddingModelNotAvailable}: {error}");
            }
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{Roles.Administrator},{Roles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.OpenAIRequired)]
        public async Task<IActionResult> StopEmbeddingsRecalculationAsync(CancellationToken cancellationToken) {
            // The service stops the reindexing itself; this action only forwards the call.
            await _embeddingModelService.AbortReindexingAsync(cancellationToken);
            return Ok();
        }

        /// <summary>
        /// Chooses the OpenAI endpoint and key for the connection tests: stored values by default,
        /// form values when a custom service is chosen or no URL is stored.
        /// </summary>
        private (string? url, string? key) GetAzureOpenAISetting(IntelligenceViewModel viewModel) {
            var azureUrl = _propertyRepository.AzureOpenAI_Url.Value;
            var azureKey = _propertyRepository.AzureOpenAI_Key.Value;

            if (viewModel.OpenAI!.CustomSelected || string.IsNullOrEmpty(azureUrl)) {
                azureUrl = viewModel.OpenAI.Url;
                // A key equal to the masked placeholder means the user left it unchanged, so the
                // stored key is kept while the URL still comes from the form.
                azureKey = viewModel.OpenAI.Key == "{*********}" ? azureKey : viewModel.OpenAI.Key;
            }

            return (azureUrl, azureKey);
        }

        #endregion
    }
}
