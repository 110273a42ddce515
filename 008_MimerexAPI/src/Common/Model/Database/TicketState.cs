/*
 * Maps dbo.TicketState for Dapper.Contrib: a ticket state with its name in _TicketState, approval
 * settings, the state ids kept for approval outcomes, solver instructions, notification templates
 * for requester and approver, and switches for which commands are displayed.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketState")]
    public partial class TicketState
    {
        /// <summary>
        /// _TicketState is the only field TicketStateEqualityComparer matches on, so two rows with
        /// the same text count as one state there even when their ids differ.
        /// </summary>
        public virtual string _TicketState { get; set; }

        public virtual bool ApprovalAutoStart { get; set; }

        public virtual bool ApprovalCommentForApproverEnabled { get; set; }

        public virtual double? ApprovalExpirationHours { get; set; }

        public virtual int? ApprovalPersonId { get; set; }

        public virtual int? ApprovalSchemaId { get; set; }

        public virtual bool CloseAfterSolution { get; set; }

        public virtual int? CustomField1 { get; set; }

        public virtual string CustomMessageForApproverTemplate { get; set; }

        public virtual string CustomNotificationForRequesterTemplate { get; set; }

        public virtual string Description { get; set; }

        public virtual bool DisplayCommandAssignToSolver { get; set; }

        public virtual bool DisplayCommandMoveObjects { get; set; }

        public virtual bool DisplayCommandMoveToService { get; set; }

        public virtual bool DisplayCommandNewObject { get; set; }

        /// <summary>
        /// [Key] marks id as database-generated, so Dapper.Contrib's Insert leaves it out and
        /// returns the new identity value.
        /// </summary>
        [Key]
        public virtual int id { get; set; }

        public virtual bool IsApprovalState { get; set; }

        public virtual string LocalizedDescription { get; set; }

        public virtual string LocalizedInstructions { get; set; }

        public virtual string LocalizedState { get; set; }

        /// <summary>
        /// These four ids are nullable, so a row may leave any of them unset, and code reading them
        /// must check HasValue first.
        /// </summary>
        public virtual int? OnApprovalStateId { get; set; }

        public virtual int? OnCanceledStateId { get; set; }

        public virtual int? OnExpiredStateId { get; set; }

        public virtual int? OnRejectedStateId { get; set; }

        public virtual int Order { get; set; }

        public virtual bool PauseSla { get; set; }

        public virtual DateTime? Removed { get; set; }

        public virtual bool SendNotificationForRequester { get; set; }

        public virtual int? SolverGroupRoleId { get; set; }

        public virtual string SolverInstructions { get; set; }

        public virtual int TicketStateBehaviorId { get; set; }

        /// <summary>
        /// TicketTypeId is an int?, so a row may hold no type id at all.
        /// </summary>
        public virtual int? TicketTypeId { get; set; }

        public virtual bool TransitToAllStates { get; set; }
    }
}
