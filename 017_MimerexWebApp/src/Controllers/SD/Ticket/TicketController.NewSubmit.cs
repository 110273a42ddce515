/*
 * Handles the posted new-request form and the small endpoints the request form calls. NewAsync
 * filters the chosen objects when AM is activated, builds a RecordTicketModel, reads the custom
 * columns and runs a chain of checks. Each check adds a ModelState error instead of stopping, so
 * the user sees every problem at once. If any check fails, or ticket creation throws one of the
 * handled exceptions, ReturnAndPrepareViewModelRecordTicketAsync reloads the form sections and
 * shows the same view again. Otherwise the ticket is created and the user is redirected. Further
 * actions list ticket templates, return a template's solver and solver group, compute a priority
 * and build a list of recently displayed tickets.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.TicketTemplates;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Models.SD.Ticket;

using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    public partial class TicketController : Infrastructure.Controller
    {
        #region Formular

        #region New ticket

        [HttpPost, ValidateAntiForgeryToken]
        [RequireMode("default")]
        public async Task<ActionResult> NewAsync(RecordTicketViewModel viewModel, CancellationToken cancellationToken)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/requests/new-request");

            // Declared outside the try because the performance header and the final redirect read
            // it after the catch blocks.
            int ticketId = 0;

            // check role permission (AM)
            if (ActivationHelper.IsAmActivated)
                viewModel.Objects = ticketService.GetAccessibleObjectIds(viewModel.Objects);

            // The model is built after the object list is filtered, so it is created from the
            // reduced list.
            RecordTicketModel model = new RecordTicketModel(viewModel);

            try
            {
                ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NewTicket, PersonPrincipal.CurrentPersonId, null);
                ViewBag.canUseTemplates = true;

                // Najskor prejdet namapovane CustomColumns a prideit potrebne ModelErrors pre TypeDateTime
                try
                {
                    model.PrepareCustomColumns(HttpContext, ModelState);
                    model.CustomColumns.FetchValues(ControllerContext.HttpContext, "Custom", ModelState);
                }
                catch (FormatException ex)
                {
                    // A FormatException whose message equals CustomColumns.ModelErrorException
                    // adds nothing here, while any other message becomes a form-wide error. In
                    // both cases validation carries on.
                    if (!ex.Message.Equals(CustomColumns.ModelErrorException))
                        ModelState.AddModelError(string.Empty, ex.Message);
                }

                // Kontrola vyplnenosti povinnych poli
                model.CheckRequiredColumns(HttpContext, ModelState);

                // The section is rejected if its id is below 1, if it is a folder, or if it has a
                // TargetHdSectionId. Because || short-circuits, Section is not read when the id
                // is, for example, 0.
                if ((model.ViewModel.liHdTicketHdSectionId < 1) || (model.Section.bHdSectionFolder ||
                (model.Section.TargetHdSectionId != null)))
                {
                    ModelState.AddModelError("liHdTicketHdSectionId", Localization.ChooseSection);
                }

                // The name is required only when the user left it empty and the section has no
                // name template to generate one.
                if (string.IsNullOrEmpty(model.ViewModel.sHdTicket) && string.IsNullOrEmpty(API.SD.Ticket.GetTicketNameTemplate(model.ViewModel.liHdTicketHdSectionId)))
                {
                    ModelState.AddModelError("sHdTicket", Localization.EnterRequestName);
                }

                // The SLA id must be positive and available to the requester in this section. An
                // id of 0 fails without calling HasSla.
                if (model.ViewModel.liHdTicketSlaId < 1 || !tPerson.HasSla(model.ViewModel.liHdTicketUserPersonId, model.ViewModel.liHdTicketHdSectionId, model.ViewModel.liHdTicketSlaId))
                {
                    ModelState.AddModelError("liHdTicketSlaId", Localization.ChooseSla);
                }

                if (model.ViewModel.UnregisteredUser && string.IsNullOrEmpty(model.ViewModel.RequesterContacts.sPerson))
                {
                    ModelState.AddModelError("RequesterContacts.sPerson", Localization.EnterNameAndSurname);
                }

                // When the request is recorded for someone other than the current person, a
                // StartingActKind of -1 is rejected.
                if (PersonPrincipal.CurrentPersonId != model.ViewModel.liHdTicketUserPersonId && model.ViewModel.StartingActKind == -1)
                {
                    ModelState.AddModelError("StartingActKind", Localization.ChooseActKind);
                }

                if (model.ViewModel.RequestedForEnabled)
                {
                    // The else-if chain adds at most one error for this field, checked in order:
                    // no value, then no SLA for that person in the section, then a requester
                    // without request authority.
                    if (!model.ViewModel.RequestedForSuggestionHelper.HasValue)
                        ModelState.AddModelError("RequestedForSuggestionHelper", Localization.FillInThisField);
                    else if (!tPerson.HasSla(model.ViewModel.RequestedForSuggestionHelper.Value, model.ViewModel.liHdTicketHdSectionId, model.ViewModel.liHdTicketSlaId))
                        ModelState.AddModelError("RequestedForSuggestionHelper", Localization.RequestedForNoSLA);
                    else if (model.ViewModel.RequestedForSuggestionHelper.HasValue && !tPerson.IsPersonTicketRequesterAuthority(model.ViewModel.liHdTicketUserPersonId))
                        ModelState.AddModelError("RequestedForSuggestionHelper", Localization.RequesterIsNotTicketRequestAuthority);
                }

                if (model.ViewModel.Assign)
                {
                    // A solver group is required only if the section offers regular or exceptional
                    // solver groups for this requester.
                    if (!model.ViewModel.SolverGroupId.HasValue &&
                        (tRole.GetSectionSolverGroups(model.ViewModel.liHdTicketHdSectionId, model.ViewModel.liHdTicketUserPersonId).Any() ||
                        tRole.GetSectionExceptionalSolverGroups(model.ViewModel.liHdTicketHdSectionId, model.ViewModel.liHdTicketUserPersonId).Any()))
                        ModelState.AddModelError("SolverGroupId", Localization.ChooseSolverGroup);

                    // Mode 2 needs a chosen person, and mode 1 discards any person sent with the
                    // form.
                    if (model.ViewModel.SolverAssignMode == 2 && !model.ViewModel.SolverPersonId.HasValue)
                        ModelState.AddModelError("SolverPersonId", Localization.ChoosePerson);

                    if (model.ViewModel.SolverAssignMode == 1)
                        model.ViewModel.SolverPersonId = null;
                }

                // Cost is validated only when it is present and visible. Its ValidationException
                // is mapped onto the field the exception names.
                if (model.ViewModel.Cost != null && model.ViewModel.Cost.Visible)
                {
                    try
                    {
                        model.ViewModel.Cost.TryValidate();
                    }
                    catch (ValidationException ex)
                    {
                        ModelState.AddModelError(ex.Field, ex.Message);
                    }
                }

                // All checks above run before this point, so the returned view carries every error
                // together.
                if (!ModelState.IsValid)
                {
                    return await ReturnAndPrepareViewModelRecordTicketAsync(model, cancellationToken);
                }

                // Creation may still throw the exceptions handled below, which send the user back
                // to the form with the entered data.
                ticketId = await ticketService.CreateTicketAsync(model.ViewModel, model.CustomColumns, cancellationToken);

                // NewStateId must have a value whenever AddRequired is set, because .Value throws
                // otherwise. This early redirect skips the performance headers and the readability
                // check below.
                if (model.ViewModel.AddRequired)
                    return RedirectToAction("ChangeTicketState", new { id = ticketId, newStateId = model.ViewModel.NewStateId!.Value, goBack = true });
            }
            #region Catches
            catch (API.SD.Exceptions.RequiredFieldsException ex)
            {
                // Each reported field is mapped to the form key its input uses. Without a field
                // list, only a general message is shown.
                if (ex.Fields != null && ex.Fields.Any())
                {
                    foreach (var f in ex.Fields)
                    {
                        // The ticket's Objects column is shown on the object picker's ObjectId
                        // input.
                        if (f.sTable == "tHdTicket" && f.sColumn == "Objects")
                        {
                            ModelState.AddModelError("Objects.ObjectId", Localization.FillInThisField);
                        }
                        else if (f.sTable == "tHdTicketCust")
                        {
                            // Custom columns get the error under both the .Value key and the bare
                            // key, so the message appears whichever name the rendered input uses.
                            ModelState.AddModelError($"custom.{f.sColumn}.Value", Localization.FillInThisField);
                            ModelState.AddModelError($"custom.{f.sColumn}", Localization.FillInThisField);
                        }
                        else
                        {
                            ModelState.AddModelError(f.sColumn, Localization.FillInThisField);
                        }
                    }
                }
                else
                {
                    ModelState.AddModelError("", ex.GetNewTicketMessage());
                }
                return await ReturnAndPrepareViewModelRecordTicketAsync(model, cancellationToken);
            }
            catch (Models.Exceptions.RequiredFieldsException ex)
            {
                ModelState.AddModelError(string.Empty, ex.MessageNoLink);
                return await ReturnAndPrepareViewModelRecordTicketAsync(model, cancellationToken);
            }
            catch (FormatException ex)
            {
                if (!ex.Message.Equals(CustomColumns.ModelErrorException))
                    ModelState.AddModelError(string.Empty, ex.Message);

                return await ReturnAndPrepareViewModelRecordTicketAsync(model, cancellationToken);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return await ReturnAndPrepareViewModelRecordTicketAsync(model, cancellationToken);
            }
            catch (MissingPermissionException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                return await ReturnAndPrepareViewModelRecordTicketAsync(model, cancellationToken);
            }
            #endregion
            // Reached only after a successful creation without AddRequired, so ticketId holds the
            // new ticket's id here.
            PerformanceHelper.AddPerformanceHeaders(Response, Global.Performance.Models.AppOperation.OperationType.FinishCreatingRequest, new List<Global.Performance.Models.AppOperationData>
            {
                new Global.Performance.Models.AppOperationData("TicketId", ticketId)
            }, this);

            // The creator may lack read access to the new ticket. In that case they land on the
            // ticket list instead of a detail page they cannot open.
            if (PersonPrincipal.CurrentPerson.CanReadTicket(ticketId))
            {
                return RedirectToAction("Index", new { id = ticketId });
            }
            else
            {
                return RedirectToAction("Index", "Tickets");
            }
        }

        /// <summary>
        /// Rebuilds the form after failed validation. It loads the form sections for the chosen
        /// section and the user's locale, prepares the view model's form data and returns the same
        /// view, so entered values and ModelState errors are shown again.
        /// </summary>
        private async Task<ActionResult> ReturnAndPrepareViewModelRecordTicketAsync(RecordTicketModel model, CancellationToken cancellationToken)
        {
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();

            // The ?. passes null on to PrepareFormDataAsync when no sections are returned.
            var formSections = (await rza.GetFormSectionsAsync(model.ViewModel.liHdTicketHdSectionId, localeId, cancellationToken))?.ToList();

            await model.ViewModel.PrepareFormDataAsync(localeId, formSections, cancellationToken, true);

            return View(model.ViewModel);
        }

        /// <summary>
        /// An explicit requesterId takes precedence over the current person. selectAllTemplates is
        /// passed on only when no requesterId is given.
        /// </summary>
        public ActionResult UseTicketTemplate(int? requesterId, int? linkedTicketId, int? relCompositeId, int? sectionId, bool showWarningBeforeOk = false, bool selectAllTemplates = false)
        {
            UseTicketTemplateModel model;
            if (requesterId.HasValue)
            {
                model = new UseTicketTemplateModel(requesterId.Value, sectionId);
                ViewBag.selectedRequester = requesterId;
            }
            else
            {
                model = new UseTicketTemplateModel(PersonPrincipal.CurrentPersonId, sectionId, selectAllTemplates);
                ViewBag.selectedRequester = PersonPrincipal.CurrentPersonId;
            }

            if (linkedTicketId.HasValue)
                model.LinkedTicketId = linkedTicketId.Value;

            // RelCompositeId is applied only when positive, while any linkedTicketId value is
            // applied.
            if (relCompositeId.HasValue && relCompositeId > 0)
                model.RelCompositeId = relCompositeId.Value;

            model.Grid.SectionId = sectionId;
            model.ShowWarningBeforeOk = showWarningBeforeOk;

            return PartialView("_UseTicketTemplate", model);
        }

        public ActionResult GetTicketTemplateSolverAndSolverGroup(int ticketTemplateId)
        {
            // Returns only the template's solver and solver group ids as JSON.
            TicketTemplate ticketTemplateData = GetTicketTemplateData(ticketTemplateId);
            return Json(new { SolverId = ticketTemplateData.SolverId, SolverGroupId = ticketTemplateData.SolverGroupId });
        }

        private TicketTemplate GetTicketTemplateData(int ticketTemplateId)
        {
            // Runs a parameterized Dapper query inside the connection scope's transaction. Query
            // buffers its rows by default, so FirstOrDefault reads them before the scope is
            // disposed, and it yields null when no template matches.
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<TicketTemplate>(@"
                    SELECT * FROM TicketTemplate T
                    WHERE T.id = @ticketTemplateId", new { ticketTemplateId }, scope.Transaction)
                    .FirstOrDefault();
            }
        }

        #endregion

        public JsonResult PriorityCalculator(int? impactColumnValueId, int? urgencyColumnValueId, int sectionId = 0)
        {
            int priority;
            // A section whose form shows neither impact nor urgency gets the default priority. A
            // sectionId of 0 always goes to the calculation.
            if (sectionId > 0 && !tHdSection.IsShowingImpactOrUrgency(sectionId))
            {
                priority = TicketPriority.Default();
            }
            else
            {
                // A missing impact or urgency falls back to the ticket's default column value
                // before the priority is calculated.
                priority = TicketPriority.PriorityCalculator(impactColumnValueId ?? tHdTicket.DefaultImpact.iColumnValueId,
                    urgencyColumnValueId ?? tHdTicket.DefaultUrgency.iColumnValueId);
            }

            return Json(priority);
        }

        private List<BaseTileModel> GetLastDisplayedTicketsList()
        {
            var ret = new List<BaseTileModel>();

            // Asks for five tickets for the current person and turns off their links.
            var lastDisplayedTickets = tHdTicket.GetLastDisplayedTickets(PersonPrincipal.CurrentPersonId, recordcount: 5);
            lastDisplayedTickets.ForEach(x => x.DontUseHref = true);

            // A group header row with Id -1 goes first, and the ticket tiles follow it in the
            // order returned.
            ret.Add(new BaseTileModel
            {
                Id = -1,
                Name = Localization.LastDisplayedTickets,
                HideIcon = true,
                RowType = SuggestionRowType.GroupName
            });

            ret.AddRange(lastDisplayedTickets);

            return ret;
        }

        #endregion
    }
}
