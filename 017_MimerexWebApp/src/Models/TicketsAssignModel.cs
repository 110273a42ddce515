/*
 * Reassigns a batch of tickets to a new solver and/or solver group, can also move them to a chosen
 * state, and records a reason for each ticket it skips instead of stopping. The ticket-id
 * constructor loads only non-removed tickets and prefills the message with the user's signature.
 * It also works out whether a solver group must be chosen and whether to warn about tickets that
 * already have an assignee. Execute validates the input once and resolves the new solver and
 * group. Then, ticket by ticket, it checks workflow and roles, calls SolverChange in that ticket's
 * own transaction, and may follow with ChangeState.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Service.SD;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class TicketsAssignModel : TicketsActionModel
    {
        /// <summary>
        /// New Solver person ID
        /// </summary>
        [Display(ResourceType = typeof(Resources.Localization), Name = "Solver")]
        public int? NewSolverId { get; set; }

        [Display(ResourceType = typeof(Resources.Localization), Name = "SolverGroup")]
        public int? NewSolverGroupId { get; set; }

        /// <summary>
        /// The value 2 makes Execute require NewSolverId. The value 1 makes Execute clear
        /// NewSolverId, so SolverChange receives no solver. Any other value triggers neither rule.
        /// </summary>
        public int SolverAssignMode { get; set; }

        public bool ShowSolverGroup { get; set; }

        [Display(ResourceType = typeof(Resources.Localization), Name = "MessageForSolver")]
        public string Message { get; set; }

        /// <summary>
        /// The target state is applied in Execute only when SolverChange itself left the ticket's
        /// state unchanged.
        /// </summary>
        public int? TicketStateId { get; set; }

        public AttachmentsModel Attachments { get; set; }

        /// <summary>
        /// Identifies the temporary in-text images of Message. It is passed together with
        /// Attachments.UniqueUploadId whenever the message is processed or stored.
        /// </summary>
        public Guid UniqueUploadId { get; set; }

        public UrlHelper Url { get; set; }

        /// <summary>
        /// Set by the ticket-id constructor when at least one loaded ticket already has a solver or
        /// a solver group.
        /// </summary>
        public bool ShowWarning { get; private set; }
        /// <summary>
        /// Holds one reason per ticket that Execute skipped or failed on.
        /// </summary>
        public CumulativeError Error { get; set; }
        #region constructors

        /// <summary>
        /// Sets up the same helpers as the ticket-id constructor, but no message, no defaults and
        /// no flags.
        /// </summary>
        public TicketsAssignModel()
            :base()
        {
            Attachments = new AttachmentsModel();
            Cost = new WorkTimeCostModel();
            UniqueUploadId = Guid.NewGuid();

            Error = new CumulativeError(Resources.Localization.SomeTicketsWereNotAssigned);
        }

        public TicketsAssignModel(string ticketIds)
            : base(ticketIds, FillTicketList.OnlyNotRemoved)
        {
            Attachments = new AttachmentsModel();
            Cost = new WorkTimeCostModel();
            UniqueUploadId = Guid.NewGuid();

            Error = new CumulativeError(Resources.Localization.SomeTicketsWereNotAssigned);

            var sig = Signature;

            // An empty signature gives an empty message. Otherwise a line break is placed in front
            // of the signature.
            Message = string.IsNullOrEmpty(sig) ? "" : "<br />" + sig;
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);

            // Execute treats 0 as "no group". This default therefore passes the ShowSolverGroup
            // null check without assigning a group.
            NewSolverGroupId = 0; //in ticketassignmodel default value is 0

            this.SolverAssignMode = 2;


            // Execute demands a group choice only when some ordinary or exceptional solver group
            // is offered for these tickets.
            this.ShowSolverGroup = tRole.GetSolverGroupsForTickets(ticketIds, "").Any() || tRole.GetExceptionalSolverGroupsForTickets(ticketIds, "").Any();

            CheckSolversAndSolverGroups();
        }
        #endregion

        public bool ShowExceptionalSolvers
        {
            // The suggested exceptional solvers are queried again on every read.
            get { return tPerson.SuggestExceptionalSolversForTickets(this.TicketIds, "").Any(); }
        }

        /// <summary>
        /// Determines, whether the user can change the ticket state selected for the tickets.
        /// </summary>
        /// <remarks>
        ///     Only tickets that have the same ticket type can change the state.
        ///     Tickets that have at least one unresolved approval can't change the state.
        ///     The user can only select the states that were offered for every ticket in the set.
        /// </remarks>
        /// <returns><c>true</c> if the user can change the ticket state; otherwise, <c>false</c></returns>
        public bool CanChangeState
        {
            get
            {

                // Short-circuit evaluation means approvals and available states are queried only
                // when all tickets share one ticket type.
                return tHdTicket.HaveTicketsSameTicketType(TicketIds) &&
                    tHdTicket.GetApprovalTicketsCount(TicketIds) == 0 &&
                    tHdTicket.GetAvailableStates(TicketIds, TicketStateModel.ChangeStateMode.ChangeSolver).Any();
            }
        }

        private void CheckSolversAndSolverGroups()
        {
            foreach (var ticket in TicketList)
            {
                // One assigned ticket is enough to raise the warning, so the loop stops at the
                // first one found.
                if (ticket.HasSolver() || ticket.SolverGroupRoleId.HasValue)
                {
                    ShowWarning = true;
                    break;
                }

            }
        }
        public override void Execute()
        {
            
            // After the parameterless constructor the list can be empty. It is then filled with
            // all tickets, including removed ones, unlike the ticket-id constructor.
            if (TicketList.Count == 0)
            {
                FillList(FillTicketList.All);
            }
            // Recorded before validation and filtering, so it is the full batch size.
            Error.Tickets = TicketList.Count;
            List<tAct> acts = new List<tAct>();

            // These checks throw before any ticket is touched, so an invalid form changes nothing.
            if (ShowSolverGroup && NewSolverGroupId == null)
            {
                throw new Mimerex.API.SD.Exceptions.ValidationException("NewSolverGroupId", Resources.Localization.ChooseSolverGroup);
            }
            if (SolverAssignMode == 2 && NewSolverId == null)
            {
                throw new Mimerex.API.SD.Exceptions.ValidationException("NewSolverId", Resources.Localization.ChooseNewSolver);
            }
            if (Cost != null && !Cost.Validate())
            {
                throw new Mimerex.API.SD.Exceptions.ValidationException(string.Empty, Resources.Localization.InvalidCostFormat);
            }
            // In mode 1 a solver selection left over from the form is dropped, so it never reaches
            // SolverChange.
            if (SolverAssignMode == 1)
            {
                NewSolverId = null;
            }

            tPerson newSolver = null;
            if (NewSolverId != null)
            {
                newSolver = tPerson.Get(NewSolverId.Value);
            }
            // 0 and null both mean no group, so 0 becomes null and 7 stays 7.
            int? solverGroupId = NewSolverGroupId.GetValueOrDefault() != 0 ? NewSolverGroupId : null;
            tRole sg = null;
            if (solverGroupId != null)
            {
                sg = tRole.GetById(solverGroupId.Value);
            }
            // Attachments are checked once for the whole batch, before the loop.
            Attachments?.Validate();
            foreach (var ticket in TicketList)
            {
                // Each ticket commits in its own scope, so a ticket committed earlier stays
                // changed when a later one fails.
                using (var scope = ConnectionScope.Get())
                {
                    // Tickets whose section has a custom workflow URL are skipped with a reason.
                    if (!String.IsNullOrEmpty(ticket.Section.sHdSectionHdTicketCustomWorkflowUrl))
                    {
                        Error.AddErrorReason(Resources.Localization.TicketHasItsOwnWorkflow);
                        continue;
                    }

                    // Any one of four grants permission: one of the listed section or ticket
                    // roles, the section solver role, membership of the ticket's solver group, or
                    // being its current solver.
                    bool isManager = PersonPrincipal.CurrentPerson.HaveTicketRole(ticket.iHdTicketId, null, tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver, true);
                    bool isSectionSolver = PersonPrincipal.CurrentPerson.HaveTicketRole(ticket.iHdTicketId, null, tPerson.TicketRoles.SectionSolver, true);
                    bool isGroupMember = PersonPrincipal.CurrentPerson.HaveTicketRole(ticket.iHdTicketId, null, tPerson.TicketRoles.TicketSolverGroupMember, true);
                    bool isSolver = ticket.liHdTicketSolverPersonId == PersonPrincipal.CurrentPersonId;
                    if (!(isManager || isSectionSolver || isSolver || isGroupMember))
                    {
                        Error.AddErrorReason(Resources.Localization.YouDontHavePermissionToAssignTicket);
                        continue;
                    }

                    try
                    {
                        scope.BeginTransaction();

                        // The current solver and group are loaded only to compare their IDs with
                        // the new ones.
                        tPerson oldSolver = ticket.liHdTicketSolverPersonId.HasValue ? tPerson.Get(ticket.liHdTicketSolverPersonId.Value) : null;
                        tRole oldSolverGroup = ticket.SolverGroupRoleId.HasValue ? tRole.GetById(ticket.SolverGroupRoleId.Value) : null;
                        var autoAction = new CustomAutoAction(ticket.iHdTicketId, PersonPrincipal.CurrentPersonId);
                        // Captured before SolverChange so that any state change it triggers can be
                        // detected afterwards.
                        var originalState = Mimerex.API.SD.TicketState.GetCurrentStateByTicketId(ticket.iHdTicketId);

                        // A missing person or group counts as ID 0 on both sides. Example: with no
                        // new or current solver and group 4 on both sides, nothing would change,
                        // so the ticket is reported as already assigned.
                        if ((newSolver?.iPersonId ?? 0) == (oldSolver?.iPersonId ?? 0) && (sg?.iRoleId ?? 0) == (oldSolverGroup?.iRoleId ?? 0))
                        {
                            Error.AddErrorReason(Resources.Localization.SolverHasTicketAlreadyAssigned);
                            continue;
                        }

                        Message = tAct.ProcessHtmlAndImages(Message, UniqueUploadId);

                        int actId;
                        try
                        {
                            // Returns the ID of the created act. Only positive IDs are later
                            // collected for cost.
                            actId = ticket.SolverChange(PersonPrincipal.CurrentPerson, NewSolverId, solverGroupId, Message, true, Attachments.UniqueUploadId, UniqueUploadId, null, false
                                );
                        }
                        catch (Mimerex.API.SD.Exceptions.RequiredFieldsException ex)
                        {
                            // The localized titles of the missing fields are joined with commas,
                            // e.g. "Priority,Category".
                            Error.AddErrorReason(string.Format(Resources.Localization.NotFilledRequiredFieldsForFirstSolverStateChange, string.Join(",", ex.Fields.Select(x => x.LocalizedTitle).ToArray())));
                            continue;
                        }

                        var newState = Mimerex.API.SD.TicketState.GetCurrentStateByTicketId(ticket.iHdTicketId);
                        bool stateChanged = originalState.id != newState.id;

                        // The chosen state applies only when no state change happened yet, a state
                        // was chosen, it differs from the ticket's current state and the ticket
                        // has no approval.
                        if(!stateChanged && (TicketStateId != null) && TicketStateId != ticket.TicketStateId && ticket.ApprovalId == null)
                        {
                            var state = Mimerex.WebApp.Models.Database.TicketState.Get(TicketStateId.Value);
                            // The ticket is skipped with a reason if the state auto-starts an
                            // approval with approver comments enabled, or notifies the requester
                            // with requester comments enabled.
                            if (state.ApprovalAutoStart && Mimerex.WebApp.Models.Database.TicketState.IsCommentForApproverEnabledForState(ticket.iHdTicketId, state.LocalizedState) || state.SendNotificationForRequester && ChangeTicketStateModel.IsCommentForRequesterEnabledForState(ticket.iHdTicketId, state.id))
                            {
                                Error.AddErrorReason(Resources.Localization.TicketCannotChangeStatusWithoutNecassaryComments);
                                continue;
                            }
                            try
                            {
                                ticket.ChangeState(PersonPrincipal.CurrentPersonId, TicketStateId.Value, null, false, false, false, false, true, null, null, false, solverGroupId == null);
                            }
                            catch (Mimerex.WebApp.Models.Exceptions.RequiredFieldsException)
                            {
                                Error.AddErrorReason(Resources.Localization.TicketHasNotFilledRequiredFieldsForSelectedState);
                                continue;
                            }
                        }

                        // Reached only after the solver change, and any state change, succeeded
                        // for this ticket.
                        scope.CommitTransaction();

                        if (actId > 0)
                        {
                            acts.Add(tAct.Get(actId));
                        }
                    }
                    catch (Mimerex.API.SD.Exceptions.ValidationException ex)
                    {
                        // Validation errors for one ticket become a reason, and the loop moves on
                        // to the next ticket.
                        Error.AddErrorReason(ex.Message);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is recorded the same way, by its message.
                        Error.AddErrorReason(ex.Message);
                        continue;
                    }
                    Cost.UpdateActs(acts);
                }
            }
        }
    }
}
