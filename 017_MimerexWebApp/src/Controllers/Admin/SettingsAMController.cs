/*
 * Serves the asset-management settings pages of the admin area. Most areas pair a GET action and a
 * POST action. The GET action loads the stored settings through an injected service or a model's
 * static Get, maps them to a view model and renders a form. The POST action adds its validation
 * errors to ModelState and, on failure, re-renders the same view with the navigation bar and help
 * link restored; otherwise it maps the form back, saves it and redirects to Index. Some actions
 * also check activation flags and throw a Forbidden CustomHttpException, two return partial views
 * for editing message templates, and one returns JSON object suggestions for the monitor-creation
 * scope picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.Commands;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.SettingsAM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM.AutomaticMonitorCreation;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.AM.Object.Interfaces;
using IObjectTypeService = Mimerex.WebApp.Service.AM.Object.Interfaces.IObjectTypeService;
using AutomaticMonitorCreationScope = Mimerex.WebApp.ViewModels.Admin.SettingsAM.AutomaticMonitorCreation.AutomaticMonitorCreationScope;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;
using Mimerex.API.Utils;
using System.Net;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Default access for actions without their own rule: only administrators and settings managers
    /// with the AM module. Actions marked OverrideAuthorization carry their own AccessAuthorize
    /// with other roles or module combinations; GeneralSettings, ElectronicHandoverForms,
    /// EditEhfMessageTemplate and the monitor-creation actions have no attribute of their own and
    /// fall under this one.
    /// </summary>
    [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class SettingsAMController : Mimerex.WebApp.Infrastructure.Controller
    {
        private readonly IServerService serverService;
        private readonly IDetectionService detectionService;
        private readonly IAssetSettingsService assetSettingsService;
        private readonly IAssetCheckService assetCheckService;
        private readonly IObjectsService objectsService;
        private readonly IAutomaticMonitorCreationService automaticMonitorCreationService;
        private readonly IObjectTypeService objectTypeService;
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// The parameter named assetAssignmentService is stored in the assetSettingsService field,
        /// which handles every asset-assignment and asset-check settings read and write below; the
        /// fields are assigned only here and read afterwards.
        /// </summary>
        public SettingsAMController(
            IServerService serverService,
            IDetectionService detectionService,
            IAssetSettingsService assetAssignmentService,
            IAssetCheckService assetCheckService,
            IObjectsService objectsService,
            IAutomaticMonitorCreationService automaticMonitorCreationService,
            IObjectTypeService objectTypeService,
            ICommandsWrapperService commandsWrapperService)
            : base("settingsAM", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.serverService = serverService;
            this.detectionService = detectionService;
            this.assetSettingsService = assetAssignmentService;
            this.assetCheckService = assetCheckService;
            this.objectsService = objectsService;
            this.automaticMonitorCreationService = automaticMonitorCreationService;
            this.objectTypeService = objectTypeService;
        }

        /// <summary>
        /// The role list is wider than the class default, so asset administrators, asset managers
        /// and accountants also reach the settings overview.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.AssetAdministrator},{ERoles.AssetManager},{ERoles.Accountant},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
        public ActionResult Index()
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings");

            // The commands bar is hidden on the overview, whereas each individual settings page
            // sets ViewBag.Navigation to its own command set.
            ViewBag.ShowCommandsBar = false;

            return View(new AdminAmSettingsSitesModel());
        }

        public ActionResult GeneralSettings()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/general");
            // GeneralSettingsModel loads itself through its static Get and persists itself through
            // Save, so no injected service is used by this pair of actions.
            var viewModel = GeneralSettingsModel.Get();
            return View(viewModel);
        }
        [HttpPost]
        public ActionResult GeneralSettings(GeneralSettingsModel model)
        {
            // Navigation is set before validation because the invalid path re-renders the view;
            // the help URL is needed only on that path, so it is set inside the branch.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            // Validate adds its errors to ModelState on top of any model-binding errors, so the
            // IsValid check covers both kinds.
            model.Validate(ModelState);
            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/general");
                return View(model);
            }

            model.Save();

            return RedirectToAction("Index", "SettingsAM");
        }

        #region CMDB detection settings

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandDiscoveryAgent)]
        public ActionResult DetectionSettings()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/detection");

            // AutoLoadFolderActive is derived rather than loaded: any non-empty stored folder
            // opens the form in folder mode, while a null or empty folder opens it in storage
            // connection-string mode.
            var viewModel = detectionService.GetDetectionSettings().ToDetectionViewModel();
            viewModel.AutoLoadFolderActive = !string.IsNullOrEmpty(viewModel.AutoLoadFolder);

            // The view is named by full path because the action name differs from the view file
            // name; the error path below uses the same path.
            return View("~/Views/Admin/SettingsAM/Detection.cshtml", viewModel);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandDiscoveryAgent)]
        public ActionResult DetectionSettings(DetectionViewModel viewModel)
        {
            // The schedule times are checked only while scheduled evaluation is on. For example,
            // "25:00" fails DateTime.TryParse and adds an error only when SchedEvalActive is true;
            // when it is off, the text passes here and is cleared further down.
            if (!DateTime.TryParse(viewModel.SchedEvalTimeFromString, out _) && viewModel.SchedEvalActive == true)
            {
                ModelState.AddModelError("SchedEvalTimeFromString", string.Format(Localization.InvalidFormat));
            }
            
            if (!DateTime.TryParse(viewModel.SchedEvalTimeToString, out _) && viewModel.SchedEvalActive == true)
            {
                ModelState.AddModelError("SchedEvalTimeToString", string.Format(Localization.InvalidFormat));
            }

            // Auto-load has two exclusive sources, chosen by AutoLoadFolderActive. Folder mode
            // needs a folder. Storage mode needs either AutoLoadStorageConStringFake or
            // AutoLoadStorageConString to be non-empty, so it passes when only the already stored
            // string is present.
            if (viewModel.AutoLoadActive && viewModel.AutoLoadFolderActive && string.IsNullOrEmpty(viewModel.AutoLoadFolder))
            {
                ModelState.AddModelError("AutoLoadFolder", string.Format(Localization.FillInThisField));
            }

            if (viewModel.AutoLoadActive && !viewModel.AutoLoadFolderActive && string.IsNullOrEmpty(viewModel.AutoLoadStorageConStringFake) && string.IsNullOrEmpty(viewModel.AutoLoadStorageConString))
            {
                ModelState.AddModelError("AutoLoadStorageConStringFake", string.Format(Localization.FillInThisField));
            }

            if (!ModelState.IsValid)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/detection");

                return View("~/Views/Admin/SettingsAM/Detection.cshtml", viewModel);
            }

            // Values that belong to switched-off options are cleared so the saved settings hold
            // nothing for inactive features; this runs only after validation, so a form shown with
            // errors still keeps what the user entered.
            if (!viewModel.SchedEvalActive)
            {
                viewModel.SchedEvalTimeFromString = null;
                viewModel.SchedEvalTimeToString = null;
                viewModel.ScheduleEvalDaysExc = null;
            }

            if (!viewModel.AutoLoadActive)
            {
                viewModel.AutoLoadStorageConString = null;
                viewModel.AutoLoadFolder = null;
            }
            else if (viewModel.AutoLoadFolderActive)
            {
                viewModel.AutoLoadStorageConString = null;
            }
            else
            {
                // Storage mode prefers a newly entered AutoLoadStorageConStringFake and keeps the
                // existing AutoLoadStorageConString when the new one is empty; the validation
                // above ensures at least one of them is non-empty here. The folder is dropped.
                viewModel.AutoLoadStorageConString = String.IsNullOrEmpty(viewModel.AutoLoadStorageConStringFake)
                    ? viewModel.AutoLoadStorageConString
                    : viewModel.AutoLoadStorageConStringFake;
                viewModel.AutoLoadFolder = null;
            }

            var model = viewModel.ToDetectionModel();
            detectionService.UploadDetectionSettings(model);

            return RedirectToAction("Index", "SettingsAM");
        }

        #endregion

        #region SW library settings

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
        public ActionResult SwProductsLibrary()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/sw-products-library");

            var viewModel = serverService.GetSwLibSetting().ToSwLibViewModel();

            return View("~/Views/Admin/SettingsAM/SwLib.cshtml", viewModel);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
        public ActionResult SwProductsLibrary(SwLibViewModel viewModel)
        {
            // The rules depend on UpdateKindId: Internet updates need a CheckNewLibDays of at
            // least 1, so 0 or a negative value fails, and File updates need a LoadFromPath. Each
            // failing rule adds its own error, so several can show at once.
            if (viewModel.UpdateKindId == SwLibModel.UpdateKind.Internet  && viewModel.CheckNewLibDays < 1)
            {
                ModelState.AddModelError("CheckNewLibDays", string.Format(Localization.EnterPositiveNumber));
            }

            if (viewModel.UpdateKindId == SwLibModel.UpdateKind.File && string.IsNullOrEmpty(viewModel.LoadFromPath))
            {
                ModelState.AddModelError("LoadFromPath", Localization.FillInThisField);
            }

            // A contact email is required only when sending is not anonymous.
            if (!viewModel.SendAnonymously && String.IsNullOrEmpty(viewModel.SendContactEmail))
            {
                ModelState.AddModelError("SendContactEmail", Localization.FillInThisField);
            }

            if (!ModelState.IsValid)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/sw-products-library");

                return View("~/Views/Admin/SettingsAM/SwLib.cshtml", viewModel);
            }

            // The settings are mapped back and uploaded through serverService, the same service
            // that supplied them on the GET.
            var model = viewModel.ToSwLibModel();
            serverService.UploadSwLibSettings(model);

            return RedirectToAction("Index", "SettingsAM");
        }

        #endregion

        #region Software settings

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
        public ActionResult Software()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/software");

            // SoftwareModel, like GeneralSettingsModel, loads itself through a static Get and is
            // saved through its own Save.
            var viewModel = SoftwareModel.Get();
            return View(viewModel);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
        public ActionResult Software(SoftwareModel model)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            model.Validate(ModelState);
            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/software");
                return View(model);
            }

            model.Save();

            // The warning flag comes from ShowWarningForNoSenderOrSmtp on the saved model and
            // travels to Index only as a route value, because Index declares no parameters.
            return RedirectToAction("Index", "SettingsAM", new { warning = model.ShowWarningForNoSenderOrSmtp() });
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandSoftwareAssetManagement)]
        public ActionResult EditSamAlertNotification(string subject, string text, int ruleId)
        {
            // Builds the template editor only from the request values; nothing is loaded or saved
            // here, and RuleId is passed through to the partial view unchanged.
            var model = new SamAlertNotificationModel()
            {
                Subject = subject,
                TextBody = text,
                RuleId = ruleId
            };
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/sam-alerting/sam-alerting-message-template");
            return PartialView("~/Views/SettingsAM/_SamAlertNotification.cshtml", model);
        }

        #endregion

        #region ElectronicHandoverForms settings

        public ActionResult ElectronicHandoverForms()
        {
            // Returns 403 when electronic handover forms are not activated, before any view data
            // is prepared.
            if (!ActivationHelper.IsElectronicHandoverFormsActivated)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/electronic-handover-forms");

            var viewModel = ElectronicHandoverFormsModel.Get();
            return View(viewModel);
        }

        [HttpPost]
        public ActionResult ElectronicHandoverForms(ElectronicHandoverFormsModel model)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSave);

            // Each enabled alert needs a positive day count: a null value, 0 or a negative value
            // adds an error. The day count of a disabled alert is not checked.
            if (model.AlertRecipient && (!model.AlertRecipientAfterDays.HasValue || model.AlertRecipientAfterDays <= 0))
            {
                ModelState.AddModelError("AlertRecipientAfterDays", Localization.EnterPositiveNumericValue);
            }
            if (model.AlertTransferringPerson && (!model.AlertTransferringPersonAfterDays.HasValue || model.AlertTransferringPersonAfterDays <= 0))
            {
                ModelState.AddModelError("AlertTransferringPersonAfterDays", Localization.EnterPositiveNumericValue);
            }
            if (model.AlertTeam && (!model.AlertTeamAfterDays.HasValue || model.AlertTeamAfterDays <= 0))
            {
                ModelState.AddModelError("AlertTeamAfterDays", Localization.EnterPositiveNumericValue);
            }
            // The team alert also needs a role, and its repeat interval is checked only when both
            // the team alert and automatic repeat are on.
            if (model.AlertTeam && !model.AlertTeamRoleId.HasValue)
            {
                ModelState.AddModelError("AlertTeamRoleId", Localization.ChooseRole);
            }
            if (model.AlertTeam && model.AlertTeamAutomaticallyRepeat && (!model.AlertTeamAutomaticallyRepeatAfterDays.HasValue || model.AlertTeamAutomaticallyRepeatAfterDays <= 0))
            {
                ModelState.AddModelError("AlertTeamAutomaticallyRepeatAfterDays", Localization.EnterPositiveNumericValue);
            }
            if (model.AlertManager && (!model.AlertManagerAfterDays.HasValue || model.AlertManagerAfterDays <= 0))
            {
                ModelState.AddModelError("AlertManagerAfterDays", Localization.EnterPositiveNumericValue);
            }
            // A bare hour is turned into a time before parsing: "8" becomes "8:00" and parses, and
            // "25" becomes "25:00", which DateTime.TryParse rejects. A value such as "14:30" fails
            // int.TryParse, stays as it is and is parsed directly. A null or empty value fails
            // both parses and adds an error.
            if (int.TryParse(model.AlertSendingTime, out var hour) && hour >= 0)
            {
                model.AlertSendingTime = hour.ToString() + ":00";
            }
            if (!DateTime.TryParse(model.AlertSendingTime, out _))
            {
                ModelState.AddModelError("AlertSendingTime", Localization.EnterValidTime);
            }

            // The re-rendered view receives the model with the already rewritten sending time.
            if (!ModelState.IsValid)
            {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/electronic-handover-forms");
                return View(model);
            }

            model.Save();

            return RedirectToAction("Index", "SettingsAM");
        }

        /// <summary>
        /// Same partial-view pattern as EditSamAlertNotification, but keyed by a
        /// TransferConfirmAlertRule.RuleType so the template form knows which rule it edits; when
        /// no rule value is sent, the parameter keeps the enum default 0, which is NONE.
        /// </summary>
        public ActionResult EditEhfMessageTemplate(string text, string subject, Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType rule)
        {
            var model = new MessageTemplateModel()
            {
                Subject = subject,
                TextBody = text,
                EhfRuleType = rule
            };
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/electronic-handover-forms/electronic-handover-forms-message-template");
            return PartialView("~/Views/SettingsAM/_MessageTemplate.cshtml", model);
        }

        #endregion

        #region AssetAssignment settings

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.AssetAdministrator},{ERoles.AssetManager},{ERoles.Accountant},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilot)]
        public ActionResult AssetAssignment()
        {
            // Asset assignment uses its own command set rather than OnlySubmitSave, and this set
            // is restored on the error path.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.AssetAssignmentSettingsIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/asset-assignment");

            var viewModel = assetSettingsService.GetAssetAssignmentSettings().ToAssetAssignmentSettingsViewModel();
            // The two template drop-downs are filled from separately filtered template lists,
            // queried with the values 2 and 5; the same lists are rebuilt on the error path before
            // the view is re-rendered.
            viewModel.UserConfirm.PrintReportTemplates = assetSettingsService.GetPrintReportTemplates(new[] { 2 }).ToPrintReportTemplateSelectList();
            viewModel.AutoSend.PrintReportTemplates = assetSettingsService.GetPrintReportTemplates(new[] { 5 }).ToPrintReportTemplateSelectList();

            return View("~/Views/SettingsAM/AssetAssignment/Settings.cshtml", viewModel);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.AssetAdministrator},{ERoles.AssetManager},{ERoles.Accountant},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilot)]
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AssetAssignment(AssetAssignmentSettingsViewModel viewModel)
        {
            // Script content is stripped from both notification texts before validation, so both
            // the re-rendered form and the stored settings carry the stripped text.
            viewModel.UserConfirm.NotificationText = viewModel.UserConfirm.NotificationText.StripJavaScript();
            viewModel.AutoSend.NotificationText = viewModel.AutoSend.NotificationText.StripJavaScript();

            //Validate
            if (viewModel.UserConfirm.UserConfirm)
            {
                if (string.IsNullOrEmpty(viewModel.UserConfirm.NotificationSubject))
                {
                    ModelState.AddModelError("UserConfirm.NotificationSubject", Localization.FillInThisField);
                }
                if (viewModel.UserConfirm.GeneratePdf && string.IsNullOrEmpty(viewModel.UserConfirm.PrintReportTemplate))
                {
                    ModelState.AddModelError("UserConfirm.PrintReportTemplate", Localization.FillInThisField);
                }
            }
            // Automatic sending always needs both a subject and a report template, with no PDF
            // switch involved.
            if (viewModel.AutoSend.AutoSend)
            {
                if (string.IsNullOrEmpty(viewModel.AutoSend.NotificationSubject))
                {
                    ModelState.AddModelError("AutoSend.NotificationSubject", Localization.FillInThisField);
                }
                if (string.IsNullOrEmpty(viewModel.AutoSend.PrintReportTemplate))
                {
                    ModelState.AddModelError("AutoSend.PrintReportTemplate", Localization.FillInThisField);
                }
            }
            // The length limit applies even when the feature is off, because the subject is stored
            // either way. An empty subject binds as null and passes.
            if (viewModel.UserConfirm.NotificationSubject?.Length > 255)
            {
                ModelState.AddModelError("UserConfirm.NotificationSubject", Localization.FieldLongerThan255);
            }
            if (viewModel.AutoSend.NotificationSubject?.Length > 255)
            {
                ModelState.AddModelError("AutoSend.NotificationSubject", Localization.FieldLongerThan255);
            }

            if (!ModelState.IsValid)
            {
                viewModel.UserConfirm.PrintReportTemplates = assetSettingsService.GetPrintReportTemplates(new[] { 2 }).ToPrintReportTemplateSelectList();
                viewModel.AutoSend.PrintReportTemplates = assetSettingsService.GetPrintReportTemplates(new[] { 5 }).ToPrintReportTemplateSelectList();
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.AssetAssignmentSettingsIndex);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/asset-assignment");
                return View("~/Views/SettingsAM/AssetAssignment/Settings.cshtml", viewModel);
            }

            // The mapped settings are saved only when every check above has passed.
            var model = viewModel.ToAssetAssignmentSettings();
            assetSettingsService.SetAssetAssignmentSettings(model);

            return RedirectToAction("Index", "SettingsAM");
        }

        #endregion

        #region AssetCheck settings

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.AssetAdministrator},{ERoles.AssetManager},{ERoles.Accountant},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilotorIA)]
        public ActionResult AssetCheck()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.AssetCheckSettingsIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/web-asset-check");

            // Besides loading the settings, the page shows a warning when any localized
            // notification has a text or subject flagged as needing an update; the warning is
            // added to ModelState under AutomaticSendPending, so it appears as a field message
            // even on a GET.
            var viewModel = assetSettingsService.GetAssetCheckSettings().ToAssetCheckSettingsModel();
            var localizedNotifications = this.assetCheckService.GetLocalizedNotifications();
            if (localizedNotifications.Any(x => x.TextNeedsUpdate || x.SubjectNeedsUpdate))
            {
                ModelState.AddModelError(nameof(AssetCheckSettingsModel.AutomaticSendPending), Localization.SendNotificationTranslationMissingWarning);
            }

            return View("~/Views/AssetCheck/Settings.cshtml", viewModel);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.AssetAdministrator},{ERoles.AssetManager},{ERoles.Accountant},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandAutopilotorIA)]
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AssetCheck(AssetCheckSettingsModel viewModel)
        {
            // Only the subject length is checked here, and a null subject passes because of the
            // null-conditional.
            if (viewModel.Subject?.Length > 255)
            {
                ModelState.AddModelError("Subject", Localization.FieldLongerThan255);
            }

            if (!ModelState.IsValid)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.AssetCheckSettingsIndex);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/web-asset-check");
                return View("~/Views/AssetCheck/Settings.cshtml", viewModel);
            }

            // Scripts are stripped after validation and right before mapping, so the error view
            // shows the text exactly as posted.
            viewModel.NotificationText = viewModel.NotificationText.StripJavaScript();
            var model = viewModel.ToAssetCheckSettings();
            assetSettingsService.SetAssetCheckSettings(model);

            // With NoRedirect the page stays open after a successful save: the translation check
            // is repeated after the save, and the same view is returned with the posted model
            // instead of a redirect.
            if (viewModel.NoRedirect)
            {
                var localizedNotifications = this.assetCheckService.GetLocalizedNotifications();
                if (localizedNotifications.Any(x => x.TextNeedsUpdate || x.SubjectNeedsUpdate))
                {
                    ModelState.AddModelError(nameof(AssetCheckSettingsModel.AutomaticSendPending), Localization.SendNotificationTranslationMissingWarning);
                }

                return View("~/Views/AssetCheck/Settings.cshtml", viewModel);
            }

            return RedirectToAction("Index", "SettingsAM");
        }

        #endregion

        #region ImportAssetsFromSccmSettings

        [OverrideAuthorization]
        [AccessAuthorize(Roles = $"{ERoles.Administrator},{ERoles.SettingsManager}", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AMandMEMC, HideInSaaS = true)]
        public ActionResult SccmConnections()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SccmConnectionsIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/ms-sccm-connections");

            // The view receives an empty SccmConnectionViewModel, and this action loads no
            // connection data.
            var viewModel = new SccmConnectionViewModel();

            return View("~/Views/Admin/SettingsAM/SccmConnections.cshtml", viewModel);
        }

        #endregion

        #region AutomaticMonitorCreation settings

        [HttpGet]
        public async Task<ActionResult> AutomaticMonitorCreationAsync(CancellationToken cancellationToken)
        {
            // Access is refused only when all three conditions hold: the discovery agent is not
            // activated, SaaS_HideSettings is set, and endpoint connectors are not activated. For
            // example, with the discovery agent off and settings hidden, activated endpoint
            // connectors still allow access. The POST and suggestion actions repeat the same
            // check.
            if (!ActivationHelper.IsDiscoveryAgentActivated && DbProperty.SaaS_HideSettings && !ActivationHelper.IsEndpointConnectorsActivated)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.AutomaticMonitorCreationIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/automatic-monitor-creation");

            // The stored settings hold only ids, so the initial scope objects and exception
            // classes are resolved to names and icons for the pickers.
            var settings = await this.automaticMonitorCreationService.GetSettingsAsync(cancellationToken);
            var viewModel = settings.ToViewModel();

            // Each lookup is skipped when its id list is empty, which leaves the initial list as
            // ToViewModel set it.
            if (settings.ScopeParentNodeIds.Any())
            {
                var objectScopes = await this.objectsService.GetObjectsAsync(settings.ScopeParentNodeIds, cancellationToken);
                // Node rows are mapped from intNodeId, txtName and lintIconId to the picker's Id,
                // Name and IconId.
                viewModel.ScopeObjectsInitial = objectScopes.Select(n => new SuggestDictModel() { Id = n.intNodeId, Name = n.txtName, IconId = n.lintIconId }).ToList();
            }

            if (settings.ExceptionClassIds.Any())
            {
                var exceptionClasses = await this.objectTypeService.GetSpecificClassSuggestionsAsync(settings.ExceptionClassIds, cancellationToken);
                // Class suggestions are read as dynamic values, and each item is cast member by
                // member to int?, string and int?; an item without one of these members throws at
                // run time.
                viewModel.ExceptionClassesInitial = exceptionClasses.Select((dynamic s) => new SuggestDictModel()
                {
                    Id = (int?)s.Id,
                    Name = (string)s.Name,
                    IconId = (int?)s.IconId
                }).ToList();
            }

            return View("~/Views/Admin/SettingsAM/AutomaticMonitorCreation/Index.cshtml", viewModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> AutomaticMonitorCreationAsync(
            AutomaticMonitorCreationViewModel viewModel,
            CancellationToken cancellationToken)
        {
            if (!ActivationHelper.IsDiscoveryAgentActivated && DbProperty.SaaS_HideSettings && !ActivationHelper.IsEndpointConnectorsActivated)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // The Selected scope needs at least one object. ScopeObjects arrives as one string and
            // counts as empty when it is null, empty or whitespace; other scope types skip this
            // check.
            if (viewModel.ScopeType == AutomaticMonitorCreationScope.Selected && string.IsNullOrWhiteSpace(viewModel.ScopeObjects))
            {
                ModelState.AddModelError(
                    nameof(viewModel.ScopeObjects),
                    Localization.SelectAtLeastOneObject);
            }

            if (!ModelState.IsValid)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.AutomaticMonitorCreationIndex);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/asset-management/settings/automatic-monitor-creation");
                return View("~/Views/Admin/SettingsAM/AutomaticMonitorCreation/Index.cshtml", viewModel);
            }

            // The settings are saved only after validation, and the request's cancellation token
            // is passed on to the service.
            await this.automaticMonitorCreationService.SetSettingsAsync(
                viewModel.ToSettingsModel(),
                cancellationToken);

            return RedirectToAction("Index", "SettingsAM");
        }

        [HttpPost]
        public async Task<JsonResult> SuggestObjectsForAutomaticMonitorCreationScopeAsync(
            SuggestQueryModel model,
            CancellationToken cancellationToken)
        {
            if (!ActivationHelper.IsDiscoveryAgentActivated && DbProperty.SaaS_HideSettings && !ActivationHelper.IsEndpointConnectorsActivated)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // Type selects the kind of request: "suggestion" searches objects by name, "value"
            // answers with an empty list, and any other value throws a 500 CustomHttpException
            // with an empty message.
            if (model.Type == "suggestion")
            {
                var suggestions = await this.objectsService.GetObjectsByNameAsync(
                    model.Query,
                    cancellationToken);

                var viewModels = new List<ObjectSuggestViewModel>();
                // At most 50 matches are returned, in the order the service yields them; for
                // example, 120 matches give the first 50.
                foreach (var item in suggestions.Take(50))
                {
                    viewModels.Add(new ObjectSuggestViewModel()
                    {
                        Id = item.Id,
                        Name = item.Name,
                        IconId = item.IconId,
                        Path = item.Path
                    });
                }

                return Json(viewModels);
            }
            else
            {
                if (model.Type == "value") 
                {
                    List<ObjectSuggestViewModel> viewModels = new List<ObjectSuggestViewModel>();
                    return Json(viewModels);
                }
                else
                {
                    throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
                }
            }
        }

        #endregion
    }
}
