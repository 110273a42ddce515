/*
 * Administrator-only MVC controller that manages Microsoft Entra tenant records and their
 * per-tenant features. Index routes by tenant count: with none it goes to the add form, with
 * exactly one it goes straight to that tenant's features, and otherwise it shows the list. The
 * Edit actions add or change a tenant, and a second tenant can be added only when the
 * EntraCopilotConnect module is activated. SetFeatures and the permission endpoints load and save
 * feature settings through the entra service and answer client-side modals with JSON. The
 * remaining actions remove tenants, issue secret tokens, and build a downloadable PowerShell
 * script that grants the tenant's application read access to a SharePoint site.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Setting;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.Settings;
using Microsoft.AspNetCore.Mvc;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Mimerex.WebApp.Models;
using System;
using System.Collections.Generic;
using Mimerex.Global;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Every action requires the Administrator role and the SDorAM module combination, and the add
    /// paths in Edit apply an extra module check on top of this.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class EntraController : Infrastructure.Controller
    {
        private IEntraService _entraService;
        private IEntraRepository _entraRepository;
        private ICommandsWrapperService _commandsWrapperService;

        public EntraController(IEntraService entraService, IEntraRepository entraRepository,
            ICommandsWrapperService commandsWrapperService)
            : base("Entra", AppIds.Admin)
        {
            _entraService = entraService;
            _entraRepository = entraRepository;
            _commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index()
        {
            // The tenant list comes from the static MSEntraTenant.GetAll, while the counts used
            // elsewhere come from the repository.
            var tenatns = MSEntraTenant.GetAll();
            if (tenatns == null || tenatns.Count() == 0)
            {
                // With no tenants, Edit is reached without an id, so it opens the add form.
                return RedirectToAction("Edit", null);
            }

            if (tenatns != null && tenatns.Count() == 1)
            {
                // A single tenant skips the list and opens its feature page directly.
                return RedirectToAction("SetFeatures", new { id = tenatns.First().id });
            }

            EntraViewModel viewModel = new EntraViewModel();
            // The tenant count goes into the command helper so the page's commands can depend on
            // how many tenants exist.
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.EntraIndex,
                            new EntraCommandsHelper()
                            {
                                TenantsCount = _entraRepository.GetEntraTenantsCount()
                            });
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/microsoft-entra-id");
            return PartialView("~/Views/Admin/Entra/Index.cshtml", viewModel);
        }

        public ActionResult Edit(int? id)
        {
            EditEntraViewModel viewModel = new EditEntraViewModel();
            if (id != null)
            {
                // GetById replaces the blank model, and a null result raises
                // EntityNotFoundException instead of showing an empty form.
                viewModel = viewModel.GetById(id.Value);
                if (viewModel == null)
                    throw new EntityNotFoundException(id.Value);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/microsoft-entra-id/edit");
            }
            else if (_entraRepository.GetEntraTenantsCount() < 1 ||
                Activation.IsModuleActivated((ModuleId.EntraCopilotConnect)))
            {
                // This branch is the add case: the first tenant can always be added, but a further
                // one needs EntraCopilotConnect activated, and any other case falls through to
                // Forbid.
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/microsoft-entra-id/add");
            }
            else
                return Forbid();
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            return View("~/Views/Admin/Entra/Edit.cshtml", viewModel);
        }

        public ActionResult SetFeatures(int id)
        {
            var model = _entraService.GetFeaturesModel(id, true);
            var viewModel = model.ToEntraFeaturesViewModel();
            viewModel.TenantsCount = _entraRepository.GetEntraTenantsCount();
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/microsoft-entra-id/set-features");
            // With several tenants only the submit/OK commands are shown, while a single tenant
            // gets its own command set built from the id.
            if (viewModel.TenantsCount > 1)
            {
                ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            }
            else
            {
                ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.EntraFeaturesSingleTenant, id);
            }
            return View("~/Views/Admin/Entra/SetFeatures.cshtml", viewModel);
        }

        [HttpPost]
        public ActionResult SetFeatures(EntraFeaturesViewModel viewModel)
        {
            var featuresModel = viewModel.ToEntraFeaturesModel();
            // After saving, the popup redirect happens only when the module is activated and the
            // form came from a popup; otherwise control returns to the Settings index rather than
            // this controller's Index.
            _entraService.SaveFeatures(featuresModel);
            if (Activation.IsModuleActivated(ModuleId.EntraCopilotConnect) &&
                    viewModel.IsPopup)
                return RedirectToAction("Index", "PopupEmpty", new { id = featuresModel.Id, modulePopup = "entra" });
            return RedirectToAction("Index", "Settings");
        }

        public ActionResult FeaturePermissionStatus(int id, string dbColumn)
        {
            // An unknown column makes CreateFeatureModel return null, which turns into an
            // ArgumentException naming dbColumn.
            var featureModel = _entraService.CreateFeatureModel(id, dbColumn)
                ?? throw new ArgumentException($"Feature '{dbColumn}' not found", nameof(dbColumn));

            bool isAutoEnabled = featureModel.AutoEnabled;
            bool requiresAdditionalConfiguration = featureModel.RequiresAdditionalConfiguration;
            // Permissions count as present whenever MissingRights returns false.
            bool hasPermissions = !_entraService.MissingRights(featureModel);

            string message;
            if (hasPermissions)
            {
                // For example, when the rights are present and extra configuration is needed, the
                // message is FeaturePermissionGrantedAdditionalSettings with the feature label
                // filled in.
                var messageFormat = requiresAdditionalConfiguration
                    ? Localization.FeaturePermissionGrantedAdditionalSettings
                    : Localization.FeaturePermissionsGranted;

                message = string.Format(messageFormat, featureModel.Label);
            }
            else
            {
                // The message is HTML: each section is joined with two <br> tags, and it names the
                // application id from the AAD setting for this feature's application type and
                // tenant.
                var aadSetting = ProviderSetting.WebServiceAuthenticationProvider
                    .GetAadSetting(featureModel.ApplicationType, featureModel.TenantId);
                message = Localization.FeaturePermissionsNotVerified + "<br><br>"
                    + string.Format(Localization.FeaturePermissionsCheck, aadSetting.ApplicationId);

                var requiredApplicationPermissions = _entraService.GetApplicationPermissions(featureModel);
                // Each required-permission section is added only when the service returns a
                // non-empty string, so with both empty the message has just the two opening parts.
                if (!string.IsNullOrEmpty(requiredApplicationPermissions))
                {
                    message += "<br><br>" + string.Format(Localization.FeatureRequiredApplicationPermissions,
                        requiredApplicationPermissions);
                }

                var requiredDelegatedPermissions = _entraService.GetDelegatedPermissions(featureModel);
                if (!string.IsNullOrEmpty(requiredDelegatedPermissions))
                {
                    message += "<br><br>" + string.Format(Localization.FeatureRequiredDelegatedPermissions,
                        requiredDelegatedPermissions);
                }
            }

            // The client reads these exact camelCase property names.
            return Json(new
            {
                isPermissionsAssigned = hasPermissions,
                modalMessage = message,
                requiresAdditionalConfiguration = requiresAdditionalConfiguration,
                autoEnabled = isAutoEnabled
            });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EnableFeature(int id, string dbColumn)
        {
            // The service takes the column first and the id second, the reverse of this action's
            // parameters, and the action returns 1 whenever the call does not throw.
            _entraService.EnableFeature(dbColumn, id);
            return Json(1);
        }


        [HttpPost]
        public ActionResult Edit(EditEntraViewModel model)
        {
            // A null tenant id skips the length check here and is caught by the empty check below,
            // while a 41-character id fails with StringMaxLength formatted with an empty string
            // and 40.
            if (model.AzureTenantId?.Length > 40)
                ModelState.AddModelError(nameof(model.AzureTenantId), string.Format(Localization.StringMaxLength, string.Empty, 40));

            if (string.IsNullOrEmpty(model.AzureTenantId))
                ModelState.AddModelError(nameof(model.AzureTenantId), Localization.FillInThisField);

            // The checks do not return early, so the form shows every error at once.
            if (model.TenantIdAlreadyExists(model.Id, model.AzureTenantId))
                ModelState.AddModelError(nameof(model.AzureTenantId), Localization.TenantAlreadyAdded);

            if (string.IsNullOrEmpty(model.Name))
                ModelState.AddModelError(nameof(model.Name), Localization.FillInThisField);

            // The add restriction from the GET action is enforced again here because a POST can
            // arrive without passing through that action, and it returns Forbid even when the
            // other input is invalid.
            if (model.Id == null && _entraRepository.GetEntraTenantsCount() >= 1 &&
                !Activation.IsModuleActivated((ModuleId.EntraCopilotConnect)))
            {
                return Forbid();
            }

            if (ModelState.IsValid)
            {
                // Save returns the record id, which the popup redirect passes on.
                int id = model.Save();
                if (model.IsPopup)
                    return RedirectToAction("Index", "PopupEmpty", new { id, modulePopup = "entra" });
                // Index then routes again by tenant count.
                return RedirectToAction("Index");
            }

            // ViewBag does not survive between requests, so the help link and commands are rebuilt
            // before the posted model is shown again with its errors.
            if (model.Id != null)
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/microsoft-entra-id/edit");
            else
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/settings/microsoft-entra-id/add");
            ViewBag.Navigation = _commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            return View("~/Views/Admin/Entra/Edit.cshtml", model);
        }

        [HttpPost]
        public ActionResult Remove(IEnumerable<int> ids)
        {
            // An empty id list deletes nothing but still returns a result based on the count.
            if (ids.Any())
                new EditEntraViewModel().Remove(ids);

            var tenantsCount = _entraRepository.GetEntraTenantsCount();
            // With two or more tenants left, the list stays as it is; with fewer, the client gets
            // Index's URL, which then leads to SetFeatures when one tenant remains or to Edit when
            // none remain.
            if (tenantsCount >= 2)
                return Json(1);
            return Json(new { Url = Url.Action("Index") });
        }

        public ActionResult GenerateToken(int id)
        {
            // Ids of zero or below return an empty result instead of the modal.
            if (id > 0)
            {
                var viewModel = new GenerateTokenViewModel().Load(id);
                return PartialView("~/Views/Admin/Entra/_GenerateTokenModal.cshtml", viewModel);
            }
            return new EmptyResult();
        }

        [HttpPost]
        public JsonResult GenerateScimSecretToken(int id)
        {
            var viewModel = new GenerateTokenViewModel().GenerateSecret(id);
            // This relies on GenerateSecret setting LastGenerated, because reading .Value on a
            // null throws; the date is converted to the user's local time and formatted with the
            // default ToString.
            return Json(new { viewModel.Token, date = viewModel.LastGenerated.Value.ToUserLocal().ToString() });
        }

        [HttpGet]
        public ActionResult GetSharePointPermissionScript(int id)
        {
            // The flag passed here is false, unlike the true passed by SetFeatures.
            var model = _entraService.GetFeaturesModel(id, false);
            var viewModel = model.ToEntraFeaturesViewModel();
            var sharePointPermModel = viewModel.KnowledgeBaseSharepointIndex.SharePointPermissions;

            // In this verbatim interpolated string, doubled braces produce PowerShell's literal
            // braces and doubled quotes produce literal quotes, so only SiteId and ApplicationId
            // are filled in.
            string scriptContent = $@"$siteId = ""{sharePointPermModel.SiteId}""
$params = @{{
    roles = @(
        ""read""
    )
    grantedTo = @{{
        application = @{{
            id = ""{sharePointPermModel.ApplicationId}""
            displayName = ""MIMEREX Sharepoint Indexer""
        }}
    }}
}}

if (-not (Get-Module -ListAvailable -Name Microsoft.Graph.Sites)) {{
    Install-Module -Name Microsoft.Graph.Sites -Scope CurrentUser -Repository PSGallery -Force
}}

Import-Module Microsoft.Graph.Sites
Connect-MgGraph -Scopes ""Sites.FullControl.All""
$permission = New-MgSitePermission -SiteId $siteId -BodyParameter $params
Write-Host ""Permission Id: $($permission.Id)""
Write-Host ""Application Id: $($permission.GrantedToIdentities.application.id)""
Write-Host ""Display Name: $($permission.GrantedToIdentities.application.displayName)""
Write-Host ""Role: $($permission.Roles -join ', ')""";

            // Encoding.UTF8.GetBytes writes no byte-order mark, so the script starts directly with
            // its first character.
            var bytes = Encoding.UTF8.GetBytes(scriptContent);
            var stream = new System.IO.MemoryStream(bytes);

            // The octet-stream type together with a file name makes the browser download the
            // script instead of showing it.
            return File(stream, "application/octet-stream", "GrantSiteReadPermission.ps1");
        }
    }
}
