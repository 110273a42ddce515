/*
 * Serves the dialog for attaching an object to a ticket and handles the posts that attach or
 * detach objects. The GET action builds the form model and fills in a requester, taken from the
 * ticket when one is given and from the signed-in person otherwise. The POST action validates that
 * an object was chosen. It then creates the link only when both the ticket id and the object id
 * are present, and returns Json(1); on any failure it re-renders the same partial with errors.
 * Removal takes a comma-separated list of ids and turns any failure into an HTTP 500.
 */
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.ViewModels.SD.Ticket.TicketObject;
using Mimerex.API.Common.Service.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Mappers.SD.Ticket;
using Mimerex.WebApp.Resources;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD.Ticket;

[Route("Ticket/[action]")]
[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
public class TicketObjectController : Infrastructure.Controller
{
    ITicketRelationService _ticketRelationService;
    ITicketService _ticketService;
    ICurrentPersonService _currentPersonService;
    
    public TicketObjectController(ITicketRelationService ticketRelationService,
                                  ITicketService ticketService,
                                  ICurrentPersonService currentPersonService) : base("tickets", AppIds.SD)
    {
        _ticketRelationService = ticketRelationService;
        _ticketService = ticketService;
        _currentPersonService = currentPersonService;
    }

    #region Object - Add
    public async Task<ActionResult> AddObjectAsync(int? ticketId, CancellationToken cancellationToken)
    {
        AddTicketObjectViewModel viewModel = new AddTicketObjectViewModel() { TicketId = ticketId };
        // Without a ticket id the signed-in person's id is used, so the form has a requester
        // either way.
        viewModel.RequesterId = (ticketId != null)
                              ? await _ticketService.GetRequesterIdAsync(ticketId.Value, cancellationToken)
                              : _currentPersonService.Get().iPersonId;

        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/add-object");

        return PartialView("~/Views/SD/Ticket/TicketObject/_AddObject.cshtml", viewModel);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> AddObjectAsync(AddTicketObjectViewModel viewModel, CancellationToken cancellationToken)
    {
        // The help link is set before the try so every return path, including the error branch,
        // renders the partial with it.
        ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/add-object");

        try
        {
            // This runs before ModelState.IsValid is read, so a missing object id counts as a
            // failure alongside any binding errors.
            ValidateAddObject(viewModel);

            if (ModelState.IsValid)
            {
                // When TicketId is null nothing is stored, but Json(1) is still returned below.
                if (viewModel.TicketId != null)
                {
                    if (viewModel.ObjectId != null)
                    {
                        await _ticketRelationService.CreateWithObjectAsync(viewModel.TicketId.Value, viewModel.ObjectId.Value, _currentPersonService.Get().iPersonId, true, cancellationToken);
                    }
                }
                // Json(1) is the success marker for the caller; every other outcome returns the
                // form's HTML.
                return Json(1);
            }

            return PartialView("~/Views/SD/Ticket/TicketObject/_AddObject.cshtml", viewModel);
        }
        catch (Exception e)
        {
            // The empty key makes this a model-level error, so the form shows the message instead
            // of the request failing.
            ModelState.AddModelError("", e.Message);
            return PartialView("~/Views/SD/Ticket/TicketObject/_AddObject.cshtml", viewModel);
        }
    }

    /// <summary>
    /// Only ObjectId is checked, and the error is keyed by the field name so the view can show it
    /// beside that field.
    /// </summary>
    void ValidateAddObject(AddTicketObjectViewModel viewModel)
    {
        if (viewModel.ObjectId == null)
        {
            ModelState.AddModelError("ObjectId", Localization.FillInThisField);
        }
    }
    #endregion

    #region Object - Remove
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> RemoveObjectsAsync(int ticketId, string ids, CancellationToken cancellationToken)
    {
        try
        {
            // The ids arrive as one comma-separated string, for example "3,7,12", and are
            // converted before the service call.
            var intIds = ids.ToIntList(',');

            await _ticketRelationService.RemoveWithObjectsByIdsAsync(ticketId, intIds, _currentPersonService.Get().iPersonId, true, cancellationToken);
            return new EmptyResult();
        }
        catch (Exception e)
        {
            // Any exception raised in the try becomes an HTTP 500 that carries the original
            // message.
            throw new CustomHttpException(HttpStatusCode.InternalServerError, e.Message);
        }
    }
    #endregion
}
