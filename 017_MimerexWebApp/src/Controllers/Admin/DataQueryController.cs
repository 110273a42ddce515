/*
 * Serves the administration pages for data queries and the page where users view a query's
 * results. Each action loads or builds a view model, adds help links and toolbar commands to
 * ViewBag, then returns a view, partial view, JSON or redirect. Saving, permission changes and
 * permission-filtered query lists go through the injected data query service. Toolbar commands
 * come from the commands wrapper service. Access is set per class, and the query-editing and
 * result actions replace it with their own authorization attributes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Apps.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.DataQueries;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Applies to every action unless the action carries OverrideAuthorization. The two Query
    /// actions narrow access to administrators only, and Result drops the role list and keeps just
    /// the module requirement.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator, SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class DataQueryController : Infrastructure.Controller
    {
        private readonly IDataQueryService dataQueryService;
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// Passes the controller name and the admin app id to the base controller. Result swaps the
        /// app id for its own scope.
        /// </summary>
        public DataQueryController(IDataQueryService dataQueryService, ICommandsWrapperService commandsWrapperService)
            : base("DataQuery", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.dataQueryService = dataQueryService;
        }

        [HttpPost]
        public ActionResult AddPermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds)
        {
            dataQueryService.AddPermission(id, roleIds, personIds);

            return new EmptyResult();
        }

        /// <summary>
        /// Renders the add-permission dialog as a partial view; the posted form goes to the
        /// overload above.
        /// </summary>
        public ActionResult AddPermission(int id)
        {
            DataQueryAddPermissionModel viewModel = new DataQueryAddPermissionModel(id);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/data-queries/data-query/permissions/add");
            return PartialView("~/Views/Admin/DataQuery/_AddPermission.cshtml", viewModel);
        }

        [HttpPost]
        public ActionResult DeletePermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds)
        {
            dataQueryService.DeletePermission(id, roleIds, personIds);

            return new EmptyResult();
        }

        /// <summary>
        /// Loads and checks the query the same way Index does, but returns only the detail partial
        /// with no toolbar commands.
        /// </summary>
        public ActionResult Detail(int id)
        {
            DataQueryDetailViewModel model = DataQueryDetailViewModel.LoadModel(id);
            // A model that exists but is flagged as not existing is treated as a missing query,
            // the same as null.
            if (model == null || !model.Exists)
            {
                throw new EntityNotFoundException(id);
            }

            return PartialView("~/Views/Admin/DataQuery/_Detail.cshtml", model);
        }

        public ActionResult Edit(int? id)
        {
            EditDataQueryViewModel model = new EditDataQueryViewModel();

            if (id.HasValue)
            {
                // GetById returns a separate model, which replaces the empty one created above;
                // null means no query has that id.
                model = model.GetById(id.Value);
                if (model == null)
                {
                    throw new EntityNotFoundException(id.Value);
                }
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/data-queries/data-query/edit");
            }
            else
            {
                // New queries start with the items-in-total option switched on; existing ones keep
                // their stored setting.
                model.ShowItemsInTotal = true;
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/data-queries/new");
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            return View("~/Views/Admin/DataQuery/Edit.cshtml", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(EditDataQueryViewModel model)
        {
            // The else-if chain reports at most one Name error. The duplicate-name lookup runs
            // only once the name is present and no longer than 255 characters.
            if (string.IsNullOrEmpty(model.Name))
            {
                ModelState.AddModelError("Name", Localization.FillInThisField);
            }
            else if (model.Name?.Length > 255)
            {
                ModelState.AddModelError("Name", string.Format(Localization.StringMaxLength, Localization.Name, 255));
            }
            else if (dataQueryService.IsNameAlreadyUsed(model.Id, model.Name))
            {
                ModelState.AddModelError("Name", Localization.DataQueryNameExists);
            }

            if (!ModelState.IsValid)
            {
                // Restores the popup and navigation flags because the view is re-rendered directly
                // instead of redirecting.
                ViewBag.isPopup = model.IsPopup;
                ViewBag.NoNav = true;
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
                return View("~/Views/Admin/DataQuery/Edit.cshtml", model);
            }

            // The id used for the redirect is read from dbModel after CreateOrUpdate, so a newly
            // created query redirects to its new id.
            DataQuery dbModel = model.ToDbModel();
            dataQueryService.CreateOrUpdate(dbModel);

            // Popup edits go to the empty popup page with a type marker instead of the query's own
            // page.
            if (model.IsPopup)
            {
                return RedirectToAction("Index", "PopupEmpty", new { id = dbModel.id, type = "dataQuery" });
            }

            return RedirectToAction("Index", "DataQuery", new { id = dbModel.id });
        }

        [HttpPost]
        public ActionResult Create(string example)
        {
            // Builds the defaults for the named example and stores them through CreateExample. The
            // JSON reply carries the new id so the client can open the query.
            EditDataQueryViewModel model = new EditDataQueryViewModel();
            model.LoadDefaults(example);

            int newId = dataQueryService.CreateExample(model.ToDbModel());

            return Json(new { result = true, id = newId });
        }

        public ActionResult Execute(int id, string code)
        {
            DataQueryQueryViewModel model = new DataQueryQueryViewModel().LoadModel(id, code);
            if (model == null)
            {
                throw new EntityNotFoundException(id);
            }
            // Line breaks are turned into HTML breaks so multi-line errors show on separate lines
            // in the validation summary.
            if (!string.IsNullOrEmpty(model.ErrorMessage))
            {
                ModelState.AddModelError(string.Empty, model.ErrorMessage.Replace("\r\n", "<br />"));
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/data-queries/data-query/query/execute");
            return View("~/Views/Admin/DataQuery/Execute.cshtml", model);
        }

        public ActionResult Index(int id)
        {
            DataQueryDetailViewModel model = DataQueryDetailViewModel.LoadModel(id);
            if (model == null || !model.Exists)
            {
                throw new EntityNotFoundException(id);
            }

            // The toolbar acts on exactly this one query, and the New command is hidden on a
            // single query's page.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.DataQueriesIndex, new DataQueriesHelper()
            {
                SelectedCount = 1,
                QueryId = id,
                Enabled = model.IsEnabled,
                ShowNew = false,
            });
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/data-queries/data-query");

            return PartialView("~/Views/Admin/DataQuery/Index.cshtml", model);
        }

        public ActionResult Permissions(int id)
        {
            var model = new DataQueryPermissionsViewModel(id);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/data-queries/data-query/permissions");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.DataQueryPermissions);
            return View("~/Views/Admin/DataQuery/Permissions.cshtml", model);
        }

        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult Query(int id)
        {
            // Even administrators are refused when this property is true.
            if (DbProperty.SaaS_HideSettings == true)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDenied, id));
            }
            
            DataQueryQueryViewModel viewModel = new DataQueryQueryViewModel().LoadModel(id, null);

            if (viewModel == null)
            {
                throw new EntityNotFoundException(id);
            }

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/data-queries/data-query/query");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.CodeEditor, true);

            return View("~/Views/Admin/DataQuery/Query.cshtml", viewModel);
        }

        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult Query(int id, string code)
        {
            if (DbProperty.SaaS_HideSettings == true)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDenied, id));
            }

            // The code is run as posted and is not loaded from storage, so unsaved editor text can
            // be checked.
            DataQueryQueryViewModel viewModel = new DataQueryQueryViewModel()
            {
                Id = id,
                SqlQuery = code
            };

            var executeResult = viewModel.Execute();
            var compilationMsg = new List<CompilationModel>();

            // The results carry no position, so every error is reported at row 1, column 1 for the
            // code editor.
            if (executeResult.Any())
            {
                foreach (var errorMessage in executeResult)
                {
                    compilationMsg.Add(new CompilationModel()
                    {
                        Row = 1,
                        Column = 1,
                        FullText = errorMessage.ErrorMessage,
                        Text = errorMessage.ErrorMessage
                    });
                }
            }

            // The list is serialized to a JSON string and then wrapped in the JSON reply, so the
            // client must parse compilationMsg a second time.
            return Json(new { compilationMsg = JsonConvert.SerializeObject(compilationMsg) });
        }

        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public ActionResult Result(int? id, int customId = 0)
        {
            // scope app must be set there - is different from ActionExecuting event
            this.AppId = AppIds.SD;

            // Only queries this user is allowed to see are returned; the choice of which query to
            // show starts from this list.
            var queries = dataQueryService.GetQueriesForUser(PersonPrincipal.CurrentPersonId);

            const string cookieKey = "DataQuery_LastSeen";
            // recognize last seen query for user
            int? newId = id;

            // A requested id that is in the list and hidden is shown as requested, skips the
            // fallback and is not saved as last seen. Otherwise the fallback order is: the
            // requested id if listed, then the stored last-seen id if still listed, then the first
            // query in the list. A null id never matches and falls through the same way.
            if (!queries.Any(x => x.id == id && x.Hidden))
            {
                if (newId == 0 || !queries.Any(x => x.id == newId))
                {
                    // Example: id 5 with listed ids 3 and 7. A stored value of 7 selects 7; a
                    // stored value of 9 falls through and selects 3.
                    newId = ProfileValue.Get(PersonPrincipal.CurrentPersonId, cookieKey)?.IntValue ?? 0;

                    if (newId == 0 || !queries.Any(x => x.id == newId))
                    {
                        // set lastseen id to first query
                        newId = queries.FirstOrDefault()?.id ?? 0;
                    }
                }

                // Zero means the list is empty, so nothing is remembered for the user.
                if (newId != 0)
                {
                    ViewBag.HelpUrl = Help.GetUrl("ui/data-queries");
                    ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId, cookieKey, null, newId);
                }
            }

            var currentQuery = queries.FirstOrDefault(x => x.id == newId);
            // Administrators and settings managers may open a query by id even when it is not in
            // their list. Everyone else is refused.
            if (currentQuery == null && id.HasValue && (PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager()))
            {
                currentQuery = dataQueryService.GetById(id.Value);
            }
            if (currentQuery == null)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDenied, id));
            }

            // The full list is passed so the toolbar can offer switching between the user's
            // queries.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.DataQueryResult, currentQuery.id, queries);

            try
            {
                // Removes this query's cached column entry before the view model is built, so the
                // page does not start from an earlier cached entry.
                CacheUtil.RemoveItem(CacheIdUtils.DataQueryColumns(currentQuery.id));
                DataQueryResultViewModel viewModel = new DataQueryResultViewModel(currentQuery, customId);
                return View("~/Views/Admin/DataQuery/Result.cshtml", viewModel);
            }
            catch (InvalidExpressionException e)
            {
                // Falls back to the constructor without customId so the page can still render with
                // the error message.
                DataQueryResultViewModel viewModel = new DataQueryResultViewModel(currentQuery);
                ModelState.AddModelError(string.Empty, e.Message);

                if (newId != null)
                {
                    // The query shown keeps its error (newId differs from currentQuery.id when
                    // an administrator opened a query outside the list).
                    dataQueryService.UpdateQuery(currentQuery.id, currentQuery.SqlQuery);
                }

                return View("~/Views/Admin/DataQuery/Result.cshtml", viewModel);
            }
        }
    }
}
