/*
 * Serves the admin pages for creating, renaming, deleting and editing one application's scripts,
 * delegating all storage and checks to a ScriptModel that the constructor creates. GET actions
 * build view models and return a partial view or, for Edit, a full view. POST actions require an
 * antiforgery token, first run name checks into ModelState, re-render the same partial with the
 * posted model on failure, and otherwise answer with JSON. EditCode saves and compiles the
 * submitted code, returns the compiler diagnostics split into errors and warnings, and raises
 * application versions through the internal API unless an error was reported.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.Scripts;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Linq;
using ApiInternal = Mimerex.API.Internal;

namespace Mimerex.WebApp.Controllers.Admin {

    [AccessAuthorize(Roles = "CustomApplicationsManager, Administrator")]
    public class ScriptController : Infrastructure.Controller {

        private ScriptModel scriptModel;
        private readonly ICommandsWrapperService commandsWrapperService;

        public ScriptController(ICommandsWrapperService commandsWrapperService) : base("script", AppIds.Admin) {
            this.commandsWrapperService = commandsWrapperService;
            scriptModel = new ScriptModel();
        }

        public ActionResult New(int appId) {
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/applications/app/scripts/new");

            var viewModel = new NewScriptViewModel(appId);
            return PartialView("~/Views/Admin/Script/_New.cshtml", viewModel);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult New(NewScriptViewModel model) {
            // Passes null as the script id, whereas Rename passes the script's own id; any name
            // problem lands in ModelState, so this call must come before the IsValid check.
            this.scriptModel.CheckScriptName(ModelState, model.Name, model.AppId, null);

            if (!ModelState.IsValid) {
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/applications/app/scripts/new");
                return PartialView("~/Views/Admin/Script/_New.cshtml", model);
            }

            // The id from CreateOrUpdate is the whole JSON response, so the client gets a bare
            // number.
            int id = this.scriptModel.CreateOrUpdate(model);

            return Json(id);
        }

        public ActionResult Rename(int appId, int scriptId, string name) {
            RenameScriptViewModel model = new RenameScriptViewModel(appId, scriptId, name);
            return PartialView("~/Views/Admin/Script/_Rename.cshtml", model);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Rename(RenameScriptViewModel model) {
            this.scriptModel.CheckScriptName(ModelState, model.Name, model.AppId, model.ScriptId);

            if (!ModelState.IsValid) {
                return PartialView("~/Views/Admin/Script/_Rename.cshtml", model);
            }

            this.scriptModel.Rename(model);
            return Json(new { NewName = model.Name });
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id) {
            this.scriptModel.Delete(id);
            // Delete has no failure branch, so it always answers 1.
            return Json(1);
        }

        public ActionResult Edit(int id) {
            EditScriptViewModel viewModel = this.scriptModel.ToEditScriptViewModel(id);

            // A value already in ViewBag.isPopup wins; otherwise the Popup request parameter must
            // be exactly "True", so "true" or a missing parameter gives false.
            viewModel.IsPopup = ViewBag.isPopup != null ? ViewBag.isPopup : HttpContext.GetParam("Popup") == "True";

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ScriptEdit, null, null, null);

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/applications/app/scripts/edit");

            return View("~/Views/Admin/Script/Edit.cshtml", viewModel);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult EditCode(int id, string code) {
            //for CommandsWrapper
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ScriptEdit, null, null, null);
            // A null or empty diagnostic list means a clean compile; any diagnostic returns early
            // with the diagnostics, and the version is updated unless there is an error.
            var result = this.scriptModel.SaveAndCompile(id, code);
            if (result != null && result.Any()) {
                // Each list is serialized to its own JSON string, so the response carries strings
                // rather than arrays; diagnostics that are neither errors nor warnings appear in
                // neither list.
                var codeErrors = JsonConvert.SerializeObject(result.Where((c) => c.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error));
                var codeWarnings = JsonConvert.SerializeObject(result.Where((c) => c.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Warning));
                // Example: one warning and no error gives Errors "[]", the warning list, and a
                // version update.
                if (!result.Any((c) => c.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error)) {
                    // increase version for all calling scripts in multiple applications
                    ApiInternal.Application.UpdateVersionByScriptId(id);
                }
                return Json(new { Errors = codeErrors, Warnings = codeWarnings });
            }
            // increase version for all calling scripts in multiple applications
            ApiInternal.Application.UpdateVersionByScriptId(id);
            // Reached only when compilation returned null or no diagnostics.
            return Json(new { Errors = new EmptyResult(), Warnings = new EmptyResult() });
        }

    }
}
