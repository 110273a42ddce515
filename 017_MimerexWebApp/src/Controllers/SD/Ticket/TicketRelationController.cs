/*
 * Handles creating, editing and removing links between two tickets through a partial dialog. Two
 * relation services are involved. The one from the API namespace writes links through Create,
 * UpdateAsync and RemoveAsync. The one from the web app's service namespace builds dialog models
 * and relation-type lists. The POST actions first run PrepareTicketRelationViewModel, which turns
 * text ticket inputs into ids and reloads the relation types. They then run
 * ValidateTicketRelationViewModel, which rejects any end the current person cannot read, by adding
 * ModelState errors. On success they return the relation id as JSON; otherwise the partial is
 * re-rendered. The remove action and the edit GET action turn exceptions into CustomHttpException
 * status codes.
 */
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.ViewModels.SD.Ticket.TicketRelation;
using Mimerex.API.Common.Service.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Mappers.SD.Ticket;
using Mimerex.WebApp.Resources;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD.Ticket;

[Route("Ticket/[action]")]
[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
public class TicketRelationController : Infrastructure.Controller
{
    ITicketRelationService _ticketRelationService;
    /// <summary>
    /// This has the same interface name as the field above, but it comes from the web app's
    /// namespace and is used here only for reads that build dialog models.
    /// </summary>
    Service.SD.Ticket.Interfaces.ITicketRelationService _ticketRelationServiceWA;
    /// <summary>
    /// This ticket service is used only to look up a ticket by its tag when the begin input is not
    /// numeric.
    /// </summary>
    Service.SD.Ticket.Interfaces.ITicketService _ticketService;
    ICurrentPersonService _currentPersonService;
    /// <summary>
    /// These rights checks decide whether each end of a relation is accepted.
    /// </summary>
    IPersonRightsService _personRightsService;

    public TicketRelationController(ITicketRelationService ticketRelationService,
                                    Service.SD.Ticket.Interfaces.ITicketRelationService ticketRelationServiceWA,
                                    Service.SD.Ticket.Interfaces.ITicketService ticketService,
                                    ICurrentPersonService currentPersonService,
                                    IPersonRightsService personRightsService) : base("tickets", AppIds.SD)
    {
        _ticketRelationService = ticketRelationService;
        _ticketRelationServiceWA = ticketRelationServiceWA;
        _ticketService = ticketService;
        _currentPersonService = currentPersonService;
        _personRightsService = personRightsService;
    }

    #region Relations - Add
    public async Task<ActionResult> AddRelationAsync(int? endTicketId, string endTicketDisplayName, CancellationToken cancellationToken)
    {
        // Both arguments are passed on as received, including a null endTicketId.
        var relationModel = await _ticketRelationServiceWA.GetRelationModelForAddAsync(endTicketId, endTicketDisplayName, cancellationToken);
        var viewModel = relationModel.ToTicketRelationViewModel();

        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit-link");

        return PartialView("~/Views/SD/Ticket/TicketRelation/_Relation.cshtml", viewModel);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> AddRelationAsync(TicketRelationViewModel viewModel, CancellationToken cancellationToken)
    {
        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit-link");

        try
        {
            // Preparation runs first so that every later re-render of the partial has the
            // relation-type list and the parsed ids.
            viewModel = await PrepareTicketRelationViewModel(viewModel, cancellationToken);

            if (ModelState.IsValid)
            {
                #region Relation exists
                // Zpetna relace
                if (viewModel.BeginTicketId == null)
                {
                    // Reached when the begin text did not parse as an integer. The text is then
                    // looked up as a ticket tag; for example, "abc" fails int.TryParse and is
                    // searched for here.
                    var endTicketModel = await _ticketService.GetByTagAsync(viewModel.InvalidInputTextTicketBegin, cancellationToken);

                    // Nenalezene zadosti
                    if (endTicketModel == null)
                    {
                        ModelState.AddModelError("BeginTicketId", string.Format(Localization.TicketDoesntExistsText, viewModel.InvalidInputTextTicketBegin));
                        return PartialView("~/Views/SD/Ticket/TicketRelation/_Relation.cshtml", viewModel);
                    }

                    // The resolved id replaces the missing one so that the validation below sees a
                    // concrete ticket.
                    viewModel.BeginTicketId = endTicketModel.iHdTicketId;
                }
                #endregion

                #region Validate ViewModel
                // Validation comes after begin resolution because it rejects a null BeginTicketId.
                // The end ticket gets no tag lookup, so non-numeric end text leaves EndTicketId
                // null and fails here.
                ValidateTicketRelationViewModel(viewModel);
                if (!ModelState.IsValid)
                {
                    return PartialView("~/Views/SD/Ticket/TicketRelation/_Relation.cshtml", viewModel);
                }
                #endregion

                var relationModel = viewModel.ToTicketRelationModel();
                // The current person is recorded as the actor; the response carries RelationId as
                // held by the view model.
                _ticketRelationService.Create(relationModel, _currentPersonService.Get().iPersonId);
                return Json(viewModel.RelationId);
            }
        }
        catch (Exception e)
        {
            // The exception message becomes a model-level error, so the dialog shows it.
            ModelState.AddModelError("", e.Message);
        }

        // Reached when ModelState is invalid or after an exception.
        return PartialView("~/Views/SD/Ticket/TicketRelation/_Relation.cshtml", viewModel);
    }

    /// <summary>
    /// Mutates and returns the same instance. Input "42" sets BeginTicketId to 42, while
    /// non-numeric or empty text leaves any bound id unchanged.
    /// </summary>
    async Task<TicketRelationViewModel> PrepareTicketRelationViewModel(TicketRelationViewModel viewModel, CancellationToken cancellationToken)
    {
        // ID zadostí mohli být vstupně jen textově z frontendu => parsování na int id
        if (int.TryParse(viewModel.InvalidInputTextTicketBegin, out int beginTicketId))
        {
            viewModel.BeginTicketId = beginTicketId;
        }
        if (int.TryParse(viewModel.InvalidInputTextTicketEnd, out int endTicketId))
        {
            viewModel.EndTicketId = endTicketId;
        }

        // The relation types are reloaded on every call and mapped to view-model items for the
        // dropdown.
        viewModel.RelationTypeItems = (await _ticketRelationServiceWA.GetTicketRelationTypeItemModelsAsync(cancellationToken))
                                                                     .Select(item => item.ToTicketRelationTypeItemViewModel());

        return viewModel;
    }

    /// <summary>
    /// A ticket the person cannot read is reported with the same message as a missing one. A null
    /// id is formatted into the message as empty text.
    /// </summary>
    void ValidateTicketRelationViewModel(TicketRelationViewModel viewModel)
    {
        // Fetched once and used for both end checks.
        var currentPerson = _currentPersonService.Get();

        // Neexistujici aktualni zadost
        if (viewModel.BeginTicketId == null || !_personRightsService.CanReadTicket(currentPerson.iPersonId, viewModel.BeginTicketId.Value))
        {
            ModelState.AddModelError("BeginTicketId", string.Format(Localization.TicketDoesntExistsText, viewModel.BeginTicketId));
        }

        // Neexistujici souvisejici zadost
        if (viewModel.EndTicketId == null || !_personRightsService.CanReadTicket(currentPerson.iPersonId, viewModel.EndTicketId.Value))
        {
            ModelState.AddModelError("EndTicketId", string.Format(Localization.TicketDoesntExistsText, viewModel.EndTicketId));
        }
    }
    #endregion

    #region Relations - Remove
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> RemoveRelationAsync(int relationId, CancellationToken cancellationToken)
    {
        try
        {
            // The removal is recorded against the current person.
            await _ticketRelationService.RemoveAsync(relationId, _currentPersonService.Get().iPersonId, cancellationToken);
            return new EmptyResult();
        }
        catch (InvalidOperationException e)
        {
            // An InvalidOperationException from removal is reported as 404. This catch has to
            // precede the general one, as C# requires.
            throw new CustomHttpException(HttpStatusCode.NotFound, e.Message);
        }
        catch (Exception e)
        {
            // Every other failure becomes a 500 that carries the original message.
            throw new CustomHttpException(HttpStatusCode.InternalServerError, e.Message);
        }
    }
    #endregion

    #region Relations - Edit
    public async Task<ActionResult> EditRelationAsync(int relationId, int endTicketId, CancellationToken cancellationToken)
    {
        try
        {
            // The relation id and the end ticket id together select the model the dialog shows.
            var relationModel = await _ticketRelationServiceWA.GetRelationModelForEditAsync(relationId, endTicketId, cancellationToken);
            var viewModel = relationModel.ToTicketRelationViewModel();
            // Both ends must be readable before the relation is shown.
            ValidateTicketRelationViewModel(viewModel);
            if (!ModelState.IsValid)
                throw new CustomHttpException(HttpStatusCode.NotFound);

            ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit-link");

            return PartialView("~/Views/SD/Ticket/TicketRelation/_Relation.cshtml", viewModel);
        }
        catch (Exception e)
        {
            // Exceptions from loading or mapping are reported as 500 with their message.
            throw new CustomHttpException(HttpStatusCode.InternalServerError, e.Message);
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> EditRelationAsync(TicketRelationViewModel viewModel, CancellationToken cancellationToken)
    {
        // Set before the try so the error path's re-render also carries the help link.
        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/edit-link");

        try
        {
            // Unlike the add action, editing does no tag lookup, so a non-numeric begin text with
            // no bound BeginTicketId fails validation.
            viewModel = await PrepareTicketRelationViewModel(viewModel, cancellationToken);

            #region Validate ViewModel
            ValidateTicketRelationViewModel(viewModel);
            #endregion
                
            if (ModelState.IsValid)
            {
                var model = viewModel.ToTicketRelationModel();
                // UpdateAsync returns the relation id that is sent back as JSON.
                int relationId = await _ticketRelationService.UpdateAsync(model, _currentPersonService.Get().iPersonId, cancellationToken);

                return Json(relationId);
            }
        }
        catch (Exception e)
        {
            ModelState.AddModelError("", e.Message);
        }

        // Reached on validation failure or after an exception, re-rendering the dialog with its
        // errors.
        return PartialView("~/Views/SD/Ticket/TicketRelation/_Relation.cshtml", viewModel);
    }
    #endregion
}
