/*
 * Serves the ticket-template pages: creating, editing and scheduling templates through GET/POST
 * action pairs, plus two JSON endpoints for autocomplete lookups. Each GET builds a model and
 * fills the heading, help link and navigation in ViewBag. Each POST refills those values,
 * validates the bound model into ModelState and runs the model's execute method only when no error
 * was recorded; otherwise, or on FormatException or ValidationException, it shows the form again.
 * On success, popup requests go to the popup page and others to the template list. The suggest
 * actions create a repository per call and either search by text or look up delimited ids.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD
{
    /// <summary>
    /// Every action needs SD module access through this attribute, except where an action carries
    /// its own OverrideAuthorization attribute, as the two suggest actions do.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class TicketTemplateController : Infrastructure.Controller
    {
        /// <summary>
        /// Each page action uses this service to fill ViewBag.Navigation with the OnlySubmitOk
        /// command set.
        /// </summary>
        private readonly ICommandsWrapperService commandsWrapperService;

        public TicketTemplateController(ICommandsWrapperService commandsWrapperService) : base("tickets", AppIds.SD)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        /// <summary>
        /// A missing section id becomes 0 in the model, so the form opens with no section
        /// preselected.
        /// </summary>
        public ActionResult New(int? selectedSectionId)
        {
            var model = new Models.TicketTemplateModel();
            model.SectionId = selectedSectionId ?? 0;
            ViewBag.Heading = Resources.Localization.NewTicketTemplate;
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/ticket-templates/new-template");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult New(Models.TicketTemplateModel model)
        {
            // Help link and navigation are set before the try block so that every redisplay path,
            // including the exception returns, still has them.
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/ticket-templates/new-template");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            try
            {
                ViewBag.Heading = Resources.Localization.NewTicketTemplate;

                // Validate and ProcessCustomColumns both write into ModelState, and ExecuteNew
                // runs only if neither recorded an error.
                model.Validate(ModelState);
                model.ProcessCustomColumns(ModelState, ControllerContext.HttpContext);

                if (!ModelState.IsValid)
                    return View(model);

                model.ExecuteNew();
            }
            catch (FormatException ex)
            {
                // A FormatException whose message equals CustomColumns.ModelErrorException is not
                // copied into ModelState. Any other message becomes a model-wide error. Either way
                // the form is shown again with the posted values.
                if (!ex.Message.Equals(CustomColumns.ModelErrorException))
                    ModelState.AddModelError(string.Empty, ex.Message);

                return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);

                return View(model);
            }

            // model.id is read after ExecuteNew, so the popup redirect carries the id of the
            // template just created, with type tickettemplatesuggest.
            if (model.Popup)
                return RedirectToAction("Index", "PopupEmpty", new { id = model.id, type = "tickettemplatesuggest" });

            return RedirectToAction("Index", "TicketTemplates");
        }

        public ActionResult Edit(int id)
        {
            // The model constructor loads the existing template for this id, and its Name feeds
            // the heading.
            var model = new Models.TicketTemplateModel(id);
            ViewBag.Heading = $"{Resources.Localization.Edit} {model.Name}";
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/ticket-templates/edit-template");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Models.TicketTemplateModel model)
        {
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/ticket-templates/edit-template");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            try
            {
                // The heading uses the posted Name, so a redisplayed form shows the submitted name
                // rather than the stored one.
                ViewBag.Heading = $"{Resources.Localization.Edit} {model.Name}";

                model.Validate(ModelState);
                model.ProcessCustomColumns(ModelState, ControllerContext.HttpContext);

                if (!ModelState.IsValid)
                    return View(model);

                model.ExecuteEdit();
            }
            catch (FormatException ex)
            {
                // Same filtering as in New: the CustomColumns.ModelErrorException message is not
                // added as a model error.
                if (!ex.Message.Equals(CustomColumns.ModelErrorException))
                    ModelState.AddModelError(string.Empty, ex.Message);

                return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);

                return View(model);
            }

            if (model.Popup)
                return RedirectToAction("Index", "PopupEmpty", new { id = model.id, type = "tickettemplatesuggest" });

            return RedirectToAction("Index", "TicketTemplates");
        }

        public ActionResult Schedule(int id)
        {
            // The schedule model is loaded by template id in the same way as the edit model.
            var model = new Models.TicketTemlateScheduleModel(id);
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.Heading = $"{Resources.Localization.Schedule} {model.Name}";
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/ticket-templates/schedule-template");
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Schedule(Models.TicketTemlateScheduleModel model)
        {
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/ticket-templates/schedule-template");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            try
            {
                ViewBag.Heading = $"{Resources.Localization.Schedule} {model.Name}";

                // Scheduling has no custom-column step, and unlike New and Edit, every
                // FormatException message below is added to ModelState.
                model.Validate(ModelState);

                if (!ModelState.IsValid)
                    return View(model);

                model.Execute();
            }
            catch (FormatException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }

            // A successful popup schedule renders the PopupEmpty view directly instead of
            // redirecting, so no id is passed on.
            if (model.Popup)
                return View("PopupEmpty");

            return RedirectToAction("Index", "TicketTemplates");
        }

        [Infrastructure.OverrideAuthorization]
        public Microsoft.AspNetCore.Mvc.JsonResult SuggestAll(SuggestQueryModel model)
        {
            // A new repository is created for each request and is not shared with other actions.
            var repo = new TicketTemplateRepository();
            // Type selects the mode: "suggestion" searches by text and "value" resolves ids. Any
            // other value, including null, ends in a 500 CustomHttpException with an empty
            // message.
            if (model.Type == "suggestion")
            {
                // Matching templates are projected to id/label pairs for the autocomplete widget.
                var suggestions = repo.FindTemplates(model.Query).Select(tt => new { id = tt.id, label = tt.Name });
                return Json(suggestions);
            }
            else if (model.Type == "value")
            {
                var values = new List<dynamic>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Query is split on the first character of Delimiter only. For example,
                    // "3,x,0,7" with "," gives ids 3 and 7; "x" fails to parse and 0 is not
                    // positive, so both are skipped. An empty query returns an empty array.
                    string[] strValues = model.Query.Split(model.Delimiter[0]);
                    foreach (var value in strValues)
                    {
                        int intValue = 0;
                        if (int.TryParse(value, out intValue) && intValue > 0)
                        {
                            var val = repo.GetById(intValue);
                            values.Add(new { id = val.id, label = val.Name });
                        }
                    }
                }

                return Json(values);
            }
            else
                throw new Infrastructure.CustomHttpException(HttpStatusCode.InternalServerError, "");
        }

        [Infrastructure.OverrideAuthorization]
        public Microsoft.AspNetCore.Mvc.JsonResult SuggestBySection(SuggestQueryModel model, int sectionId)
        {
            var repo = new TicketTemplateRepository();
            if (model.Type == "suggestion")
            {
                // Same as SuggestAll, but FindTemplates also receives sectionId, so results are
                // limited to that section.
                var suggestions = repo.FindTemplates(model.Query, sectionId).Select(tt => new { id = tt.id, label = tt.Name });
                return Json(suggestions);
            }
            else if (model.Type == "value")
            {
                var values = new List<dynamic>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Id resolution here ignores sectionId: any positive id is looked up with
                    // GetById, whatever section it belongs to.
                    string[] strValues = model.Query.Split(model.Delimiter[0]);
                    foreach (var value in strValues)
                    {
                        int intValue = 0;
                        if (int.TryParse(value, out intValue) && intValue > 0)
                        {
                            var val = repo.GetById(intValue);
                            values.Add(new { id = val.id, label = val.Name });
                        }
                    }
                }

                return Json(values);
            }
            else
                throw new Infrastructure.CustomHttpException(HttpStatusCode.InternalServerError, "");
        }
    }
}
