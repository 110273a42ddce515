/*
 * Drives the administration page for an initial setup checklist of sections. The index action asks
 * the setup service for every section model and maps each one to a view model. The other actions,
 * posted per section from the page, save settings or enable tenant features through the Entra
 * service, set the section's status, then reload just that section and return its rendered partial
 * HTML in a JSON object keyed by the section id. Status is always written before the reload, so
 * the returned section is built after the change. GetViewModel is the one place every action uses
 * to turn a section model into a view model.
 */
using Mimerex.API.Common;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Identity.Client;
using Microsoft.Extensions.Logging;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.WebApp.ViewModels.Admin.InitialSetup;
using Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;
using System.Text.Json;
using System.Runtime;
using System.Diagnostics.CodeAnalysis;
using Mimerex.API.Internal;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Placed on the class, so it applies to all actions here, restricting them to the listed roles
    /// and the SDorAM module combination.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator, SettingsManager",
                     RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class InitialSetupController : Infrastructure.Controller
    {
        /// <summary>
        /// The setup service supplies section models, saves section settings and records each
        /// section's status; nearly every action calls it.
        /// </summary>
        private IInitialSetupService initialSetupService;
        private ILogger<ApplicationsController> logger;
        private readonly IEntraService entraService;
        private readonly IM365LicenseImportService m365LicenseImportService;

        /// <summary>
        /// Dependencies are injected; the base constructor receives the controller name and the
        /// admin application id.
        /// </summary>
        public InitialSetupController(IInitialSetupService initialSetupService,
                                      ILogger<ApplicationsController> logger,
                                      IEntraService entraService,
                                      IM365LicenseImportService m365LicenseImportService)
                     : base("InitialSetup", AppIds.Admin)
        {
            this.initialSetupService = initialSetupService;
            this.logger = logger;
            this.entraService = entraService;
            this.m365LicenseImportService = m365LicenseImportService;
        }

        public async Task<ActionResult> IndexAsync(CancellationToken cancellationToken)
        {
            // The linked source is cancelled when either the action's token or the request-aborted
            // token fires, so section loading stops in both cases.
            var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            // These ViewBag values are read by the shared layout; the setup page hides the
            // commands bar and uses its own surface class.
            ViewBag.ShowCommandsBar = false;
            ViewBag.PageContentClass = "layout__surface-undo";
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/initial-setup");

            // Sections reach the view in the order the service returns them.
            var model = new InitialSetupLayoutViewModel()
            {
                Sections = await LoadAllAsync(source)
            };

            return View("~/Views/Admin/InitialSetup/Index.cshtml", model);
        }

        /// <summary>
        /// Builds one view model per section model, keeping the service's order; if any model has
        /// an unmapped type, GetViewModel throws and the whole page fails.
        /// </summary>
        private async Task<List<InitialSetupSectionViewModel>> LoadAllAsync(CancellationTokenSource cancellationTokenSource)
        {
            var sectionModels = await initialSetupService.LoadAllAsync(cancellationTokenSource.Token);

            var sectionViewModels = new List<InitialSetupSectionViewModel>();
            foreach (var sectionModel in sectionModels)
            {
                var sectionViewModel = GetViewModel(sectionModel);
                sectionViewModels.Add(sectionViewModel);
            }

            return sectionViewModels;
        }

        private InitialSetupSectionViewModel GetViewModel(InitialSetupSectionBaseModel model)
        {
            // The status is read once per call and handed to every view model constructor,
            // whichever section type is matched.
            var completedStatus = DbProperty.InitialSetup_Status;

            // Type patterns are tried top to bottom and the first match wins, so a derived model
            // type would have to be listed above its base to get its own view model.
            switch (model)
            {
                case AdditionalStepsModel additionalStepsModel: 
                    return new AdditionalStepsSectionViewModel(additionalStepsModel, completedStatus);
                case ReportingModel reportingModel: 
                    return new ReportingViewModel(reportingModel, completedStatus);
                case MicrosoftIntuneModel intuneModel: 
                    return new MicrosoftIntuneSectionViewModel(intuneModel, completedStatus);
                case MicrosoftTeamsModel teamsModel: 
                    return new MicrosoftTeamsSectionViewModel(teamsModel, completedStatus);
                case OrganizationsDefaultsModel organizationsDefaultsSectionModel: 
                    return new OrganizationsDefaultsSectionViewModel(organizationsDefaultsSectionModel, completedStatus);
                case OutboundInboundEmailsModel outboundInboundEmailsModel: 
                    return new OutboundInboundEmailsSectionViewModel(outboundInboundEmailsModel, completedStatus);
                case RemoveSampleDataModel removeSampleDataModel: 
                    return new RemoveSampleDataViewModel(removeSampleDataModel, completedStatus);
                case ServiceCatalogModel catalogModel: 
                    return new ServiceCatalogSectionViewModel(catalogModel, completedStatus);
                case UserProvisioningModel userProvisioningModel: 
                    return new UserProvisioningSectionViewModel(userProvisioningModel, completedStatus);
                case MicrosoftLicensesModel microsoftLicensesModel: 
                    return new MicrosoftLicensesViewModel(microsoftLicensesModel, completedStatus);
                default:
                    // Any section model type not listed above ends here, so a new section needs
                    // its own case before it can be shown or saved.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the partial view directly rather than the JSON envelope the other section
        /// actions use.
        /// </summary>
        public async Task<ActionResult> SkipSection(InitialSetupSection section,
                                                    CancellationToken cancellationToken)
        {
            // The status is set first so the reloaded section model is built after the skip.
            initialSetupService.UpdateSectionStatus(section, InitialSetupStatus.Skipped);

            var sectionModel = await initialSetupService.LoadAsync(section, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return PartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel);
        }

        /// <summary>
        /// The defaults are saved outside the try block, so an exception there is not caught here
        /// and passes to the framework.
        /// </summary>
        public async Task<ActionResult> OrganizationsDefaultsSaveAsync(OrganizationsDefaultsModel model,
                                                                       CancellationToken cancellationToken)
        {
            initialSetupService.UpdateOrganizationDefaults(model);

            try
            {
                initialSetupService.UpdateSectionStatus(InitialSetupSection.OrganizationsDefaults, InitialSetupStatus.Completed);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return Json(new
                {
                    success = true,
                    sectionId = InitialSetupSection.OrganizationsDefaults.ToString()
                });
            }

            // The section is reloaded only after the Completed status has been written.
            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.OrganizationsDefaults, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            // This is the only handler that adds updated = true to its response.
            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.OrganizationsDefaults.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData),
                updated = true
            });
        }

        public async Task<ActionResult> SaveServiceCatalogAsync(string ServicesToSave,
                                                                string CatalogSelection = "simple",
                                                                CancellationToken cancellationToken = default)
        {
            // ServicesToSave must be a JSON array of integers, for example "[3,7]" gives the ids 3
            // and 7; a null value falls back to "[]" and gives an empty list. Malformed JSON
            // throws here, before the try block.
            var serviceIds = JsonSerializer.Deserialize<IEnumerable<int>>(ServicesToSave ?? "[]");
            // The comparison is exact and case-sensitive, so "Simple" or an empty string counts as
            // a custom catalog.
            var isSimpleCatalog = CatalogSelection == "simple";

            try
            {
                // Only a custom catalog saves the selected services; the rights setup below runs
                // for both choices.
                if (!isSimpleCatalog)
                {
                    await initialSetupService.SaveServiceCatalogAsync(serviceIds,
                                                                      cancellationToken);
                }

                // Rights are set up after the services are saved, so with a custom catalog they
                // can cover the services just created.
                await initialSetupService.SetupServiceRightsAsync(serviceIds,
                                                                  isSimpleCatalog,
                                                                  cancellationToken);
            }
            catch (Exception ex)
            {
                // On failure the section stays not completed and success is false. With a custom
                // catalog, services may already have been saved before the rights setup failed.
                logger.LogError(ex, ex.Message);
                return Json(new
                {
                    success = false,
                    sectionId = InitialSetupSection.ServiceCatalog.ToString()
                });
            }

            // The section is marked Completed only when both the catalog save and the rights setup
            // finished without throwing.
            initialSetupService.UpdateSectionStatus(InitialSetupSection.ServiceCatalog, InitialSetupStatus.Completed);

            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.ServiceCatalog, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.ServiceCatalog.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        public async Task<ActionResult> SaveOutboundInboundEmailsAsync(OutboundInboundEmailsModel model,
                                                                       CancellationToken cancellationToken)
        {
            // Each required field left null or empty adds its own model error, so the client can
            // flag all missing fields at once.
            if (string.IsNullOrEmpty(model.ApplicationClientId))
            {
                ModelState.AddModelError("ApplicationClientId", Localization.FillInThisField);
            }

            if (string.IsNullOrEmpty(model.ApplicationTenantId))
            {
                ModelState.AddModelError("ApplicationTenantId", Localization.FillInThisField);
            }

            if (string.IsNullOrEmpty(model.ClientSecret))
            {
                ModelState.AddModelError("ClientSecret", Localization.FillInThisField);
            }

            if (string.IsNullOrEmpty(model.MailboxAddress))
            {
                ModelState.AddModelError("MailboxAddress", Localization.FillInThisField);
            }

            if (string.IsNullOrEmpty(model.OutboundAddress))
            {
                ModelState.AddModelError("OutboundAddress", Localization.FillInThisField);
            }

            // True only when SD is not activated and AM is. For example, SD off and AM on gives
            // true; SD on gives false whatever AM is.
            bool isAmOnly = !ActivationHelper.IsSdActivated && ActivationHelper.IsAmActivated;
            // Zero is treated as no service chosen; the service id is required whenever the
            // installation is not AM-only.
            if (!isAmOnly && model.LoadIntoServiceId == 0)
            {
                ModelState.AddModelError("LoadIntoServiceId", Localization.FillInThisField);
            }

            // AM-only setups need just Mail.Send; otherwise Mail.ReadWrite is required as well.
            List<string> requiredPermissions = isAmOnly
                ? ["Mail.Send"]
                : ["Mail.Send", "Mail.ReadWrite"];

            // The permission check runs even when earlier fields failed, and its error is attached
            // to the ClientSecret field.
            if (!ApplicationToken.HasApplicationPermissions(model.ApplicationClientId,
                                                            model.ApplicationTenantId,
                                                            model.ClientSecret,
                                                            requiredPermissions))
            {
                // For example, with both permissions this yields "Mail.Send, Mail.ReadWrite" for
                // the message.
                var permissionsList = string.Join(", ", requiredPermissions);

                ModelState.AddModelError(
                    "ClientSecret",
                    string.Format(Localization.GraphApiPermissionsNotGranted, permissionsList, model.ApplicationClientId));
            }

            // Settings are saved and the section marked Completed only when no validation or
            // permission error was added.
            if (ModelState.IsValid)
            {
                try
                {
                    // The save is awaited before the status update, so the section is not marked
                    // Completed unless the save finished without throwing.
                    await initialSetupService.SaveOutboundInboundEmailsAsync(model, cancellationToken);

                    initialSetupService.UpdateSectionStatus(InitialSetupSection.OutboundInboundEmails, InitialSetupStatus.Completed);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, ex.Message);
                    return Json(new
                    {
                        success = true,
                        sectionId = InitialSetupSection.OutboundInboundEmails.ToString()
                    });
                }
            }
            else
            {
                // ViewBag shares storage with ViewData, and ViewData is passed to the partial
                // renderer below, so the Expand flag reaches the re-rendered section.
                ViewBag.Expand = true;
            }

            // The section is reloaded on both the valid and the invalid path; model errors travel
            // in ViewData to the rendered partial.
            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.OutboundInboundEmails, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            // Success reflects validation, so the client gets false and the re-rendered section
            // when any field or permission check failed.
            return Json(new
            {
                success = ModelState.IsValid,
                sectionId = InitialSetupSection.OutboundInboundEmails.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// Removes the sample data through the static SampleData helper and marks the section
        /// Completed only after the removal returns.
        /// </summary>
        public async Task<ActionResult> RemoveSampleDataAsync(CancellationToken cancellationToken)
        {
            try
            {
                SampleData.RemoveSampleData();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error while removing sample data during initial setup. Meesage: {ex.Message}");
                return Json(new
                {
                    success = true,
                    sectionId = InitialSetupSection.RemoveSampleData.ToString()
                });
            }

            // Reached only when RemoveSampleData did not throw.
            initialSetupService.UpdateSectionStatus(InitialSetupSection.RemoveSampleData, InitialSetupStatus.Completed);

            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.RemoveSampleData, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.RemoveSampleData.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// Marks user provisioning Completed unconditionally, without the feature, token or import
        /// checks that SaveUserProvisioningFeaturesAsync applies.
        /// </summary>
        public async Task<ActionResult> CompleteUserProvisioningNonEntraAsync(CancellationToken cancellationToken)
        {
            initialSetupService.UpdateSectionStatus(InitialSetupSection.UserProvisioning, InitialSetupStatus.Completed);

            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.UserProvisioning, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.UserProvisioning.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// Completes the reporting section with no other action and returns its re-rendered HTML.
        /// </summary>
        public async Task<ActionResult> CompleteReportingAsync(CancellationToken cancellationToken)
        {
            initialSetupService.UpdateSectionStatus(InitialSetupSection.Reporting, InitialSetupStatus.Completed);

            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.Reporting, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.Reporting.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// Completes the additional steps section with no other action and returns its re-rendered
        /// HTML.
        /// </summary>
        public async Task<ActionResult> CompleteAdditionalStepsAsync(CancellationToken cancellationToken)
        {
            initialSetupService.UpdateSectionStatus(InitialSetupSection.AdditionalSteps, InitialSetupStatus.Completed);

            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.AdditionalSteps, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.AdditionalSteps.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// Returns the dialog partial shown when the whole setup is finished.
        /// </summary>
        public ActionResult SetupCompletedWindow()
        {
            return PartialView("~/Views/Admin/InitialSetup/_Completed.cshtml");
        }

        /// <summary>
        /// Accepts only POST, since it changes a stored setting.
        /// </summary>
        [HttpPost]
        public ActionResult SetupCompleted()
        {
            // Clearing this stored flag is the only effect of the action.
            DbProperty.InitialSetup_Show = false;
            return Json(new
            {
                success = true
            });
        }

        /// <summary>
        /// The feature name is passed to the service as received; the response carries just the
        /// consentGranted flag.
        /// </summary>
        public async Task<ActionResult> GetConsentGrantedAsync(string feature, CancellationToken cancellationToken)
        {
            bool granted = await initialSetupService.IsConsentGrantedForFeatureAsync(feature, cancellationToken);
            return Json(new
            {
                consentGranted = granted
            });
        }

        /// <summary>
        /// Completes whichever section id the request names; a section whose model type has no case
        /// in GetViewModel makes this throw after the status has already been written.
        /// </summary>
        public async Task<ActionResult> CompleteSectionAsync(InitialSetupSection sectionId, CancellationToken cancellationToken)
        {
            initialSetupService.UpdateSectionStatus(sectionId, InitialSetupStatus.Completed);

            var sectionModel = await initialSetupService.LoadAsync(sectionId, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = sectionId.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// The service result is serialized to JSON as it is, with no envelope.
        /// </summary>
        public async Task<ActionResult> WasAnyUserImportedAsync(CancellationToken cancellationToken)
        {
            var result = await initialSetupService.WasAnyUserImportedAsync(cancellationToken);
            return Json(result);
        }

        /// <summary>
        /// Returns no result body; the client gets an empty response whatever happens.
        /// </summary>
        public async Task EnableFeature(string dbColumn, CancellationToken cancellationToken)
        {
            // "TeamsNotifications" returns at once, so no tenant lookup or feature call happens
            // for it.
            if (dbColumn == "TeamsNotifications")
            {
                return;
            }
            // The tenant id is looked up on every call and the column name is passed through as
            // the feature name.
            var tenantId = await entraService.GetDefaultTenantIdAsync(cancellationToken);
            entraService.EnableFeature(dbColumn, tenantId);

            // The license import starts only after the feature has been enabled, the same order as
            // SaveMicrosoftLicensesFeature.
            if (dbColumn == "M365Licenses")
            {
                m365LicenseImportService.RunImportLicenses();
            }
        }

        /// <summary>
        /// Each true flag enables one named feature; a false flag disables nothing, it just skips
        /// that feature.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> SaveUserProvisioningFeaturesAsync(
            bool PortraitsEnabled,
            bool UserPresenceEnabled,
            bool AutomaticRepliesEnabled,
            bool CalendarEnabled,
            bool ShiftsEnabled,
            CancellationToken cancellationToken)
        {
            try
            {
                // The default tenant id is fetched once and reused for each feature enabled below.
                var tenantId = await entraService.GetDefaultTenantIdAsync(cancellationToken);

                if (PortraitsEnabled)
                {
                    entraService.EnableFeature("UserPortraits", tenantId);
                }
                if (UserPresenceEnabled)
                {
                    entraService.EnableFeature("UserPresence", tenantId);
                }
                if (AutomaticRepliesEnabled)
                {
                    entraService.EnableFeature("AutomaticReplies", tenantId);
                }
                if (CalendarEnabled)
                {
                    entraService.EnableFeature("Calendar", tenantId);
                }
                if (ShiftsEnabled)
                {
                    entraService.EnableFeature("Shifts", tenantId);
                }

                // Both checks run after the features are enabled, regardless of which flags were
                // set.
                var anyUserImported = await initialSetupService.WasAnyUserImportedAsync(cancellationToken);
                var secretTokenGenerated = await initialSetupService.WasSecretTokenGeneratedAsync(cancellationToken);

                // Completion needs a generated secret token plus either an imported user or at
                // least one enabled flag. For example, a token with no users and all flags false
                // leaves the status unchanged, and a missing token with Calendar true enables
                // Calendar but does not complete the section.
                if (secretTokenGenerated && (anyUserImported|| PortraitsEnabled || UserPresenceEnabled || AutomaticRepliesEnabled || CalendarEnabled || ShiftsEnabled))
                {
                    initialSetupService.UpdateSectionStatus(InitialSetupSection.UserProvisioning, InitialSetupStatus.Completed);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return Json(new
                {
                    success = true,
                    sectionId = InitialSetupSection.UserProvisioning.ToString()
                });
            }

            // The section is reloaded whether or not its status changed, so the client always gets
            // its current state.
            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.UserProvisioning, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.UserProvisioning.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// Enables Intune only when the flag is true, but marks the section Completed either way.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> SaveMicrosoftIntuneFeature(bool IntuneEnabled, CancellationToken cancellationToken)
        {
            try
            {
                var tenantId = await entraService.GetDefaultTenantIdAsync(cancellationToken);

                if (IntuneEnabled)
                {
                    entraService.EnableFeature("Intune", tenantId);
                }

                // Runs after the optional enable, so the status is not written if the tenant
                // lookup or enable throws.
                initialSetupService.UpdateSectionStatus(InitialSetupSection.MicrosoftIntune, InitialSetupStatus.Completed);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return Json(new
                {
                    success = true,
                    sectionId = InitialSetupSection.MicrosoftIntune.ToString()
                });
            }

            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.MicrosoftIntune, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.MicrosoftIntune.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// Marks the Teams section Completed and returns its re-rendered HTML.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> SaveMicrosoftTeamsFeature(bool NotificationsEnabled, CancellationToken cancellationToken)
        {
            try
            {
                initialSetupService.UpdateSectionStatus(InitialSetupSection.MicrosoftTeams, InitialSetupStatus.Completed);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return Json(new
                {
                    success = true,
                    sectionId = InitialSetupSection.MicrosoftTeams.ToString()
                });
            }

            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.MicrosoftTeams, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.MicrosoftTeams.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }

        /// <summary>
        /// When the flag is true the feature is enabled before the license import runs; the section
        /// is marked Completed whether or not the flag is set.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> SaveMicrosoftLicensesFeature(bool M365LicensesEnabled, CancellationToken cancellationToken)
        {
            try
            {
                var tenantId = await entraService.GetDefaultTenantIdAsync(cancellationToken);

                if (M365LicensesEnabled)
                {
                    entraService.EnableFeature("M365Licenses", tenantId);
                    m365LicenseImportService.RunImportLicenses();
                }

                // Reached only if the tenant lookup and, when requested, the enable and import did
                // not throw.
                initialSetupService.UpdateSectionStatus(InitialSetupSection.MicrosoftLicenses, InitialSetupStatus.Completed);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return Json(new
                {
                    success = true,
                    sectionId = InitialSetupSection.MicrosoftLicenses.ToString()
                });
            }

            var sectionModel = await initialSetupService.LoadAsync(InitialSetupSection.MicrosoftLicenses, cancellationToken);
            var sectionViewModel = GetViewModel(sectionModel);

            return Json(new
            {
                success = true,
                sectionId = InitialSetupSection.MicrosoftLicenses.ToString(),
                html = RenderPartialView("~/Views/Admin/InitialSetup/_Section.cshtml", sectionViewModel, ViewData)
            });
        }
    }
}
