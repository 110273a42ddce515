/*
 * Serves the ticket approval, deadline-change and solver-assignment pages of a controller limited
 * to the SD module. Each GET action loads a model by id and answers 404 when the ticket is
 * missing. It answers 403 when the current person lacks the needed authority or role, and
 * otherwise sets the navigation commands and a help URL before rendering. The deadline POST
 * validates the input, executes the change and then notifies people mentioned in the reason text,
 * while the approve POST hands its model to ApprovalDone. A cached ticket error message links the
 * two deadline actions: the POST clears it and the GET shows it as a model error.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.API;
using Mimerex.API.Utils;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.Context;
using Mimerex.Global;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Commands;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
  [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
  public partial class TicketController : Mimerex.WebApp.Infrastructure.Controller
  {
    /// <summary>
    /// Sends mention notifications after a deadline change has been executed.
    /// </summary>
    private readonly INotificationService _notificationService;
    /// <summary>
    /// Builds the command bar stored in ViewBag.Navigation for each page.
    /// </summary>
    private readonly Mimerex.WebApp.Service.Common.Commands.Interfaces.ICommandsWrapperService _cws;

    public ActionResult Approve(int approvalItemId)
    {
      ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/approve-or-reject");
      var model = new TicketApprovalModel();

      try
      {
        // Any failure while loading by approval item id is answered as 404, the same as a ticket
        // that cannot be found.
        model.SetByApprovalItemId(approvalItemId);
      }
      catch (Exception ex)
      {
        throw new CustomHttpException(HttpStatusCode.NotFound);
      }

      if (model.Ticket == null)
      {
        throw new CustomHttpException(HttpStatusCode.NotFound);
      }

      // While the approval is still open, access is judged against the whole ticket; once it has a
      // result, access is judged against this one approval item instead.
      if (model.ApprovalResultTicket == ApprovalResult.NA)
      {
        //approval je jeste otevreny
        if (!model.Ticket.isTicketApprovalAuthority(PersonPrincipal.CurrentPersonId))
        {
          throw new CustomHttpException(HttpStatusCode.Forbidden,
                      string.Format(Localization.AccessDeniedTextExtended, model.TicketId.ToString()));
        }

        //Kontrola, zda dany workflow neni definovan uzivatelem. Pokud ano, tak se na funkce configuration nebere ohled
        var currentStep = tHdTicketApprovalItem.GetCurrentStep(model.TicketId);
        // A step with a non-empty custom URL sends the user to that URL plus "/Approve" with the
        // same approvalItemId, so the built-in form and its commands are skipped.
        if (currentStep != null && currentStep.sApprovalSchemaItemCustomUrl is { Length: > 0 })
        {
          return Redirect(UrlHelper.Content(currentStep.sApprovalSchemaItemCustomUrl + "/Approve", new { approvalItemId }));
        }

        ViewBag.Navigation = _cws.SetCommands(CommandsForPage.ApproveOrReject); /* Ok | Cancel does not depend on selected radiobox */
      }
      else
      {
        if (!tPerson.IsApprovalItemApprovalAuthority(PersonPrincipal.CurrentPersonId, approvalItemId))
        {
          throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId.ToString()));
        }
      }

      return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult Approve(TicketApprovalModel model)
    {
      ViewBag.Navigation = _cws.SetCommands(CommandsForPage.ApproveOrReject); /* Ok | Cancel does not depend on selected radiobox */
      return ApprovalDone(model);
    }

    /// <summary>
    /// Deadline request form
    /// </summary>
    public ActionResult Deadline(int id)
    {
      if (id <= 0)
      {
        throw new CustomHttpException(HttpStatusCode.NotFound, Localization.NotFound);
      }

      var model = new TicketDeadlineModel(id);
      if (model.Ticket == null)
      {
        throw new CustomHttpException(HttpStatusCode.NotFound);
      }

      if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
      {
        throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, id));
      }

      // The message is only looked up here; the deadline POST removes it at its start, so an error
      // left by an earlier attempt is not carried into a new submission.
      CacheUtil.TryGetFromCache<string>(CacheIdUtils.TicketErrors(), out string exceptionMessage);
      if (exceptionMessage != null)
      {
        ModelState.AddModelError("", exceptionMessage);
      }

      ViewBag.Navigation = _cws.SetCommands(CommandsForPage.OnlySubmitOk);
      ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/deadline");

      return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult Deadline(TicketDeadlineModel model)
    {
      ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/deadline");

      try
      {
        CacheUtil.RemoveItem(CacheIdUtils.TicketErrors());

        if (!model.Ticket.CanEdit(PersonPrincipal.CurrentPersonId))
        {
          throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedTextExtended, model.TicketId));
        }

        bool validationResult = true;

        // Errors from the deadline and cost checks are recorded in ModelState, so the IsValid
        // check below already returns the form for them.
        if (!model.Deadline.Validate())
        {
          ModelState.AddModelError("Deadline", Localization.InvalidFormat);
          validationResult = false;
        }

        if (model.Cost != null && model.Cost.Visible)
        {
          try
          {
            model.Cost.TryValidate();

          }
          catch (Mimerex.API.SD.Exceptions.ValidationException vexc)
          {
            ModelState.AddModelError(vexc.Field, vexc.Message);
            validationResult = false;
          }
        }

        ViewBag.Navigation = _cws.SetCommands(CommandsForPage.OnlySubmitOk);

        // IsValid also covers model binding errors, so the later checks run only on input that
        // parsed cleanly.
        if (!ModelState.IsValid)
        {
          return View(model);
        }

        /* Original deadline is the same as new deadline entered?  */
        if ((model.Ticket.dHdTicketDeadline == null && !model.Deadline.HasValue)
            || (model.Ticket.dHdTicketDeadline != null && model.Deadline.HasValue && model.Ticket.dHdTicketDeadline == model.Deadline.Value))
        {
          ModelState.AddModelError("", Localization.DeadlineWasntChanged);
          validationResult = false;
        }

        // A reason is required for every deadline change, and it is also the text scanned for
        // mentions after execution.
        if (string.IsNullOrEmpty(model.Message))
        {
          ModelState.AddModelError("Message", Localization.EnterReasonOfOperation);
          validationResult = false;
        }

        if (!validationResult)
        {
          return View(model);
        }

        // Notifications come after Execute, so if Execute throws a ValidationException, no one is
        // notified.
        model.Execute();

        var mentionedIds = MentionHelper.ExtractMentionedPersonIds(model.Message);
        _notificationService.NotifyOnMention(model.TicketId, model.DeadlineActId, mentionedIds, PersonPrincipal.CurrentPerson.sPerson, MentionContext.DeadlineChanged);

        // A drawer request gets an empty result instead of being redirected to the ticket page.
        if (IsDrawerRequest)
        {
          return EmptyResultView();
        }
        else
        {
          return RedirectToAction("Index", new { id = model.TicketId });
        }
      }
      catch (Mimerex.API.SD.Exceptions.ValidationException validationException)
      {
        // A validation failure raised during execution is shown as a form-level error with the
        // submitted values kept.
        ModelState.AddModelError(string.Empty, validationException.Message);

        return View(model);
      }
    }

    /// <summary>
    /// Request form
    /// </summary>
    public ActionResult Assign(int id, int CheckLastSolverId = -1, bool returnToMainSolver = false)
    {
      ViewBag.Navigation = _cws.SetCommands(CommandsForPage.SubmitOkAndAttachment);
      ViewBag.HelpUrl = Help.GetUrl("ui/requests/request/assign-to-solver");

      if (id <= 0)
      {
        throw new CustomHttpException(HttpStatusCode.NotFound, Localization.NotFound);
      }

      var model = new TicketAssignModel(id);
      if (model.Ticket == null)
      {
        throw new CustomHttpException(HttpStatusCode.NotFound);
      }

      var currentPerson = PersonPrincipal.CurrentPerson;
      // Any one of the five listed roles is enough to open the assignment form.
      if (!currentPerson.HaveTicketRole(model.TicketId, roles:
                  tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator
                | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember))
      {
        throw new CustomHttpException(HttpStatusCode.Forbidden,
                                      string.Format(Localization.AccessDeniedTextExtended, model.TicketId.ToString()));
      }

      // When the ticket already has a solver and the person is a section solver without operator,
      // manager or ticket solver rights, the form warns that the solver will be replaced.
      if (model.Ticket.liHdTicketSolverPersonId > 0 && currentPerson.HaveTicketRole(model.TicketId, roles: tPerson.TicketRoles.SectionSolver))
      {
        if (!currentPerson.HaveTicketRole(model.TicketId, roles: tPerson.TicketRoles.SectionOperator
                | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver))
        {
          model.WarningText.Add(string.Format(Localization.ChangeSolverWarning, model.Ticket.SolverPerson.sPerson));
        }
      }

      // The default of -1 turns the last-solver check off; any other value is compared with the
      // current solver, where no solver counts as 0.
      if (CheckLastSolverId != -1)
      {
        if (model.Ticket.liHdTicketSolverPersonId.GetValueOrDefault() != CheckLastSolverId)
        {
          // For example, CheckLastSolverId 12 on a ticket with no solver gives 0, which differs
          // from 12, so the warning names the dispatcher.
          string currentSolverName = model.Ticket.liHdTicketSolverPersonId == null ? Localization.dispatcher
                                                                                  : (tPerson.Get(model.Ticket.liHdTicketSolverPersonId.Value).sPerson ?? "");
          model.WarningText.Add(string.Format(Localization.UnexpectedSolverChangeFirst, currentSolverName));
        }

        // The solver id read here is kept in the model, with no solver stored as 0.
        model.ExpectedLastSolverId = model.Ticket.liHdTicketSolverPersonId.GetValueOrDefault();
      }

      if (returnToMainSolver)
      {
        // Setting the group to 0 and the mode to Solver opens the form ready to assign a single
        // solver instead of a solver group.
        model.NewSolverGroupId = 0;
        model.SolverAssignMode = TicketAssignModel.SolverAssignModes.Solver;
      }

      return View(model);
    }
  }
}
