/*
 * Moves one ticket to another service section, optionally changing its solver and solver group and
 * recording a comment and a cost. The id constructor prefills the form from the ticket and the
 * current person. Execute then validates the input, opens a transaction and optionally applies and
 * reports mandatory field changes. It then normalizes the solver choice and calls the ticket's
 * move operation. Both methods check the same database property to decide whether mandatory fields
 * take part.
 */
using Mimerex.WebApp.Models.Database;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using static Mimerex.WebApp.Infrastructure.Data.DelayedNotification;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Exceptions;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// MoveToService model
    /// </summary>
    public class MoveToService : RequiredColumnsModel
    {
        [Display(ResourceType = typeof(Resources.Localization), Name = "Comments")]
        public string Message { get; set; }

        public string Solver { get; set; }

        public int? NewSolverId { get; set; }
        public int? NewSolverGroupId { get; set; }

        /// <summary>
        /// Mode of assigning new solver when NewSolverId is supplied
        /// </summary>
        public int SolverAssignMode { get; set; }

        public int? liHdSectionId { get; set; }

        public int? RequesterId { get; set; }
        public Guid UniqueUploadId { get; set; }

        public WorkTimeCostModel Cost { get; set; }

        /// <summary>
        /// To show solver group field or not
        /// </summary>
        public bool ShowSolverGroup { get; set; }

        public int? RequestedForId { get; set; }

        public int RequiredRoleForSectionTree { get; set; }

        public int MoveActId { get; set; }

        public MoveToService()
        {
            Cost = new WorkTimeCostModel();
        }

        public MoveToService(int id) : base(id)
        {
            // The signature is prefixed with a line break only when it is non-empty, so an empty
            // signature leaves the comment blank.
            Message = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(id);
            Message = string.IsNullOrEmpty(Message) ? "" : "<br />" + Message;

            Cost = new WorkTimeCostModel();

            TicketId = id;

            tHdTicket ticket = tHdTicket.Get(id);
            RequesterId = ticket.liHdTicketUserPersonId;
            RequestedForId = ticket.RequestedForPersonId;
            // The upload id is created before the in-text image step, which takes it as an
            // argument. Execute reuses the same id when it processes the message and moves the
            // ticket.
            UniqueUploadId = System.Guid.NewGuid();
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
            liHdSectionId = tHdTicket.GetSectionId(id);

            NewSolverId = Ticket.liHdTicketSolverPersonId;
            // A ticket without a solver group shows as 0 here, which Execute later turns into
            // null.
            NewSolverGroupId = Ticket.SolverGroupRoleId ?? 0;
            SolverAssignMode = 1;
            // The group field is shown when the section has any regular or exceptional solver
            // group for the requester.
            ShowSolverGroup = tRole.GetSectionSolverGroups(Ticket.liHdTicketHdSectionId, Ticket.RequesterPerson.iPersonId, false).Any()
                             || tRole.GetSectionExceptionalSolverGroups(Ticket.liHdTicketHdSectionId, Ticket.RequesterPerson.iPersonId, false).Any();
            RequiredRoleForSectionTree = 16;

            if (API.Common.DbProperty.ServiceDesk_MoveToService_RequireMandatoryFields)
            {
                RequiredColumns(TicketStateBehavior.BehaviorId.Closed);
            }
        }

        public override void Execute()
        {
            // A null Cost skips validation. An invalid cost stops the action before any
            // transaction is opened.
            if (Cost != null && !Cost.Validate())
            {
                throw new API.SD.Exceptions.ValidationException(string.Empty, Resources.Localization.InvalidCostFormat); ;
            }
            if (Ticket == null)
            {
                throw new Exceptions.TicketNotFoundException(TicketId);
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                if (API.Common.DbProperty.ServiceDesk_MoveToService_RequireMandatoryFields)
                {
                    base.Execute();
                    CustomAutoAction caa = new CustomAutoAction(TicketId, PersonPrincipal.CurrentPersonId);
                    IEnumerable<string> changedProperties = UpdateTicketMoveRequest(liHdSectionId.GetValueOrDefault());
                    caa.AddProperty(changedProperties);
                    // The custom apps, webhook and assistant calls are registered on the scope as
                    // a notification instead of being run here, and all three receive the same
                    // list of changed properties.
                    scope.AddNotification(new Notification(() =>
                    {
                        caa.CallCustomApps(CustomAutoAction.Service.OnTicketChange);
                        API.Common.Webhook.WhenRequestFieldChanged(TicketId, PersonPrincipal.CurrentPersonId, changedProperties);
                        API.AI.Assistant.UpdateTicketOnChange(TicketId, changedProperties);
                    }));
                }

                Message ??= string.Empty;
                Message = tAct.ProcessHtmlAndImages(Message, UniqueUploadId);

                // Solver decides how the solver fields are passed on. "newSolver" with mode 1
                // clears the person, so only the group is sent. "noChange" sends -1 for both
                // fields. Any other value passes the fields on as posted.
                switch (Solver)
                {
                    case "newSolver":
                        if (SolverAssignMode == 1)
                        {
                            NewSolverId = null;
                        }

                        break;
                    case "noChange":
                        NewSolverId = -1;
                        NewSolverGroupId = -1;

                        break;
                }

                // A group id of 0 or null becomes null, while -1 from "noChange" stays -1. For
                // example, 0 gives null and 12 stays 12.
                int? newGroupId = (NewSolverGroupId ?? 0) != 0 ? NewSolverGroupId : null;
                // liHdSectionId must have a value here. The id returned by the move is kept in
                // MoveActId.
                MoveActId = Ticket.MoveToService(liHdSectionId.Value, Message, UniqueUploadId, Cost, NewSolverId, newGroupId);

                // The commit is reached only when every step above has completed without throwing.
                scope.CommitTransaction();
            }

            return;
        }
    }
}
