/*
 * MVC controller for service-desk SLA records. It serves the SLA detail page and several JSON
 * suggest endpoints, and it works out a default or calculated SLA for a person and section. Behind
 * administrator roles it also creates, edits, removes with replacement, and recovers SLAs. Each
 * suggest endpoint has two modes: "suggestion" searches by typed text, and "value" turns a
 * delimited list of ids back into suggest models; any other mode gets a 400 response. The POST
 * Edit action gathers every validation failure into ModelState before it saves anything. It then
 * saves through tSla.Create for a new SLA or API.Internal.Sla.Update for an existing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Mvc;


using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Slas;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Net;
using Mimerex.Global.Performance.Models;

namespace Mimerex.WebApp.Controllers.Admin
{

    /// <summary>
    /// This module requirement applies to every action. The admin actions further down add role
    /// restrictions on top of it.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]

    public class SlaController : Infrastructure.Controller

    {

        /// <summary>
        /// This repository is only handed to SlaEditModel.Get when an edit model is built.
        /// </summary>
        private readonly ITicketRepository ticketRepository;

        private readonly ICommandsWrapperService commandsWrapperService;



        public SlaController(ITicketRepository ticketRepository, ICommandsWrapperService commandsWrapperService)

            : base("slas", AppIds.Admin)

        {

            this.commandsWrapperService = commandsWrapperService;

            this.ticketRepository = ticketRepository;

        }



        /// <summary>
        /// Throws a 404 when no SLA has this id. AJAX callers get the modal partial and normal
        /// navigation gets the full view.
        /// </summary>
        public ActionResult Detail(int id)

        {

            var sla = tSla.Get(id);

            if (sla == null)

            {

                throw new CustomHttpException(HttpStatusCode.NotFound);

            }

            if (IsAjaxRequest)

            {

                return PartialView("_DetailModal", sla);

            }

            else

            {

                return View(sla);

            }

        }



        public async Task<JsonResult> Suggest(SuggestQueryModel model, int? includeRequesterId, CancellationToken cancellationToken)

        {

            // The linked source cancels when either the action's token or the request-aborted
            // token fires, so a client that disconnects stops the search.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);



            if (model.Type == "suggestion")

            {

                var suggests = new List<SuggestSlaModel>();

                // The text search is scoped to the current person and may also include the
                // requester given in includeRequesterId.
                var tickets = await tSla.SuggestAsync(PersonPrincipal.CurrentPersonId, model.Query, includeRequesterId, cts.Token);

                foreach (var ticket in tickets)

                {

                    suggests.Add(ticket.GetSuggestModel());

                }

                return Json(suggests);

            }

            else if (model.Type == "value")

            {

                var suggests = new List<SuggestSlaModel>();

                if (!string.IsNullOrEmpty(model.Query))

                {

                    // Only the first character of Delimiter is used as the separator. For example,
                    // Query "3,7,x" with Delimiter "," looks up ids 3 and 7 and skips "x". Ids
                    // that don't parse or don't match an SLA are dropped without error, and the
                    // output keeps the order of the query.
                    var queryValues = model.Query.Split(model.Delimiter[0]);

                    foreach (var queryValue in queryValues)

                    {

                        tSla sla = null;

                        int id = 0;

                        if (int.TryParse(queryValue, out id))

                        {

                            sla = tSla.Get(id);

                            if (sla != null)

                            {

                                suggests.Add(sla.GetSuggestModel());

                            }

                        }

                    }

                }



                return Json(suggests);

            }

            else

            {

                // Any Type other than "suggestion" or "value" is reported to the client as a bad
                // request.
                throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");

            }

        }



        /// <summary>
        /// Works like Suggest, but the text search is not scoped to the current person; selectedIds
        /// is passed through unchanged to tSla.SuggestAllAsync.
        /// </summary>
        public async Task<JsonResult> SuggestAll(string selectedIds, SuggestQueryModel model, CancellationToken cancellationToken)

        {

            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

            if (model.Type == "suggestion")

            {

                var suggests = new List<SuggestSlaModel>();

                var tickets = await tSla.SuggestAllAsync(selectedIds, model?.Query, cts.Token);

                foreach (var ticket in tickets)

                {

                    suggests.Add(ticket.GetSuggestModel());

                }

                return Json(suggests);

            }

            else if (model.Type == "value")

            {

                var suggests = new List<SuggestSlaModel>();

                if (!string.IsNullOrEmpty(model.Query))

                {

                    // Resolves ids exactly as Suggest does, using the first delimiter character
                    // and skipping unknown or non-numeric ids.
                    var queryValues = model.Query.Split(model.Delimiter[0]);

                    foreach (var queryValue in queryValues)

                    {

                        tSla sla = null;

                        int id = 0;

                        if (int.TryParse(queryValue, out id))

                        {

                            sla = tSla.Get(id);

                            if (sla != null)

                            {

                                suggests.Add(sla.GetSuggestModel());

                            }

                        }

                    }

                }



                return Json(suggests);

            }

            else

            {

                throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");

            }

        }



        public async Task<JsonResult> SuggestPersonSection(SuggestQueryModel model, int? personId, int? sectionId, CancellationToken cancellationToken)

        {

            // Adds performance headers for this suggest call, and includes personId as operation
            // data only when it is supplied.
            PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, personId.HasValue ? new[] { new AppOperationData("personId", personId.Value) } : Array.Empty<AppOperationData>(), this, nameof(SuggestPersonSection));



            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

            if (model.Type == "suggestion")

            {

                // With no section there is nothing to search, and the response is JSON null rather
                // than an empty list.
                if (sectionId != null)

                {

                    var suggests = new List<SuggestSlaModel>();

                    var tickets = await tSla.SuggestPersonSectionAsync(personId, (int)sectionId, model.Query, cts.Token);

                    foreach (var ticket in tickets)

                    {

                        suggests.Add(ticket.GetSuggestModel());

                    }

                    return Json(suggests);

                }

                return Json(null);

            }

            else if (model.Type == "value")

            {

                var suggests = new List<SuggestSlaModel>();

                // Resolving values needs a positive section id and a non-empty query; otherwise
                // the list stays empty and the fallback below may apply.
                if (sectionId != null && sectionId > 0 && !string.IsNullOrEmpty(model.Query))

                {

                    var queryValues = model.Query.Split(model.Delimiter[0]);

                    foreach (var queryValue in queryValues)

                    {

                        if (int.TryParse(queryValue, out int slaId))

                        {

                            var sla = tSla.Get(slaId);

                            if (sla != null)

                            {

                                // Without a person every found SLA is kept. With a person, an SLA
                                // is kept only if tPerson.HasSla confirms it for that person and
                                // section.
                                if (personId == null || tPerson.HasSla((int)personId, (int)sectionId, slaId))

                                {

                                    suggests.Add(sla.GetSuggestModel());

                                }

                            }

                        }

                    }

                }



                // Falls back to the default SLA when no value survived and both person and section
                // are known. Passing 0 as the current SLA id means no current SLA is taken into
                // account.
                if (suggests.Count == 0 && personId != null && sectionId != null)

                {

                    var sla = tSla.GetDefaultSla((int)personId, (int)sectionId, 0);

                    if (sla != null)

                    {

                        suggests.Add(sla.GetSuggestModel());

                    }

                }

                return Json(suggests);

            }

            else

            {

                throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");

            }

        }



        /// <summary>
        /// A missing currentSlaId is sent as 0. When no default exists the client receives an empty
        /// object {} rather than null, otherwise an object with only Id.
        /// </summary>
        public JsonResult GetDefaultSla(int personId, int sectionId, int? currentSlaId)

        {

            var sla = tSla.GetDefaultSla(personId, sectionId, currentSlaId != null ? (int)currentSlaId : 0);

            return Json(sla == null ? (object)new { } : new { Id = sla.iSlaId });

        }



        public JsonResult SlaCalculator(int personId, int sectionId, int? impactColumnValueId, int? urgencyColumnValueId)

        {

            tSla sla = null;

            // A zero person or section id skips the calculation, and the result is JSON null.
            if (personId == 0 || sectionId == 0)

            {

                sla = null;

            }

            else if (tSla.IsImpactOrUrgencyOn(sectionId))

            {

                // Runs only when impact or urgency is on for the section. A missing impact or
                // urgency falls back to the ticket defaults, so a partly filled form still yields
                // an SLA.
                sla = tSla.SlaCalculator(personId, sectionId, impactColumnValueId ?? tHdTicket.DefaultImpact.iColumnValueId, urgencyColumnValueId ?? tHdTicket.DefaultUrgency.iColumnValueId);

            }



            return Json(sla == null ? null : new { Id = sla.iSlaId });

        }



        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]

        public ActionResult Index(int slaId)
        {
            // The removal marker dSlaRemoved is passed to the command setup, so the offered page
            // commands can depend on whether the SLA is removed.
            var model = SlaDetailsModel.Get(slaId);

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SlaIndex, slaId, model.dSlaRemoved);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/detail");

            return View("~/Views/Sla/Index.cshtml", model);

        }



        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]

        public ActionResult Create()
        {
            // Id 0 builds an empty model for a new SLA, which is rendered with the shared Edit
            // view.
            var model = SlaEditModel.Get(0, ticketRepository);

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/create-sla");

            return View("Edit", model);
        }



        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]

        public ActionResult Edit(int slaId)

        {

            var model = SlaEditModel.Get(slaId, ticketRepository);

            // The reaction and deadline checkboxes are derived from whether hours are stored. For
            // example, nSlaReactionHours = 4 sets slaReaction to true, and null clears it.
            if (model.nSlaReactionHours != null)

            {

                model.slaReaction = true;

            }

            else

            {

                model.slaReaction = false;

            }



            if (model.nSlaDeadlineHours != null)

            {

                model.slaDeadline = true;

            }

            else

            {

                model.slaDeadline = false;

            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/detail/edit");

            return View(model);

        }



        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]

        [HttpPost]

        [ValidateAntiForgeryToken]

        public ActionResult Edit(SlaEditModel model, bool isPopup)

        {

            // Starts from the model-binding result. Each later check adds its own ModelState error
            // and sets invalid, so the user sees all problems in one round trip.
            var invalid = !ModelState.IsValid;

            // Holds the custom-column object from before FetchValues, so it can be put back if
            // FetchValues throws the model-error FormatException.
            var oldCustomCols = model.customCols;

            model.customCols.ValidateValues(this.ControllerContext.HttpContext, "customCols");

            if (!String.IsNullOrEmpty(model.customCols.InvalidFormat))

            {

                // InvalidFormat is read as semicolon-separated pairs, and the loop takes the
                // even-indexed entries as control names. For example, "a_Suggest;x;b;y" yields
                // errors on "a" and "b". A trailing unpaired entry is ignored because i stops at
                // Length - 2.
                var invalidControls = model.customCols.InvalidFormat.Split(';');

                for (int i = 0; i <= invalidControls.Length - 2; i += 2)

                {

                    var invalidControl = invalidControls[i];

                    if (invalidControls[i].Contains("_Suggest"))

                    {

                        // Drops the last 8 characters, the length of "_Suggest", so the error
                        // attaches to the base field name rather than the suggest control.
                        invalidControl = invalidControls[i].Substring(0, invalidControls[i].Length - 8);

                    }

                    ModelState.AddModelError(invalidControl, Resources.Localization.InvalidValue);

                }

                invalid = true;

                ModelState.AddModelError("", Resources.Localization.InvalidFormat);

            }

            if (String.IsNullOrEmpty(model.sSla))

            {

                ModelState.AddModelError("sSla", Resources.Localization.FillInThisField);

                invalid = true;

            }

            // Reaction hours are required only when the reaction checkbox is ticked. Negative
            // values are rejected, and zero is accepted.
            if (model.slaReaction && model.nSlaReactionHours == null)

            {

                ModelState.AddModelError("nSlaReactionHours", Resources.Localization.FillInThisField);

                invalid = true;

            }

            else if (model.slaReaction && model.nSlaReactionHours != null && model.nSlaReactionHours < 0)

            {

                ModelState.AddModelError("nSlaReactionHours", Resources.Localization.EnterPositiveNumericValue);

                invalid = true;

            }



            // Deadline hours follow the same rule as reaction hours: required when the checkbox is
            // ticked, and negative values are rejected.
            if (model.slaDeadline && model.nSlaDeadlineHours == null)

            {

                ModelState.AddModelError("nSlaDeadlineHours", Resources.Localization.FillInThisField);

                invalid = true;

            }

            else if (model.slaDeadline && model.nSlaDeadlineHours != null && model.nSlaDeadlineHours < 0)

            {

                ModelState.AddModelError("nSlaDeadlineHours", Resources.Localization.EnterPositiveNumericValue);

                invalid = true;

            }



            if (model.liOpeningHoursId == null)

            {

                ModelState.AddModelError("liOpeningHoursId", Resources.Localization.FillInThisField);

                invalid = true;

            }



            // Name and contract are capped at 255 characters; null values pass, since the
            // null-conditional comparison yields false.
            if (model.sSla?.Length > 255)

            {

                ModelState.AddModelError("sSla", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));

                invalid = true;

            }



            if (model.sSlaContract?.Length > 255)

            {

                ModelState.AddModelError("sSlaContract", string.Format(Resources.Localization.StringMaxLength, string.Empty, 255));

                invalid = true;

            }



            if (model.nSlaQuality != null && double.IsInfinity((double)model.nSlaQuality))

            {

                ModelState.AddModelError("nExpirationHours", Resources.Localization.InsertNumberInFormat);

            }



            try

            {

                // FetchValues runs before the invalid check and receives ModelState, so its
                // FormatException is caught below whether or not earlier validation failed.
                model.customCols.FetchValues(this.ControllerContext.HttpContext, "customCols", ModelState);

                if (!invalid)

                {

                    // An unticked checkbox clears the stored hours, so leftover values from the
                    // form are not saved. Clearing the deadline also turns Pause off.
                    if (!model.slaReaction)

                    {

                        model.nSlaReactionHours = null;

                    }

                    if (!model.slaDeadline)

                    {

                        model.nSlaDeadlineHours = null;

                        model.Pause = false;

                    }

                    // isUpdate is captured before Create runs. After Create, model.iSlaId is read
                    // for the custom-column id and the redirect, so the new-versus-existing
                    // decision can't be taken from it later.
                    var isUpdate = model.iSlaId != 0;

                    if (model.iSlaId == 0)

                    {

                        tSla.Create(model);

                    }



                    // Custom columns of a new record take the SLA's id before they are saved.
                    if (model.customCols.Id == 0)

                    {

                        model.customCols.Id = model.iSlaId;

                    }

                    // Custom-column values are saved for both new and existing SLAs. Only existing
                    // SLAs then go through the API update below.
                    model.customCols.UpdateValues(null);



                    if (isUpdate)

                    {

                        // Existing SLAs are mapped to the API model and updated there, while new
                        // ones have already been written by tSla.Create.
                        var apiModel = SlaMapper.ToApiSla(model);

                        API.Internal.Sla.Update(apiModel);

                    }

                }

            }

            catch (FormatException e)

            {

                // The marker message from CustomColumns restores the earlier custom-column object
                // and adds no extra error. Any other message is shown as a form-level error.
                if (e.Message.Equals(CustomColumns.ModelErrorException))

                {

                    model.customCols = oldCustomCols;

                    invalid = true;

                }

                else

                {

                    ModelState.AddModelError(string.Empty, e.Message);

                    invalid = true;

                }

            }



            if (invalid)

            {

                // The form is redisplayed with the popup flag kept, the help link chosen by
                // whether the SLA is new (iSlaId 0) or existing, and navigation hidden.
                ViewBag.isPopup = isPopup;

                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);

                if (model.iSlaId == 0)

                {

                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/create-sla");

                }

                else

                {

                    ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/sla/detail/edit");

                }

                ViewBag.NoNav = true;

                return View("~/Views/Sla/Edit.cshtml", model);

            }



            if (isPopup)

            {

                // A popup save redirects to the empty popup page with the saved id and the
                // "sla"/"slasuggest" parameters instead of the detail page.
                return RedirectToAction("Index", "PopupEmpty", new { item = model.iSlaId, jsParam = "sla", outputParam = "slasuggest" });

            }

            return RedirectToAction("Index", "Sla", new { slaId = model.iSlaId });

        }



        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]

        [HttpPost]

        [ValidateAntiForgeryToken]

        public ActionResult Recover(string slaIds)
        {
            // Passing false and 0 selects the recover path of RemoveOrRecover, with no replacement
            // SLA. The response has no body.
            tSla.RemoveOrRecover(slaIds, false, 0);
            return new EmptyResult();
        }



        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]

        [Require("multiSelect")]

        public ActionResult RemoveAndReplace(string slaIds, bool isDetail, bool multiSelect = true)
        {
            // Builds the replacement dialog for the selected ids. isDetail is passed to the view
            // through ViewBag.
            var model = new ReplaceSlaModel(slaIds);

            ViewBag.isDetail = isDetail;

            return PartialView("~/Views/Sla/_ReplaceSla.cshtml", model);
        }



        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]

        [HttpPost]

        [ValidateAntiForgeryToken]

        [Require("ModelSlaId")]

        public ActionResult RemoveAndReplace(ReplaceSlaModel model, bool isDetail)

        {

            try

            {

                // An empty id list skips the removal but still returns the success value 1.
                if (!string.IsNullOrEmpty(model.SlaIds))

                {

                    // Removes the listed SLAs and passes ModelSlaId as the replacement.
                    tSla.RemoveOrRecover(model.SlaIds, true, model.ModelSlaId);

                }



                return Json(1);

            }

            catch (Exception e)

            {

                // Any exception is shown as a form-level error in the re-rendered dialog, and the
                // client does not receive the success value.
                ModelState.AddModelError("", e.Message);

                return PartialView("~/Views/Sla/_ReplaceSla.cshtml", model);

            }

        }

    }

}
