/*
 * Carries the form data for reassigning a ticket to a solver person and/or solver group, with an
 * optional message, cost, attachments and follow-up state. The numbered constructor fills the form
 * from the loaded ticket: the current solver and group, the user's signature, and whether the
 * group selector is shown. The parameterless constructor serves posted forms. Execute first checks
 * the posted values. It then opens one transaction in which it checks for a solver change made by
 * someone else, rejects an assignment that changes nothing, records the solver change and
 * optionally changes the state. Any exception rolls the whole transaction back.
 */
using System.ComponentModel.DataAnnotations;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Exceptions;
using ValidationException = Mimerex.API.SD.Exceptions.ValidationException;
using WarningException = System.ComponentModel.WarningException;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// This model transfers data between view and controller when manipulating ticket in action "Assign".
    /// This action is tied to TicketAssignModel.cshtml view and TicketController Assign methods.
    /// </summary>
    public class TicketAssignModel : TicketActionModel
    {
        /// <summary>
        /// Filled only by Execute, with the act id returned from Ticket.SolverChange; the
        /// constructors leave it at 0.
        /// </summary>
        public int AssignActId;
        [Display(ResourceType = typeof(Localization), Name = "Solver")]
        public int? NewSolverId { get; set; }
        [Display(ResourceType = typeof(Localization), Name = "SolverGroup")]
        public int? NewSolverGroupId { get; set; }
        /// <summary>
        /// Execute requires NewSolverId when this is 2 and clears NewSolverId to null when it is 1;
        /// the numbered constructor starts at 2.
        /// </summary>
        public int SolverAssignMode { get; set; }
        [Display(ResourceType = typeof(Localization), Name = "MessageForSolver")]
        public string Message { get; set; }
        public int? TicketStateId { get; set; }
        /// <summary>
        /// -1 switches off the check in Execute for a solver change by someone else; any other
        /// value must equal the ticket's current solver id, with no solver counted as 0.
        /// </summary>
        public int ExpectedLastSolverId { get; set; }
        public WorkTimeCostModel Cost { get; set; }
        public AttachmentsModel Attachments { get; set; }
        /// <summary>
        /// Keys the temporary uploads for inline images in Message; the same id goes to both image
        /// helpers and to SolverChange.
        /// </summary>
        public Guid UniqueUploadId { get; set; }
        public bool ShowSolverGroup { get; set; }
        public List<string> WarningText { get; set; }

        #region Constructors
        public TicketAssignModel()
        {            
            Attachments = new AttachmentsModel();
            Cost = new WorkTimeCostModel();
            ExpectedLastSolverId = -1;
            WarningText = new List<string>();
            TicketStateId = null;
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
        }

        public TicketAssignModel(int TicketId,int ExpectedLastSolverId = -1)
            : base(TicketId)
        {
            UniqueUploadId = Guid.NewGuid();
            Cost = new WorkTimeCostModel();
            string signature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(TicketId, 0);
            this.Message = string.IsNullOrEmpty(signature) ? "" : "<br />" + signature;
            Attachments = new AttachmentsModel();
            this.ExpectedLastSolverId = ExpectedLastSolverId;
            WarningText = new List<string>();
            TicketStateId = null;
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);

            NewSolverId = this.Ticket.liHdTicketSolverPersonId;
            // A missing group becomes 0 here; Execute maps 0 back to "no group".
            NewSolverGroupId = this.Ticket.SolverGroupRoleId.GetValueOrDefault();
            this.SolverAssignMode = 2;
            // The group selector is shown when the ticket's section has any solver group or
            // exceptional solver group for this requester; Execute then insists on a group value.
            ShowSolverGroup = tRole.GetSectionSolverGroups(this.Ticket.liHdTicketHdSectionId, this.Ticket.RequesterPerson.iPersonId).Any()
                || tRole.GetSectionExceptionalSolverGroups(this.Ticket.liHdTicketHdSectionId, this.Ticket.RequesterPerson.iPersonId).Any();
        }
        #endregion
        /// <summary>
        /// Executes field assignment by model.
        /// </summary>
        public override void Execute()
        {
            if (this.Ticket == null)
            {
                throw new TicketNotFoundException(TicketId);
            }
            // Only null fails here, so a posted 0 passes and is later saved as no group.
            if (ShowSolverGroup && NewSolverGroupId==null)
                throw new ValidationException(nameof(NewSolverGroupId), Localization.ChooseSolverGroup);

            if (SolverAssignMode == 2 && !NewSolverId.HasValue)
            {
                throw new ValidationException(nameof(NewSolverId), Localization.ChooseNewSolver);
            }

            if (Cost != null && !Cost.Validate())
            {
                throw new ValidationException(string.Empty, Localization.InvalidCostFormat);
            }
            // Cleared after validation, so mode 1 never needs a solver and passes null to
            // SolverChange.
            if (SolverAssignMode == 1)
                NewSolverId = default;


            using (var scope = ConnectionScope.Get())
            {
                try
                {
                    scope.BeginTransaction();
                    var oldSolver = Ticket.liHdTicketSolverPersonId.HasValue ? tPerson.Get(Ticket.liHdTicketSolverPersonId.Value) : null;
                    var oldSolverGroup = this.Ticket.SolverGroupRoleId.HasValue ? tRole.GetById(Ticket.SolverGroupRoleId.Value) : null;

                    // Example: the form was opened with solver 5 and the ticket now has solver 7,
                    // so a warning names solver 7. ExpectedLastSolverId becomes 7, so posting
                    // again passes this check. With no current solver, the id is compared as 0 and
                    // the warning names the dispatcher.
                    if (ExpectedLastSolverId != -1)
                    {
                        if (Ticket.liHdTicketSolverPersonId.GetValueOrDefault() != ExpectedLastSolverId)
                        {
                            string sMessage;
                            if (oldSolver != null && !string.IsNullOrEmpty(oldSolver.sPerson))
                                sMessage = string.Format(Localization.UnexpectedSolverChangeFirst, oldSolver.sPerson);
                            else
                                sMessage = string.Format(Localization.UnexpectedSolverChangeFirst, Localization.dispatcher);
                            ExpectedLastSolverId = Ticket.liHdTicketSolverPersonId.GetValueOrDefault();
                            throw new WarningException(sMessage);
                        }
                    }
                    // A group id of 0, or none posted, means "no group" and is stored as null.
                    var newGroup = NewSolverGroupId.GetValueOrDefault() == 0 ? new int?() : NewSolverGroupId;
                    var oldGroup = Ticket.SolverGroupRoleId;
                    var oldPerson = Ticket.liHdTicketSolverPersonId;

                    // Together with the next check, this rejects a change where both person and
                    // group stay the same, unless both are empty.
                    if (oldPerson != null && oldPerson == NewSolverId && oldGroup == newGroup)
                        throw new ValidationException(nameof(NewSolverId), Localization.SameSolver, oldSolver.sPerson);
                    if (oldGroup != null && oldGroup == newGroup && oldPerson == NewSolverId)
                        throw new ValidationException(nameof(NewSolverGroupId), Localization.SameSolverGroup, oldSolverGroup.sRole);

                    Message = tAct.ProcessHtmlAndImages(Message, UniqueUploadId);

                    Attachments?.Validate();
                    // Records the solver change with the processed message, the attachments and
                    // the cost inside the open transaction; the returned act id is kept for the
                    // caller.
                    AssignActId = Ticket.SolverChange(PersonPrincipal.CurrentPerson, NewSolverId, newGroup, Message, false, Attachments.UniqueUploadId, UniqueUploadId, Cost);

                    if (TicketStateId != null && Ticket.TicketStateId != TicketStateId.Value)
                    {
                        var state = TicketState.Get(TicketStateId.Value);
                        // If the target state needs the state-change window, ChangeStateException
                        // aborts here and the catch also rolls back the solver change that was
                        // already written.
                        if (TicketState.ShowStateChangeWindow(Ticket.iHdTicketId, state))
                        {
                            throw new ChangeStateException();
                        }
                        Ticket.ChangeState(PersonPrincipal.CurrentPersonId, state.id);
                    }

                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    // This also covers the validation and warning exceptions thrown inside the
                    // try, so nothing is saved when Execute fails.
                    scope.RollbackTransaction();
                    throw;
                }
            }            
        }
    }
}
