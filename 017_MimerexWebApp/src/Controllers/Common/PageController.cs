/*
 * Serves several pages: a wrapper that checks whether a URL's domain may be shown and framed,
 * internal-only demo pages for form controls and a modal dialog, an administrator screen that
 * compares and synchronizes certified applications, a telemetry dump, and a build-version probe.
 * Most actions first test DbProperty.Mimerex_Internal and answer 404 when it is false. The
 * component demos keep no state: GET builds a prefilled view model, and POST echoes the bound
 * values back as titled string tables. Application sync reads status and installed lists from the
 * static Application API, then either renders them as JSON for the view or applies the sync,
 * re-enables and compiles affected apps, and redirects.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Internal;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin.Applications;
using Mimerex.WebApp.ViewModels.Admin.Telemetry;
using Mimerex.WebApp.ViewModels.Common.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Common
{
    /// <summary>
    /// Class-level access rule requiring the SD-or-AM custom-apps module combination;
    /// ApplicationSync, Telemetry and WebAppBuildVersionAsync add OverrideAuthorization and
    /// attributes of their own.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAMCustomApps)]
    public class PageController : Infrastructure.Controller
    {
        /// <summary>
        /// pageService answers the domain checks for IndexAsync, appService compiles apps after a
        /// sync, and apiDatabaseService is called by the build-version action.
        /// </summary>
        private readonly IPageService pageService;
        private readonly IAppService appService;
        private readonly IDatabaseService apiDatabaseService;

        public PageController(IPageService pageService, IAppService appService, IDatabaseService apiDatabaseService)
            : base("tickets", AppIds.SD)
        {
            this.pageService = pageService;
            this.appService = appService;
            this.apiDatabaseService = apiDatabaseService;
        }

        /// <summary>
        /// Both domain checks are evaluated, the synchronous one and the asynchronous iframe one,
        /// before the view renders, so the view gets both answers even when the first is false; the
        /// url is passed on unchanged.
        /// </summary>
        public async Task<ActionResult> IndexAsync(string url, CancellationToken cancellationToken)
        {
            PageModel model = new PageModel()
            {
                Url = url,
                IsDomainAllowed = pageService.IsDomainAllowed(url),
                IsDomainInIframeAllowed = await pageService.IsDomainInIframeAllowedAsync(url, cancellationToken)
            };

            return View(model);
        }

        public ActionResult Fluent()
        {
            // Outside internal deployments the page answers 404, the same as an unknown route.
            if (!DbProperty.Mimerex_Internal)
            {
                return NotFound();
            }
            return View("~/Views/Page/Fluent.cshtml");
        }

        public async Task<ActionResult> ComponentsAsync()
        {
            if (!DbProperty.Mimerex_Internal)
            {
                return NotFound();
            }
            // Only the completed task is awaited, so the method does no asynchronous work.
            await Task.CompletedTask;

            // Prefilled values let each control variant render filled on first load; the POST
            // overload restores the disabled and read-only ones with the same literals, so the two
            // places must be kept in step.
            var viewModel = new ComponentsViewModel
            {
                // form-grid fields
                GridFirstName = "John",
                GridLastName = "Doe",
                GridTextArea = "Sample text",
                GridNotes = "Some notes",
                GridDropDown = "option2",
                GridCheckbox = true,
                GridSuggestId = 37,
                GridSuggestIds = "4",

                // a3-control-text
                TextInputDefault = "Test",
                TextInputRequired = "Required value",
                TextInputEmail = "user@example.com",
                TextInputWithPattern = "ABC-123",
                TextInputMaxLength = "Short",
                TextInputReadOnly = "This value is read-only",
                TextInputDisabled = "Disabled value",

                // a3-control-float
                FloatInputDefault = 3.14,
                FloatInputRequired = 99.9,
                FloatInputDisabled = 42.0,

                // a3-control-textarea
                TextAreaDefault = "Default text",
                TextAreaAutoresize = "Auto-resize text\nLine 2\nLine 3",
                TextAreaRequired = "Required text",
                TextAreaDisabled = "Disabled text",

                // a3-control-checkbox
                CheckboxDefault = true,
                CheckboxWithHelp = false,
                CheckboxSwitch = true,

                // a3-control-select
                DropDownDefault = "option2",
                DropDownRequired = "option1",
                DropDownDisabled = "option3",

                // a3-control-radio-button-and-label
                RadioDefault = 1,
                RadioHorizontal = 0,

                // a3-control-suggest
                SuggestSingle = 37,
                SuggestMultiple = "4",

                // a3-control-star-rating
                RatingDefault = 3,
                RatingBrand = 4,
                RatingMarigold = 5,
                RatingCustomIcon = 2,
                RatingMaxTen = 7,
                RatingRequired = 0,
                RatingDisabled = 4,

                // a3-control-html-editor
                HtmlEditorDefault = "<p>Hello <strong>world</strong></p>",
                HtmlEditorAct = "<p>Mentions, translation and KB enabled</p>",
                HtmlEditorMinimalized = "<p>Minimalized editor</p>",
                HtmlEditorDisabled = "<p>Disabled editor</p>"
            };

            return View("~/Views/Page/Components.cshtml", viewModel);
        }

        /// <summary>
        /// Model binding fills viewModel from the posted form; the action does no validation and
        /// always re-renders the same view with the bound values plus a summary.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ComponentsAsync(ComponentsViewModel viewModel)
        {
            await Task.CompletedTask;

            // Repopulate all selects (DropDownList, RadioItems) so dropdowns and radio-groups do not end empty after POST
            var demoData = new ComponentsViewModel();
            viewModel.DropDownList = demoData.DropDownList;
            viewModel.RadioItems = demoData.RadioItems;

            // a3-field-readonly / a3-control-disabled / a3-control-html-editor-readonly don't post a value -
            // restore submitted defaults so the rendered grayed-out controls stay non-empty.
            viewModel.TextInputReadOnly = "This value is read-only";
            viewModel.TextInputDisabled = "Disabled value";
            viewModel.TextAreaDisabled = "Disabled text";
            viewModel.DropDownDisabled = "option3";
            viewModel.FloatInputDisabled = 42.0;
            viewModel.HtmlEditorDisabled = "<p>Disabled editor</p>";
            viewModel.RatingDisabled = 4;

            // Lets the view tell a post-back from the first GET. In the summary below, null
            // strings show as the literal "(null)", nullable dates use yyyy-MM-dd or yyyy-MM-dd
            // HH:mm, and numbers use culture-dependent ToString, so 3.14 may show as "3,14". A
            // non-nullable number left unset shows its default, e.g. 0. Disabled and read-only
            // fields are left out of the summary. Because the dictionaries use indexer
            // initializers, a repeated key would overwrite the earlier value instead of throwing.
            viewModel.IsSubmitted = true;
            // Convert posted values into a list for rendering
            viewModel.SubmittedValues = new List<SubmittedComponentsViewModel>
            {
                new SubmittedComponentsViewModel { Title = "Form Grid", Values = new Dictionary<string, string>
                {
                    ["GridFirstName"] = viewModel.GridFirstName ?? "(null)",
                    ["GridLastName"] = viewModel.GridLastName ?? "(null)",
                    ["GridTextArea"] = viewModel.GridTextArea ?? "(null)",
                    ["GridDropDown"] = viewModel.GridDropDown ?? "(null)",
                    ["GridCheckbox"] = viewModel.GridCheckbox.ToString(),
                    ["GridSuggestId"] = viewModel.GridSuggestId.ToString(),
                    ["GridSuggestIds"] = viewModel.GridSuggestIds ?? "(null)",
                    ["GridDateOnly"] = viewModel.GridDateOnly?.ToString("yyyy-MM-dd") ?? "(null)",
                    ["GridDateAndTime"] = viewModel.GridDateAndTime?.ToString("yyyy-MM-dd HH:mm") ?? "(null)",
                }},
                new SubmittedComponentsViewModel { Title = "TextInput", Values = new Dictionary<string, string>
                {
                    ["TextInputDefault"] = viewModel.TextInputDefault ?? "(null)",
                    ["TextInputRequired"] = viewModel.TextInputRequired ?? "(null)",
                    ["TextInputEmail"] = viewModel.TextInputEmail ?? "(null)",
                    ["TextInputWithPattern"] = viewModel.TextInputWithPattern ?? "(null)",
                    ["TextInputMaxLength"] = viewModel.TextInputMaxLength ?? "(null)",
                }},
                new SubmittedComponentsViewModel { Title = "FloatInput", Values = new Dictionary<string, string>
                {
                    ["FloatInputDefault"] = viewModel.FloatInputDefault.ToString(),
                    ["FloatInputRequired"] = viewModel.FloatInputRequired.ToString(),
                    ["FloatInputWithPlaceholder"] = viewModel.FloatInputWithPlaceholder.ToString(),
                }},
                new SubmittedComponentsViewModel { Title = "TextArea", Values = new Dictionary<string, string>
                {
                    ["TextAreaDefault"] = viewModel.TextAreaDefault ?? "(null)",
                    ["TextAreaAutoresize"] = viewModel.TextAreaAutoresize ?? "(null)",
                    ["TextAreaWithPlaceholder"] = viewModel.TextAreaWithPlaceholder ?? "(null)",
                    ["TextAreaRequired"] = viewModel.TextAreaRequired ?? "(null)",
                }},
                new SubmittedComponentsViewModel { Title = "Checkbox", Values = new Dictionary<string, string>
                {
                    ["CheckboxDefault"] = viewModel.CheckboxDefault.ToString(),
                    ["CheckboxWithHelp"] = viewModel.CheckboxWithHelp.ToString(),
                    ["CheckboxIndeterminate"] = viewModel.CheckboxIndeterminate.ToString(),
                    ["CheckboxSwitch"] = viewModel.CheckboxSwitch.ToString(),
                }},
                new SubmittedComponentsViewModel { Title = "Dropdown", Values = new Dictionary<string, string>
                {
                    ["DropDownDefault"] = viewModel.DropDownDefault ?? "(null)",
                    ["DropDownRequired"] = viewModel.DropDownRequired ?? "(null)",
                }},
                new SubmittedComponentsViewModel { Title = "RadioGroup", Values = new Dictionary<string, string>
                {
                    ["RadioDefault"] = viewModel.RadioDefault.ToString(),
                    ["RadioHorizontal"] = viewModel.RadioHorizontal.ToString(),
                }},
                new SubmittedComponentsViewModel { Title = "SuggestBox", Values = new Dictionary<string, string>
                {
                    ["SuggestSingle"] = viewModel.SuggestSingle.ToString(),
                    ["SuggestMultiple"] = viewModel.SuggestMultiple ?? "(null)",
                }},
                new SubmittedComponentsViewModel { Title = "DateTime", Values = new Dictionary<string, string>
                {
                    ["DateOnlyField"] = viewModel.DateOnlyField?.ToString("yyyy-MM-dd") ?? "(null)",
                    ["DateAndTimeField"] = viewModel.DateAndTimeField?.ToString("yyyy-MM-dd HH:mm") ?? "(null)",
                    ["DateWithMinField"] = viewModel.DateWithMinField?.ToString("yyyy-MM-dd HH:mm") ?? "(null)",
                }},
                new SubmittedComponentsViewModel { Title = "Rating", Values = new Dictionary<string, string>
                {
                    ["RatingDefault"] = viewModel.RatingDefault.ToString(),
                    ["RatingBrand"] = viewModel.RatingBrand.ToString(),
                    ["RatingMarigold"] = viewModel.RatingMarigold.ToString(),
                    ["RatingCustomIcon"] = viewModel.RatingCustomIcon.ToString(),
                    ["RatingMaxTen"] = viewModel.RatingMaxTen.ToString(),
                    ["RatingRequired"] = viewModel.RatingRequired.ToString(),
                }},
                new SubmittedComponentsViewModel { Title = "HtmlEditor", Values = new Dictionary<string, string>
                {
                    ["HtmlEditorDefault"] = viewModel.HtmlEditorDefault ?? "(null)",
                    ["HtmlEditorAct"] = viewModel.HtmlEditorAct ?? "(null)",
                    ["HtmlEditorMinimalized"] = viewModel.HtmlEditorMinimalized ?? "(null)",
                }},
            };

            return View("~/Views/Page/Components.cshtml", viewModel);
        }

        /// <summary>
        /// Returns only the partial so the dialog markup can be loaded into a modal.
        /// </summary>
        public async Task<ActionResult> ComponentsDialog()
        {
            if (!DbProperty.Mimerex_Internal)
            {
                return NotFound();
            }

            await Task.CompletedTask;

            var viewModel = new ComponentsDialogViewModel();
            return PartialView("~/Views/Page/_ComponentsDialog.cshtml", viewModel);
        }

        /// <summary>
        /// The anti-forgery filter rejects posts that lack a valid token before the action body
        /// runs.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> ComponentsDialog(ComponentsDialogViewModel viewModel)
        {
            await Task.CompletedTask;

            // Repopulate category dropdown (not in POST)
            viewModel.DialogCategoryList = new ComponentsDialogViewModel().DialogCategoryList;

            // The category list is restored before this check so that re-rendering with errors
            // still fills the dropdown; invalid input returns the partial with its ModelState
            // errors, not an error status.
            if (!ModelState.IsValid)
            {
                return PartialView("~/Views/Page/_ComponentsDialog.cshtml", viewModel);
            }

            // Save-and-close answers 204 with an HX-Trigger header, so htmx raises the client
            // event closeModalAfterSave and swaps in no content.
            if (viewModel.SaveAndClose)
            {
                Response.Headers.Append("HX-Trigger", "closeModalAfterSave");
                return NoContent();
            }

            // Plain save keeps the dialog open and echoes the values; the deadline uses a 24-hour
            // clock, so a 2:05 PM deadline ends in 14:05.
            viewModel.IsSubmitted = true;
            viewModel.SubmittedValues = new Dictionary<string, string>
            {
                ["DialogName"] = viewModel.DialogName ?? "(null)",
                ["DialogCategory"] = viewModel.DialogCategory ?? "(null)",
                ["DialogPersonId"] = viewModel.DialogPersonId.ToString(),
                ["DialogDeadline"] = viewModel.DialogDeadline?.ToString("yyyy-MM-dd HH:mm") ?? "(null)",
            };

            return PartialView("~/Views/Page/_ComponentsDialog.cshtml", viewModel);
        }

        /// <summary>
        /// On top of the module rule, this action's own attribute requires the Administrator role.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAMCustomApps)]
        public async Task<ActionResult> ApplicationSync(bool sync = false, CancellationToken cancellationToken = default)
        {
            if (!DbProperty.Mimerex_Internal)
            {
                return NotFound();
            }

            // The linked source cancels when either the caller's token or a client disconnect
            // fires; only the sync call uses it, and the reads around it use the plain token.
            CancellationTokenSource cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            // Flag for the view or layout to hide the commands bar on this screen.
            ViewBag.ShowCommandsBar = false;

            if (sync)
            {
                // Read before syncing, so the list records which apps existed and were enabled
                // before the sync changed anything.
                IEnumerable<API.Common.Model.Database.App> installedHistory = await Application.GetInstalledCertifiedAppsAsync(cancellationToken);

                // Only entries flagged Update or Install are revisited below.
                List<RemoteApplication> uiEntries = await Application.SyncCertifiedAppsAsync(cancellationSource.Token);

                foreach (RemoteApplication app in uiEntries.Where(app => app.Update || app.Install))
                {
                    // Because && binds tighter than ||, a row matches when its non-null UniqueId
                    // equals the app's, or when the names are equal whatever the ids; a row with a
                    // different id but the same name still matches, and FirstOrDefault takes the
                    // first match.
                    var hist = installedHistory.FirstOrDefault(hist => hist.UniqueId.HasValue && hist.UniqueId == app.UniqueId || hist.Name == app.Name);

                    // An app is allowed and recompiled if its earlier row was enabled or the
                    // remote entry is enabled; when no row matched, hist is null and the ?. ==
                    // true test counts as false.
                    if (hist?.IsEnabled == true || app.Enabled)
                    {
                        Application.AllowOrBlock(app.Id, true);
                        appService.Compile(app.Id);
                    }
                }

                // Redirecting to the plain GET keeps a browser refresh from repeating the sync and
                // shows the updated status.
                return RedirectToAction("ApplicationSync");
            }
            else
            {
                AppSyncViewModel model = new AppSyncViewModel();

                model.ToChange = await Application.GetCertifiedAppsStatusAsync(cancellationToken);

                model.Installed = await Application.GetInstalledCertifiedAppsAsync(cancellationToken);
                model.InstallCount = model.ToChange.Count(x => x.Install);
                model.UpdateCount = model.ToChange.Count(x => x.Update);
                model.DeleteCount = model.ToChange.Count(x => x.Delete);
                // The three flags are counted separately, so 2 installs, 1 update and 1 delete
                // give 4; an entry with two flags counts twice.
                model.TotalChangeCount = model.InstallCount + model.UpdateCount + model.DeleteCount;
                model.InstalledCount = model.Installed.Count();

                // Shapes each change as an {id, properties} object for the view's script;
                // Guid.Empty becomes a null id and an empty uniqueid, and blank file names become
                // empty strings.
                var toChange = model.ToChange.Select(a => new
                {
                    id = a.UniqueId != Guid.Empty ? a.UniqueId.ToString() : null,
                    properties = new
                    {
                        operation = a.Operation,
                        name = a.Name,
                        version = a.Version,
                        filename = string.IsNullOrWhiteSpace(a.FileName) ? "" : a.FileName,
                        uniqueid = a.UniqueId == Guid.Empty ? "" : a.UniqueId.ToString(),
                    },
                });

                model.JsonAllChanges = JsonConvert.SerializeObject(toChange);

                // The index i follows Installed's original order and is taken before sorting by
                // name, so an app without UniqueId at position 2 keeps id installed_2 wherever it
                // lands after sorting; ToList fixes that order before serialization.
                var installed = model.Installed.Select((a, i) => new
                {
                    id = a.UniqueId?.ToString() ?? $"installed_{i}",
                    properties = new
                    {
                        name = a.Name,
                        version = a.Version,
                        uniqueid = a.UniqueId?.ToString() ?? "",
                        description = a.Description,
                        enabled = a.IsEnabled
                    },
                }).OrderBy(d => d.properties.name).ToList();

                model.JsonInstalled = JsonConvert.SerializeObject(installed);
                return View("~/Views/Page/ApplicationSync.cshtml", model);
            }
        }

        [OverrideAuthorization]
        public async Task<ActionResult> Telemetry(CancellationToken cancellationToken = default)
        {
            if (!DbProperty.Mimerex_Internal)
            {
                return NotFound();
            }

            // Indented serialization gives the view readable JSON text.
            var data = await API.Internal.Telemetry.GetTelemetryDataAsync(cancellationToken);

            var viewModel = new TelemetryViewModel(JsonConvert.SerializeObject(data, Formatting.Indented));
            return View("~/Views/Page/Telemetry.cshtml", viewModel);
        }

        [OverrideAuthorization]
        [AllowAnonymous]
        public async Task<ActionResult> WebAppBuildVersionAsync()
        {
            await Task.CompletedTask;
            apiDatabaseService.GetInfo();

            // Return the application's build version
            return Content(Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString(4));
        }
    }
}
