/*
 * Serves the attendance pages and the AJAX endpoints behind them: the month report and colleagues
 * tabs, clocking in and out, breaks, manual work intervals, time off and overtime disposal. Most
 * of the work is done by model classes and by tPerson. The controller mostly checks input, picks a
 * view and turns outcomes into responses. Form posts share one pattern: a failure re-renders the
 * same partial view with ModelState errors, and a success returns a small JSON value or an empty
 * result. The client can therefore tell the two apart by the kind of response it gets. The delete
 * actions instead always answer with a JSON success flag.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Dapper;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(
          RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandAttendance
        )]
    public class AttendanceController : Infrastructure.Controller
    {
        /// <summary>
        /// Used only for break handling: checking whether breaks are enabled, querying break state
        /// and splitting the current work interval.
        /// </summary>
        private readonly IAttendanceService attendanceService;
        /// <summary>
        /// Builds the page command sets that actions put into ViewBag.Navigation.
        /// </summary>
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// The base controller receives the "attendance" key and the SD application id. The
        /// injected services are only stored here.
        /// </summary>
        public AttendanceController(IAttendanceService attendanceService, ICommandsWrapperService commandsWrapperService) : base("attendance", AppIds.SD)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.attendanceService = attendanceService;
        }

        [OverrideAuthorization]
        [AccessAuthorize(
          Roles = "AttendanceAdmin,AttendanceUser"
        )]
        public ActionResult Index(int? personId, int? month, int? year, string tab)
        {
            // Discards any binding errors from the query parameters so the rendered page starts
            // without validation messages.
            ModelState.Clear();

            // The caller must hold the global Admin role or be an attendance admin. Anyone else
            // gets 400 Bad Request rather than 403.
            if (!tPerson.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.Admin, false) &&
                !tPerson.IsAttendanceAdmin()) throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest);

            // Missing parameters fall back to the current person and the current month and year,
            // taken from local server time (DateTime.Now).
            if (personId == null) personId = PersonPrincipal.CurrentPersonId;
            if (month == null) month = DateTime.Now.Month;
            if (year == null) year = DateTime.Now.Year;

            AttendanceModel model = new AttendanceModel(personId, month, year);

            // An empty or missing tab selects the month report. For example, a request with no tab
            // renders "monthreport" with navigation commands.
            if (string.IsNullOrEmpty(tab)) tab = "monthreport";

            this.ViewBag.Tab = tab;

            switch (tab)
            {
                // Only the month report tab gets navigation commands. Both tabs wrap the base
                // model in a second AttendanceModel, with the boolean flag set differently per
                // tab.
                case "monthreport":
                    this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.AttendanceIndex, model, null, null);
                    this.ViewBag.TabModel = new AttendanceModel(model, true, HttpContext);
                    break;
                case "colleagues":
                    this.ViewBag.TabModel = new AttendanceModel(model, false, HttpContext);
                    break;
                // Any tab name other than the two handled here is rejected with 400.
                default:
                    throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest);
            }

            return View(model);
        }

        [HttpPost]
        public ActionResult Index(AttendanceModel model)
        {
            // Uses the same admin gate as the GET action.
            if (!tPerson.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.Admin, false) &&
                !tPerson.IsAttendanceAdmin()) throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest);

            // The posted model carries plain ints, so 0 means "not supplied" and takes the same
            // defaults as the GET action.
            if (model.personId == 0) model.personId = PersonPrincipal.CurrentPersonId;
            if (model.month == 0) model.month = DateTime.Now.Month;
            if (model.year == 0) model.year = DateTime.Now.Year;

            // A posted form always shows the month report tab, whatever tab was active before.
            this.ViewBag.Tab = "monthreport";
            this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.AttendanceIndex, model, null, null);
            this.ViewBag.TabModel = new AttendanceModel(model, true, HttpContext);

            return View(model);
        }

        /// <summary>
        /// Clocks the current person out. As a void action it answers with an empty response.
        /// </summary>
        public void StopWork()
        {
            PersonPrincipal.CurrentPerson.AttendanceTurnOff();
        }

        public void StartWork()
        {
            // Clocks the current person in, addressed by id instead of through the CurrentPerson
            // instance used by StopWork.
            tPerson.AttendanceTurnOn(PersonPrincipal.CurrentPersonId);
        }

        [HttpPost]
        public ActionResult FinishCurrentIntervalAndStartNew(string reason)
        {
            // When breaks are disabled nothing changes, yet the response is still 1, so the client
            // cannot tell the two cases apart.
            if (attendanceService.AreBreaksEnabled())
            {
                attendanceService.FinishCurrentIntervalAndStartNew(PersonPrincipal.CurrentPersonId, reason);
            }

            return Json(1);
        }

        public ActionResult ShowStartStopBreak()
        {
            // Because && short-circuits, the per-person break queries run only when breaks are
            // enabled. Both flags are false otherwise.
            return Json(new
            {
                showStartBreak = attendanceService.AreBreaksEnabled() && attendanceService.ShowStartBreak(PersonPrincipal.CurrentPersonId),
                breakIsOn = attendanceService.AreBreaksEnabled() && attendanceService.IsBreakOn(PersonPrincipal.CurrentPersonId)
            });
        }

        public ActionResult FinishWorkAfterMidnight()
        {
            // The model is built for the signed-in person only; no person id is taken from the
            // request.
            AttendanceWorkingOverMidnightModel model = new AttendanceWorkingOverMidnightModel(PersonPrincipal.CurrentPersonId);
            return PartialView("_FinishWorkAfterMidnight", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult FinishWorkAfterMidnight(AttendanceWorkingOverMidnightModel model)
        {
            // The end time is only checked when the user chose to stop at a given date. Otherwise
            // StopWork runs on the model as posted.
            if (model.bStopWorkAtDate)
            {
                if (!model.EndWork.Validate())
                {
                    ModelState.AddModelError("EndWork", Resources.Localization.InvalidFormat);
                    return PartialView("_FinishWorkAfterMidnight", model);
                }

                // An end equal to the start passes; only an end strictly before the start is
                // rejected.
                if(model.EndWork.Value < model.StartWork.Value)
                {
                    ModelState.AddModelError("EndWork", Resources.Localization.AttendanceStartTimeMustBeLessThanStopTime);
                    return PartialView("_FinishWorkAfterMidnight", model);
                }
            }

            try
            {
                // Any exception from StopWork, such as a failed save, is shown to the user as a
                // form error with its message rather than as an error response.
                model.StopWork();
                return Json(1);
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return PartialView("_FinishWorkAfterMidnight", model);
            }
        }

        public ActionResult InsertWork(int personId, int? day, int? month, int? year, int? intervalId)
        {
            // The nullable date parts and intervalId are passed to the model unchanged, so the
            // model decides how missing values are filled.
            AttendanceInsertWorkModel model = new AttendanceInsertWorkModel(personId, day, month, year, intervalId);
            return PartialView("_InsertWork", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult InsertWork(AttendanceInsertWorkModel model)
        {
            try
            {
                // Working status is read once, before validation, and every later rule uses that
                // single snapshot. Exceptions from this call are also caught below.
                bool PersonWorking = tPerson.IsWorking(model.iPersonId);

                //Zaciatocny cas
                if (!model.StartInterval.Validate())
                {
                    ModelState.AddModelError("StartInterval", Resources.Localization.InvalidFormat);
                    return PartialView("_InsertWork", model);
                }

                //Koncovy cas
                if (model.EndInterval.HasValue && !model.EndInterval.Validate())
                {
                    ModelState.AddModelError("EndInterval", Resources.Localization.InvalidFormat);
                    return PartialView("_InsertWork", model);
                }

                // The end must not be before the start; equal times are accepted.
                if(model.EndInterval.HasValue && model.EndInterval.Value < model.StartInterval.Value)
                {
                    ModelState.AddModelError("", Resources.Localization.AttendanceStartTimeMustBeLessThanStopTime);
                    return PartialView("_InsertWork", model);
                }

                // Kontrola pri 2. intervale
                if (model.intervalId == 0)
                {
                    // Kontrola Započiatku 2. intervalu
                    if (model.StartInterval2.HasValue && !model.StartInterval2.Validate())
                    {
                        ModelState.AddModelError("StartInterval2", Resources.Localization.InvalidFormat);
                        return PartialView("_InsertWork", model);
                    }

                    // Kontrola Konca 2. intervalu
                    if (model.EndInterval2.HasValue && !model.EndInterval2.Validate())
                    {
                        ModelState.AddModelError("EndInterval2", Resources.Localization.InvalidFormat);
                        return PartialView("_InsertWork", model);
                    }

                    //Začiatok 2. intervalu bez konca 1. intervalu
                    if (model.StartInterval2.HasValue && !model.EndInterval.HasValue)
                    {
                        ModelState.AddModelError("", Resources.Localization.AttendanceInsertWork2ndIntervalError);
                        return PartialView("_InsertWork", model);
                    }

                    // Konček je menší ako začiatek
                    if (model.StartInterval2.HasValue && model.EndInterval2.HasValue && model.EndInterval2.Value < model.StartInterval2.Value)
                    {
                        ModelState.AddModelError("", Resources.Localization.AttendanceStartTimeMustBeLessThanStopTime);
                        return PartialView("_InsertWork", model);
                    }

                   //Začiatok 2. intervalu je väčší ako aktuálny čas a nemá zadaný koniec
                    if (
                            model.StartInterval2.HasValue &&
                            model.StartInterval2.Value > DateTime.UtcNow   && 
                            !model.EndInterval2.HasValue
                        )
                    {
                        ModelState.AddModelError("EndInterval2", Resources.Localization.StopTimeIsRequired);
                        return PartialView("_InsertWork", model);
                    }

                    // While the person is clocked in, the new first interval must be closed, and
                    // so must a second interval if one is given.
                    if (PersonWorking)
                    {
                        // Osoba práve pracuje, koniec je obavezný
                        if (!model.EndInterval.HasValue)
                        {
                            ModelState.AddModelError("EndInterval", Resources.Localization.StopTimeIsRequired);
                            return PartialView("_InsertWork", model);

                        }
                        //Ak je zadany zaciatok 2. intervalu a osoba prave pracuje je povinny aj koniec
                        if (model.StartInterval2.HasValue && !model.EndInterval2.HasValue)
                        {
                             ModelState.AddModelError("EndInterval2", Resources.Localization.StopTimeIsRequired);
                             return PartialView("_InsertWork", model);
                        }
                    }
                }
                // Kontrola pri 2. intervale koniec

                //Upravujem iný interval ako ten, na ktorom práve pracuje
                if (model.intervalId != 0 && PersonWorking && Mimerex.WebApp.Models.Database.tPerson.WorkingIntervalId(model.iPersonId) != model.intervalId && !model.EndInterval.HasValue)
                {
                    ModelState.AddModelError("EndInterval", Resources.Localization.StopTimeIsRequired);
                    return PartialView("_InsertWork", model);
                }

                //Začiatočný čas s dnešným dátumnom je väčší ako aktuálny a nemá tam zadaný inteval
                if (model.StartInterval.Value > DateTime.UtcNow && !model.EndInterval.HasValue)
                {
                    ModelState.AddModelError("EndInterval", Resources.Localization.StopTimeIsRequired);
                    return PartialView("_InsertWork", model);
                }

                model.InsertWork();

                // Returns intervalId as read after InsertWork has run, so the client receives
                // whatever value the model holds at that point.
                return Json(model.intervalId);

            }
            catch (Exception ex)
            {
                // Errors thrown by the model's save are shown in the form instead of failing the
                // request.
                ModelState.AddModelError("", ex.Message);
                return PartialView("_InsertWork", model);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteWork(int intervalId)
        {
            try
            {
                // Looks up the interval's owner so that CanInsertWork can decide whether the
                // caller may change that person's records. QuerySingle throws when no row matches,
                // which ends in success = false.
                using (ScopeInfo scope = ConnectionScope.Get())
                    if (!AttendanceModel.CanInsertWork(scope.Connection.QuerySingle<int>("SELECT liPersonId FROM tWorkTime WHERE iWorkTimeId = @intervalId", new { intervalId }, scope.Transaction)))
                        return Json(new { success = false });
                // The delete runs after the connection scope of the ownership lookup has been
                // disposed, because the using statement covers only the if.
                AttendanceInsertWorkModel.DeleteInterval(intervalId);
                return Json(new { success = true });
            }
            catch
            {
                // Every failure, whether a missing row, a denied permission or a database error,
                // yields the same false flag with no message.
                return Json(new { success = false });
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteTimeOff(int timeOffId)
        {
            try
            {
                // Uses the same ownership lookup and permission check as DeleteWork, applied to
                // the time-off row and CanInsertTimeOff.
                using (ScopeInfo scope = ConnectionScope.Get())
                    if (!AttendanceModel.CanInsertTimeOff(scope.Connection.QuerySingle<int>("SELECT liPersonId FROM tTimeOff WHERE iTimeOffId = @timeOffId", new { timeOffId }, scope.Transaction)))
                        return Json(new { success = false });
                AttendanceInsertTimeOffModel.DeleteTimeoff(timeOffId);
                return Json(new { success = true });
            }
            catch
            {
                return Json(new { success = false });
            }
        }

        public ActionResult InsertTimeOff(int personId, int day, int month, int year)
        {
            // Unlike InsertWork, the date parts here are not nullable.
            AttendanceInsertTimeOffModel model = new AttendanceInsertTimeOffModel(personId, day, month, year);
            return PartialView("_InsertTimeOff", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult InsertTimeOff(AttendanceInsertTimeOffModel model)
        {
            try
            {
                //Zaciatok volna
                if (!model.startInterval.Validate())
                {
                    ModelState.AddModelError("startInterval", Resources.Localization.InvalidFormat);
                    return PartialView("_InsertTimeOff", model);
                }

                //Koniec volna
                if (!model.bHalf)
                {
                    if (!model.endInterval.Validate())
                    {
                        ModelState.AddModelError("endInterval", Resources.Localization.InvalidFormat);
                        return PartialView("_InsertTimeOff", model);
                    }

                    // Equal start and end dates pass, which allows a single-day time off.
                    if (model.startInterval.Value > model.endInterval.Value)
                    {
                        ModelState.AddModelError("", Resources.Localization.StopDateGreaterThanStartDate);
                        return PartialView("_InsertTimeOff", model);
                    }
                }

                // A false result means the model refused the request. It is reported with the
                // AttendanceTimeOffWeeksAndHoliday message rather than as an exception.
                if (model.InsertTimeOff())
                {
                    return Json(1);
                }
                else
                {
                    ModelState.AddModelError("", Resources.Localization.AttendanceTimeOffWeeksAndHoliday);
                    return PartialView("_InsertTimeOff", model);
                }

            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return PartialView("_InsertTimeOff", model);
            }
        }

        public ActionResult Overview(int personId, int month, int year)
        {
            AttendanceModel model = new AttendanceModel(personId, month, year);
            // Calculate must run before rendering so that the partial view has computed totals to
            // show.
            model.Calculate();

            return PartialView("_AttendanceMonthReportOverview", model);
        }

        public ActionResult OvertimeDisposal(int personId, int? month, int? year, string tab)
        {
            var model = new AttendanceOvertimeDisposal(personId);

            // The visibility check comes first and throws 403. The permission to add only decides
            // which command set the page gets.
            if (!model.CanSeeOvertimeDisposal())
            {
                throw new Infrastructure.CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessDenied);
            }
            if (model.CanAddOvertimeDisposal())
            {
                this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OvertimeDisposal);
            }
            else
            {
                this.ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.Empty);
            }

            // The month, year, person and tab from the query are stored on the model for the view
            // to use.
            model.AttendanceMonth = month;
            model.AttendanceYear = year;
            model.AttendancePersonId = personId;
            model.AttendanceTab = tab;

            return View(model);
        }

        public ActionResult AddOvertimeDisposal(int personId)
        {
            // A new disposal is pre-filled only with the person it belongs to.
            Models.AttendanceOvertimeDispose model = new AttendanceOvertimeDispose();
            model.PersonId = personId;

            return PartialView("_DisposeOvertime", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddOvertimeDisposal(AttendanceOvertimeDispose model)
        {
            // Unlike the edit action, a bad date is only recorded here. The IsValid check below
            // then also catches any binding errors.
            if (!model.OvertimeDate.Validate())
            {
                ModelState.AddModelError("OvertimeDate", Resources.Localization.InvalidFormat);
            }

            if (!ModelState.IsValid)
            {
                return PartialView("_DisposeOvertime", model);
            }

            try
            {
                model.Create();
                // An empty result signals success to the client. A failed Create becomes a 500
                // response carrying the exception message.
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                throw new Infrastructure.CustomHttpException(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        public ActionResult EditOvertimeDisposal(int overtimeDisposalId)
        {
            try
            {
                // Loading by id throws for a failing lookup, and that error turns into a 500
                // response carrying the message.
                var model = new AttendanceOvertimeDispose(overtimeDisposalId);
                return PartialView("_DisposeOvertime", model);
            }
            catch (Exception ex)
            {
                throw new Infrastructure.CustomHttpException(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditOvertimeDisposal(AttendanceOvertimeDispose model)
        {
            // Only the date is checked here, and the action returns at once. Other ModelState
            // errors are not consulted before Update.
            if (!model.OvertimeDate.Validate())
            {
                ModelState.AddModelError("OvertimeDate", Resources.Localization.InvalidFormat);
                return PartialView("_DisposeOvertime", model);
            }

            try
            {
                model.Update();
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                throw new Infrastructure.CustomHttpException(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveOvertimeDisposal(int overtimeDisposalId)
        {
            try
            {
                // The stored record is loaded first so that permission is checked against the
                // owning person and not a value sent by the client.
                var model = new AttendanceOvertimeDispose(overtimeDisposalId);
                // Removal requires the same right as adding a disposal for that person. Otherwise
                // Forbid() returns a forbidden result without deleting anything.
                if (!new AttendanceOvertimeDisposal(model.PersonId).CanAddOvertimeDisposal())
                    return Forbid();
                model.Remove();
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                throw new Infrastructure.CustomHttpException(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }


        public ActionResult IsAttendanceOn()
        {
            // The next three actions return a single JSON boolean about the signed-in person, for
            // the client to query.
            return Json(PersonPrincipal.CurrentPerson.IsWorking());
        }

        public ActionResult IsWorkingOverMidnight()
        {
            return Json(PersonPrincipal.CurrentPerson.IsWorkingOverMignight());
        }

        public ActionResult ShowAttendanceControl()
        {
            // Called without a person id, so the result depends on what tPerson reads internally.
            return Json(tPerson.HasWorkingHoursSet());
        }

    }
}
