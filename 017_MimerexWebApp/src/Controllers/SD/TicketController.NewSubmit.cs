/*
 * Handles the posted new-request form and several small helper endpoints of the ticket controller.
 * New fills the model with custom-column values and collects every validation error in ModelState
 * before it calls the ticket service to create the ticket. If validation fails, or a known
 * exception comes back from creation, it rebuilds the form through
 * ReturnAndPrepareViewModelRecordTicket and shows it again. The other actions render the template
 * picker, return template solver data, object counts or a calculated priority as JSON, and build
 * the last-displayed tickets list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Models.TicketTemplates;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Dapper;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.SD;

public partial class TicketController : Mimerex.WebApp.Infrastructure.Controller
{
    /// <summary>
    /// Runs every check before returning, so the user sees all errors at once. It then creates the
    /// ticket and picks a redirect based on the AddRequired, Popup and read-permission settings.
    /// </summary>
    [HttpPost, ValidateAntiForgeryToken, RequireMode("default")]
    public async Task<ActionResult> New(RecordTicketViewModel viewModel)
    {
        ViewBag.HelpUrl = Help.GetUrl("ui/requests/new-request");

        // Stays 0 until creation succeeds; the redirects after the try block use it as the new
        // ticket's id.
        int ticketId = 0;
        // The posted object ids are replaced by the ones the service reports as accessible only
        // when the AM activation flag is set; otherwise they pass through unchanged.
        if (ActivationHelper.IsAmActivated)
        {
            viewModel.Objects = ticketService.GetAccessibleObjectIds(viewModel.Objects);
        }

        var model = new RecordTicketModel(viewModel);
        try
        {
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.NewTicket, PersonPrincipal.CurrentPersonId);
            ViewBag.canUseTemplates = true;
            try
            {
                // Columns must be prepared before FetchValues reads the "Custom" form fields into
                // them. A FormatException carrying the CustomColumns.ModelErrorException message
                // adds no error here; any other message becomes a form-level error.
                model.PrepareCustomColumns(this.HttpContext, this.ModelState);
                model.CustomColumns.FetchValues(this.ControllerContext.HttpContext, "Custom", this.ModelState);
            }
            catch (FormatException e)
            {
                if (!e.Message.Equals(CustomColumns.ModelErrorException))
                    ModelState.AddModelError(string.Empty, e.Message);
            }
            
            model.CheckRequiredColumns(this.HttpContext, this.ModelState);
            
            // A section is accepted only if its id is at least 1, it is not a folder and it has no
            // target section.
            if(model.ViewModel.liHdTicketHdSectionId < 1 || model.Section.bHdSectionFolder || model.Section.TargetHdSectionId.HasValue)
                ModelState.AddModelError("liHdTicketHdSectionId", Localization.ChooseSection);

            // The request name may be left empty only when the chosen section has a ticket name
            // template.
            if (string.IsNullOrEmpty(model.ViewModel.sHdTicket) && string.IsNullOrEmpty(Ticket.GetTicketNameTemplate(model.ViewModel.liHdTicketHdSectionId)))
                ModelState.AddModelError("sHdTicket", Localization.EnterRequestName);

            // The SLA must be positive and held by the requester for the chosen section.
            if (model.ViewModel.liHdTicketSlaId < 1 || !tPerson.HasSla(model.ViewModel.liHdTicketUserPersonId, model.ViewModel.liHdTicketHdSectionId, model.ViewModel.liHdTicketSlaId))
                ModelState.AddModelError("liHdTicketSlaId", Localization.ChooseSla);
            
            if (model.ViewModel.UnregisteredUser && string.IsNullOrEmpty(model.ViewModel.RequesterContacts.sPerson))
                ModelState.AddModelError("RequesterContacts.sPerson", Localization.EnterNameAndSurname);
            
            // When the current user files a request for someone else, a StartingActKind of -1
            // means no act kind was chosen.
            if (PersonPrincipal.CurrentPersonId != model.ViewModel.liHdTicketUserPersonId && model.ViewModel.StartingActKind == -1)
                ModelState.AddModelError("StartingActKind", Localization.ChooseActKind);
            
            // The else-if chain records at most one error for RequestedForSuggestionHelper. The
            // last check tests the requester (liHdTicketUserPersonId), not the requested-for
            // person.
            if(model.ViewModel.RequestedForEnabled && !model.ViewModel.RequestedForSuggestionHelper.HasValue)
                ModelState.AddModelError("RequestedForSuggestionHelper", Localization.FillInThisField);
            else if (model.ViewModel.RequestedForEnabled && model.ViewModel.RequestedForSuggestionHelper.HasValue && !tPerson.HasSla(model.ViewModel.RequestedForSuggestionHelper.Value, model.ViewModel.liHdTicketHdSectionId, model.ViewModel.liHdTicketSlaId))
                ModelState.AddModelError("RequestedForSuggestionHelper", Localization.RequestedForNoSLA);
            else if (model.ViewModel.RequestedForEnabled && model.ViewModel.RequestedForSuggestionHelper.HasValue && !tPerson.IsPersonTicketRequesterAuthority(model.ViewModel.liHdTicketUserPersonId))
                ModelState.AddModelError("RequestedForSuggestionHelper", Localization.RequesterIsNotTicketRequestAuthority);

            if (model.ViewModel.Assign)
            {
                // A solver group is demanded only when the section offers the requester regular or
                // exceptional solver groups; with neither, an empty group passes.
                if (!model.ViewModel.SolverGroupId.HasValue && (tRole.GetSectionSolverGroups(model.ViewModel.liHdTicketHdSectionId, model.ViewModel.liHdTicketUserPersonId).Any() || tRole.GetSectionExceptionalSolverGroups(model.ViewModel.liHdTicketHdSectionId, model.ViewModel.liHdTicketUserPersonId).Any()))
                    ModelState.AddModelError("SolverGroupId", Localization.ChooseSolverGroup);

                if (model.ViewModel.SolverAssignMode == (int)SolverAssignMode.Assign && !model.ViewModel.SolverPersonId.HasValue)
                    ModelState.AddModelError("SolverPersonId", Localization.ChoosePerson);
                
                // In NoSolver mode any posted solver person is dropped before creation.
                if (model.ViewModel.SolverAssignMode == (int)SolverAssignMode.NoSolver)
                    model.ViewModel.SolverPersonId = null; 
            }
            // The property pattern also skips a null Cost; an invisible cost is not validated at
            // all.
            if (model.ViewModel.Cost is {Visible: true})
            {
                try
                {
                    model.ViewModel.Cost.TryValidate();
                }
                catch (Mimerex.API.SD.Exceptions.ValidationException ex)
                {
                    ModelState.AddModelError(ex.Field, ex.Message);
                }
            }

            if (!ModelState.IsValid)
                return await ReturnAndPrepareViewModelRecordTicket(model);

            // The request's abort token is passed on so a cancelled request can stop creation.
            ticketId = await ticketService.CreateTicketAsync(model.ViewModel, model.CustomColumns, HttpContext.RequestAborted);

            // Goes straight to the state-change action for the new ticket. NewStateId is read with
            // .Value, so it must be set whenever AddRequired is true.
            if (model.ViewModel.AddRequired)
                return RedirectToAction(nameof(ChangeTicketState), new { id = ticketId, state = model.ViewModel.NewStateId.Value, redirectToIndex = true });
        }
        catch (RequiredFieldsException e)
        {
            // Listed fields are mapped to the form keys the view uses. With no field list, the
            // exception's new-ticket message is shown at form level instead.
            if (e.Fields != null && e.Fields.Any())
            {
                foreach (var field in e.Fields)
                {
                    // A missing object list is reported on the Objects.ObjectId key rather than on
                    // the bare column name.
                    if(field.sTable == "tHdTicket" && field.sColumn == "Objects"){
                        this.ModelState.AddModelError("Objects.ObjectId", Localization.FillInThisField);
                    }
                    else if(field.sTable == "tHdTicketCust"){
                        // Custom columns get the error on both the value key and the column key,
                        // so either form element can show it.
                        this.ModelState.AddModelError("custom." + field.sColumn + ".Value", Localization.FillInThisField);
                        this.ModelState.AddModelError("custom." + field.sColumn, Localization.FillInThisField);
                    }else{
                        this.ModelState.AddModelError(field.sColumn, Localization.FillInThisField);
                    }
                }                
            }
            else
            {
                this.ModelState.AddModelError("", e.GetNewTicketMessage());
            }
            return await ReturnAndPrepareViewModelRecordTicket(model);
        }
        catch (Mimerex.WebApp.Models.Exceptions.RequiredFieldsException e)
        {
            // This exception type comes from the WebApp models namespace, not the API one caught
            // above; only its message without link is shown.
            ModelState.AddModelError(string.Empty, e.MessageNoLink);
            return await ReturnAndPrepareViewModelRecordTicket(model);
        }
        catch (FormatException e)
        {
            // The same rule as the inner catch applies to FormatExceptions raised outside the
            // custom-column block, for example during creation.
            if (!e.Message.Equals(CustomColumns.ModelErrorException))
                ModelState.AddModelError(string.Empty, e.Message);
            return await ReturnAndPrepareViewModelRecordTicket(model);
        }
        catch (Mimerex.API.SD.Exceptions.ValidationException ex)
        {
            // Validation errors from the service are bound to the field the exception names.
            ModelState.AddModelError(ex.Field, ex.Message);
            return await ReturnAndPrepareViewModelRecordTicket(model);
        }
        catch (MissingPermissionException ex)
        {
            ModelState.AddModelError(string.Empty, ex.Message);
            return await ReturnAndPrepareViewModelRecordTicket(model);
        }

        // Popup submissions redirect to the empty popup page without adding the performance
        // headers.
        if (model.ViewModel.Popup)
            return RedirectToAction("Index", "PopupEmpty", new { objectId = ticketId, kind = "ticket" });

        PerformanceHelper.AddPerformanceHeaders(Response, AppOperation.OperationType.TicketCreate, new List<AppOperationData> { new AppOperationData("TicketId", ticketId) }, this);

        // A requester who cannot read the created ticket is sent to the ticket list instead of its
        // detail page.
        if (PersonPrincipal.CurrentPerson.CanReadTicket(ticketId))
            return RedirectToAction(nameof(Index), new { id = ticketId });

        return RedirectToAction("Index", "Tickets");
    }

    /// <summary>
    /// The posted view model lacks the form layout, so it is rebuilt in the current user's locale
    /// before the same view is rendered again.
    /// </summary>
    private async Task<ActionResult> ReturnAndPrepareViewModelRecordTicket(RecordTicketModel model)
    {
        await PrepareFormDataAsync(model.ViewModel, PersonPrincipal.CurrentPerson.LocaleId());
        return View(model.ViewModel);
    }

    /// <summary>
    /// Lays the form's columns out in the service's form sections, in the language given.
    /// </summary>
    private async Task PrepareFormDataAsync(NewTicketViewModel viewModel, int localeId)
    {
        // A null section result becomes a null list for the view model's PrepareFormDataAsync.
        var sections = await DIContainerAccessor.Get<Service.SD.FormEditor.Interfaces.INewTicketSectionFormService>()
            .GetFormSectionsAsync(viewModel.liHdTicketHdSectionId, localeId, HttpContext.RequestAborted);
        await viewModel.PrepareFormDataAsync(localeId, sections?.ToList(), HttpContext.RequestAborted, true);
    }

    /// <summary>
    /// With a requester given, the two-argument model constructor is used and selectAllTemplates is
    /// ignored. Without one, the current user is the requester.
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
        {
            model.LinkedTicketId = linkedTicketId.Value;
        }

        // Only a positive composite id is stored; a linked ticket id is stored for any value.
        if (relCompositeId.HasValue && relCompositeId > 0)
        {
            model.RelCompositeId = relCompositeId.Value;
        }

        model.Grid.SectionId = sectionId;

        model.ShowWarningBeforeOk = showWarningBeforeOk;

        return PartialView("_UseTicketTemplate", model);
    }

    /// <summary>
    /// Returns only the template's solver and solver group, read from its database row.
    /// </summary>
    public ActionResult GetTicketTemplateSolverAndSolverGroup(int ticketTemplateId)
    {
        var ticketTemplate = GetTicketTemplateData(ticketTemplateId);
        return Json(new
        {
            SolverId = ticketTemplate.SolverId,
            SolverGroupId = ticketTemplate.SolverGroupId
        });
    }

    public async Task<ActionResult> GetTicketObjectCount(int ticketId)
    {
        var count = await DIContainerAccessor.Get<Service.SD.Ticket.Interfaces.ITicketObjectService>().GetCountAsync(ticketId, HttpContext.RequestAborted);
        return Json(new
        {
            Count = count
        });
    }

    /// <summary>
    /// The id is passed as a Dapper parameter. FirstOrDefault yields null when no row matches, and
    /// the connection scope is disposed after the query.
    /// </summary>
    private TicketTemplate GetTicketTemplateData(int ticketTemplateId)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            return scope.Connection.Query<TicketTemplate>(@"
                    SELECT * FROM TicketTemplate T
                    WHERE T.id = @ticketTemplateId",
                new
                {
                    ticketTemplateId = ticketTemplateId
                }, scope.Transaction).FirstOrDefault();
        }
    }

    /// <summary>
    /// If a positive section hides impact and urgency, the default priority is returned. Otherwise
    /// missing impact or urgency falls back to the ticket defaults; with sectionId 0 the calculator
    /// is always used.
    /// </summary>
    public JsonResult PriorityCalculator(int? impactColumnValueId, int? urgencyColumnValueId, int sectionId = 0)
    {
        var priority = 0;
        if (sectionId > 0 && !tHdSection.IsShowingImpactOrUrgency(sectionId))
            priority = TicketPriority.Default();
        else
            priority = TicketPriority.PriorityCalculator(impactColumnValueId ?? tHdTicket.DefaultImpact.iColumnValueId, urgencyColumnValueId ?? tHdTicket.DefaultUrgency.iColumnValueId);
        return Json(priority);
    }

    /// <summary>
    /// The list starts with a group-name header tile (Id -1, no icon), followed by the user's last
    /// displayed tickets, each with DontUseHref set.
    /// </summary>
    private List<BaseTileModel> GetLastDisplayedTicketsList()
    {
        var result = new List<BaseTileModel>();
        var resultList = tHdTicket.GetLastDisplayedTickets(PersonPrincipal.CurrentPersonId);
        resultList.ForEach(x => x.DontUseHref = true);
        result.Add(new BaseTileModel() { Id = -1, Name = Localization.LastDisplayedTickets, HideIcon = true, RowType = SuggestionRowType.GroupName });
        result.AddRange(resultList);
        return result;
    }
}
