/*
 * Serves the administrator pages for single periodic alerts: a detail page and partial, create and
 * edit forms, and comma-separated bulk delete and enable/disable actions. Page actions fill
 * ViewBag navigation commands and a help link before rendering, and read or write alerts through
 * static PeriodicAlert and PeriodicAlertEditModel members. GET Create and GET Edit both render the
 * Edit view, and that form posts back to POST Edit, which validates, saves and redirects to the
 * alert's page or to its popup host.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.PeriodicAlerts;
using Mimerex.WebApp.Models.Exceptions;
using MimerexController = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "Administrator", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class PeriodicAlertController : MimerexController
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        public PeriodicAlertController(ICommandsWrapperService commandsWrapperService)
            : base("periodicAlerts", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }


        public ActionResult Index(int id)
        {
            // A zero or negative id returns an empty response instead of a page.
            if (id > 0)
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.PeriodicAlertsIndex, id, true);
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/periodic-alerts/detail");

                return View(PeriodicAlert.GetById(id));
            }

            return new EmptyResult();
        }

        public ActionResult Detail(int id)
        {
            if (id > 0)
            {
                return PartialView("~/Views/PeriodicAlert/_Detail.cshtml", PeriodicAlert.GetById(id));
            }

            return new EmptyResult();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(string itemsId)
        {
            try
            {
                // A null itemsId throws here and is caught below as a 500. Entries that don't
                // parse as int are skipped, so "3,x,7" deletes 3 and 7.
                string[] ids = itemsId.Split(',');

                foreach (var id in ids)
                {
                    int idToInt;
                    if (int.TryParse(id, out idToInt))
                    {
                        PeriodicAlert.Delete(idToInt);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure ends the loop, so alerts deleted before it are not undone here and
                // later ids are not tried.
                return StatusCode(500, e.Message);
            }

            return new EmptyResult();
        }

        public ActionResult Create(string example=null)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/periodic-alerts/create-periodic-alert");

            Models.PeriodicAlertEditModel result = new Models.PeriodicAlertEditModel();
            // The optional example value is handed to LoadDefaults to seed the new model.
            result.LoadDefaults(example);

            return View("Edit", result);
        }

        public ActionResult Edit(int id)
        {
            var model = Models.PeriodicAlertEditModel.GetById(id);
            if (model == null)
            {
                // An unknown id throws instead of rendering an empty form.
                throw new EntityNotFoundException(id);
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/periodic-alerts/detail/edit");

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Models.PeriodicAlertEditModel model, bool isPopup)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(Models.Commands.CommandsForPage.OnlySubmitOk);
            ViewBag.isPopup = isPopup;

            // An id still at its default of 0 marks a new alert, so the help link points at the
            // create page.
            if (model.id == default)
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/periodic-alerts/create-periodic-alert");
            else
                ViewBag.HelpUrl = Help.GetUrl("ui/administration/periodic-alerts/detail/edit");

            if (model.Name?.Length > 255)
            {
                // Names are capped at 255 characters, so a 256-character name makes ModelState
                // invalid and the form is shown again.
                ModelState.AddModelError("Name", String.Format(Resources.Localization.StringMaxLength, string.Empty, 255));
            }

            // A missing start date gets its own error here, and all errors are shown together in
            // one re-render of the form.
            if (!ModelState.IsValid || !model.CustomStartDate.Value.HasValue)
            {
                if (!model.CustomStartDate.Value.HasValue)
                    ModelState.AddModelError("CustomStartDate", Resources.Localization.EnterDateInRightFormat);
                return View("~/Views/PeriodicAlert/Edit.cshtml", model);
            }

            try
            {
                model.CreateOrUpdate();
            }
            catch (Exception e)
            {
                // The empty key attaches the save error to the whole form rather than to one
                // field.
                ModelState.AddModelError("", e.Message);
                return View("~/Views/PeriodicAlert/Edit.cshtml", model);
            }

            // The redirect carries model.id as it stands after CreateOrUpdate, to the popup host
            // when the form was opened in a popup.
            return isPopup
                ? RedirectToAction("Index", "PopupEmpty", new { id = model.id, popupName = "periodicAlerts" })
                : RedirectToAction("Index", "PeriodicAlert", new { id = model.id });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SetEnabled(string itemsId, bool allow)
        {
            try
            {
                // Parses ids the same way as Delete and applies the same allow value to each
                // parsed id.
                string[] ids = itemsId.Split(',');

                foreach (var id in ids)
                {
                    int idToInt;
                    if (int.TryParse(id, out idToInt))
                    {
                        PeriodicAlert.SetEnabled(idToInt, allow);
                    }
                }
            }
            catch (Exception e)
            {
                return StatusCode(500, e.Message);
            }

            return new EmptyResult();
        }
    }
}
