/*
 * Lets a user view, create, edit and delete a person's workloads, which are date ranges with a
 * daily number of working hours. Every action first calls AttendanceModel.CanInsertWorkingHours
 * for the person concerned and throws a Forbidden CustomHttpException when it fails. The POST Edit
 * checks the hours, both dates and their order. It also allows only one open-ended workload per
 * person and rejects any overlap with that person's other workloads. Before saving, it turns the
 * inclusive end date the user entered into an exclusive stored end. Successful writes answer with
 * Json(1), and failed validation re-renders the edit partial.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models;
using System;
using System.Linq;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Commands;
using System.Net;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandAttendance)]
    public class WorkLoadsController : Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// The base controller gets an empty key and the Admin application id.
        /// </summary>
        public WorkLoadsController(ICommandsWrapperService commandsWrapperService) : base(string.Empty, AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index(int personId)
        {
            if (!AttendanceModel.CanInsertWorkingHours(personId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.WorkLoads, 0);

            // The view model receives the person id together with the sPerson value of that
            // person's tPerson record.
            return View("~/Views/WorkLoads/Index.cshtml", new Models.WorkLoads.WorkLoadsModel(personId, Models.Database.tPerson.Get(personId).sPerson));
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            // The stored workload is loaded first, so the permission check uses the person it
            // really belongs to rather than a value sent by the client.
            var model = Models.WorkLoads.EditWorkLoadModel.Get(id);

            if (!AttendanceModel.CanInsertWorkingHours(model.liPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // The delete call is made only for a positive id, and the response is 1 in either
            // case.
            if (id > 0)
            {
                API.SD.WorkLoad.Delete(id);
            }

            return Json(1);
        }

        public ActionResult Edit(int id)
        {
            var model = Models.WorkLoads.EditWorkLoadModel.Get(id);

            if (!AttendanceModel.CanInsertWorkingHours(model.liPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            return PartialView("~/Views/WorkLoads/_Edit.cshtml", model);
        }

        public ActionResult Create(int id, int personId)
        {
            if (!AttendanceModel.CanInsertWorkingHours(personId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // Create and Edit share one partial, and here the model is built from the given id and
            // person instead of being loaded.
            var model = new Models.WorkLoads.EditWorkLoadModel(id, personId);

            return PartialView("~/Views/WorkLoads/_Edit.cshtml", model);
        }

        [HttpPost]
        public ActionResult Edit(Models.WorkLoads.EditWorkLoadModel model)
        {
            if (!AttendanceModel.CanInsertWorkingHours(model.liPersonId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            // For an existing workload, the stored owner is checked as well as the posted one, so
            // neither side of a change of person can be outside the caller's rights.
            if (model.iWorkLoadId > 0)
            {
                var storedModel = Models.WorkLoads.EditWorkLoadModel.Get(model.iWorkLoadId);

                if (!AttendanceModel.CanInsertWorkingHours(storedModel.liPersonId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden);
                }
            }

            // Hours per day must be above 0 and at most 24, so 0 and 25 both add an error.
            if (!(model.iWorkHoursPerDay > 0 && model.iWorkHoursPerDay <= 24))
                this.ModelState.AddModelError("iWorkHoursPerDay", Localization.EnterHoursPerDay);

            if (!model.StartingDay.Validate())
                this.ModelState.AddModelError("StartingDay", Localization.InvalidFormat);

            if (!model.EndingDay.Validate())
                this.ModelState.AddModelError("EndingDay", Localization.InvalidFormat);

            if (model.StartingDay.Value > model.EndingDay.Value)
                this.ModelState.AddModelError("EndingDay", Localization.WorkCannotBeEndedBeforeStarting);

            // Dates are copied and conflicts are checked only when a start was entered, and an
            // empty end means the workload is open-ended.
            if (model.StartingDay.HasValue)
            {
                model.dStart = model.StartingDay.Value.Value;
                model.dEnd = model.EndingDay.Value;

                var allUserWorkLoads = Models.WorkLoads.EditWorkLoadModel.GetAllWorkLoads(model.liPersonId);

                // A person may have only one workload with no end, and the record being edited is
                // excluded by id so that re-saving it doesn't clash with itself.
                if (!model.dEnd.HasValue && allUserWorkLoads.Any(x => !x.dEnd.HasValue && x.iWorkLoadId != model.iWorkLoadId))
                {
                    this.ModelState.AddModelError("", Localization.CannotCreateNewActiveWorkLoad);
                }
                else
                {
                    // Each overlapping workload adds the same model error, and the record being
                    // edited is skipped.
                    foreach (var workload in allUserWorkLoads)
                    {
                        // Stored ends are exclusive (see below), so one day is taken off to
                        // compare inclusive dates: a stored end of the 11th means the last working
                        // day is the 10th. The check asks whether the new range and an existing
                        // range share any day, and an empty end on either side means it runs on
                        // with no limit.
                        if (model.iWorkLoadId != workload.iWorkLoadId && (model.dStart <= workload.dEnd?.AddDays(-1) || workload.dEnd == null) && (workload.dStart <= model.dEnd || model.dEnd == null))
                        {
                            this.ModelState.AddModelError("", Localization.ChangesCannotBeSavedForWorkLoad);
                        }
                    }
                }
            }

            // This shift runs after the overlap check, which expects inclusive ends. For example,
            // an entered end of the 10th becomes a stored exclusive end of the 11th.
            if (model.dEnd != null)
                model.dEnd = model.dEnd.Value.AddDays(1);

            // Only a valid model reaches Execute, and otherwise the partial is returned with the
            // errors and the shifted end date.
            if (this.ModelState.IsValid)
            {
                Models.WorkLoads.EditWorkLoadModel.Execute(model);
                return Json(1);
            }

            return PartialView("~/Views/WorkLoads/_Edit.cshtml", model);
        }
    }
}
