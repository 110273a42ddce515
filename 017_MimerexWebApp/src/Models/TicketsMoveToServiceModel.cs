/*
 * Handles two bulk actions on tickets: moving them to another section and assigning them to the
 * current person. TicketsMoveToService prepares a message seeded with the signature and the solver
 * options. Its Execute reloads the tickets, checks each one with CanBeMoved, moves the allowed
 * ones in separate transactions, records skipped and failed tickets in a CumulativeError and
 * applies cost to the created acts. TicketsTakeThisModel flags tickets that already have a solver
 * or a foreign solver group and removes tickets the person may not take. Its Execute then assigns
 * each remaining ticket to the current person and throws once afterwards if required fields
 * blocked any of them.
 */
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class TicketsMoveToService : TicketsActionModel
    {
        [Display(ResourceType = typeof(Resources.Localization), Name = "Comments")]
        public string Message { get; set; }
        public string Solver { get; set; }
        public int? NewSolverId { get; set; }
        public int? NewSolverGroupId { get; set; }
        /// <summary>
        /// Defaults to 2 in the ticketIds constructor. Only the value 1 matters in Execute, where
        /// it clears NewSolverId when Solver is "newSolver".
        /// </summary>
        public int SolverAssignMode { get; set; }
        public bool ShowSolverGroup { get; set; }
        public int? liHdSectionId { get; set; }
        public int? RequesterId { get; set; }
        public RequiredColumnsModel RequiredColumns { get; set; }
        public Guid UniqueUploadId { get; set; }
        public CumulativeError Error { get; set; }
        public UrlHelper Url { get; set; }
        
        public TicketsMoveToService() : base()
        {
            Cost = new WorkTimeCostModel();
            // With no skip template, SkippedMsg stays null until the first AddSkipReason stores
            // its text as the template.
            Error = new CumulativeError(Resources.Localization.SomeTicketsCoudntBeMoved, null);
            RequiredColumns = new RequiredColumnsModel();
        }

        public TicketsMoveToService(string ticketIds) : base(ticketIds, FillTicketList.OnlyNotRemoved)
        {
            var signature = Signature;
            Message = string.IsNullOrEmpty(signature) ? "" : ("<br />" + signature);
            Error = new CumulativeError(Resources.Localization.SomeTicketsCoudntBeMoved, null);
            Cost = new WorkTimeCostModel();
            UniqueUploadId = Guid.NewGuid();
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
            // Execute turns 0 into null before the move, so no group is passed.
            NewSolverGroupId = 0;
            SolverAssignMode = 2;
            // The group selector is shown when the tickets have any solver group or any
            // exceptional solver group.
            ShowSolverGroup = tRole.GetSolverGroupsForTickets(ticketIds).Any() || tRole.GetExceptionalSolverGroupsForTickets(ticketIds).Any();
            RequiredColumns = new RequiredColumnsModel();
        }

        public override void Execute()
        {
            using (ScopeInfo si = ConnectionScope.Get())
            {
                FillList(FillTicketList.All);
                var actIntList = new List<tAct>();
                // The reloaded count becomes {1} in the error message.
                Error.Tickets = TicketList.Count;
                var currentPerson = Infrastructure.PersonPrincipal.CurrentPerson;
                foreach (var hdt in TicketList)
                {
                    // CanBeMoved records its own skip or error reason, so a refused ticket needs
                    // no handling here.
                    if (CanBeMoved(hdt, currentPerson))
                    {
                        try
                        {
                            // An invalid cost throws inside the try, so each ticket is rolled
                            // back and no ticket is moved.
                            if (Cost != null && !Cost.Validate())
                            {
                                throw new API.SD.Exceptions.ValidationException(string.Empty, Resources.Localization.InvalidCostFormat);
                            }
                            
                            si.BeginTransaction();

                            // When the setting is on, RequiredColumns runs against this ticket and
                            // updates it for the target section; the changed properties it returns
                            // feed the notifications queued below.
                            if (DbProperty.ServiceDesk_MoveToService_RequireMandatoryFields)
                            {
                                RequiredColumns.Ticket = hdt;
                                RequiredColumns.Execute();

                                var caa = new CustomAutoAction(hdt.iHdTicketId, PersonPrincipal.CurrentPersonId);
                                var changedProperties = RequiredColumns.UpdateTicketMoveRequest(liHdSectionId.GetValueOrDefault());
                                caa.AddProperty(changedProperties);
                                // The custom apps, webhook and assistant calls are queued on the
                                // scope instead of running here, and each closure captures this
                                // ticket and its changed properties.
                                si.AddNotification(() => {
                                    caa.CallCustomApps(CustomAutoAction.Service.OnTicketChange);
                                    API.Common.Webhook.WhenRequestFieldChanged(hdt.iHdTicketId, PersonPrincipal.CurrentPersonId, changedProperties);

                                    API.AI.Assistant.UpdateTicketOnChange(hdt.iHdTicketId, changedProperties);
                                });
                            }
                            
                            Message = tAct.ProcessHtmlAndImages(Message, UniqueUploadId);
                            // With "newSolver", mode 1 clears NewSolverId; "noChange" sets both
                            // ids to -1; any other value, such as "toOperator", leaves the posted
                            // ids as they are.
                            switch (Solver)
                            {
                                case "newSolver":
                                    if (SolverAssignMode == 1) NewSolverId = null;
                                    break;
                                case "noChange":
                                    NewSolverId = -1;
                                    NewSolverGroupId = -1;
                                    break;
                            }
                            // A group id of 0 becomes null, while -1 from "noChange" or a real id
                            // is passed on unchanged.
                            var newSolverGroup = NewSolverGroupId != 0 ? NewSolverGroupId : null;
                            // The cast throws InvalidOperationException when no section was
                            // posted, and the catch below then counts the ticket as failed.
                            var actId = hdt.MoveToService((int)liHdSectionId, Message, UniqueUploadId, newSolverId: NewSolverId, newSolverGroupId: newSolverGroup);
                            var act = tAct.Get(actId);
                            // A move that yields no act is rolled back and skipped without adding
                            // an error.
                            if (act == null)
                            {
                                si.RollbackTransaction();
                                continue;
                            }
                            actIntList.Add(act);
                            si.CommitTransaction();
                        }
                        catch (Exception) 
                        {
                            // Each failure adds the same message, so ReasonsForError holds it once
                            // while ErrorTickets counts every failed ticket.
                            si.RollbackTransaction();
                            Error.AddErrorReason(Resources.Localization.SomeTicketsCoudntBeMoved);
                        }
                    }
                }
                // Only acts from committed moves receive the cost.
                Cost.UpdateActs(actIntList);
            }
        }

        /// <summary>
        /// Returns false and records a reason in three cases, checked in order. First, the ticket
        /// is already in the target section: this is a skip, and "noChange" records nothing.
        /// Second, the person lacks all five roles on the ticket: this is an error. Third, a
        /// required SLA is missing: this is also an error.
        /// </summary>
        private bool CanBeMoved(tHdTicket hdt, tPerson currentPerson)
        {
            if (hdt.liHdTicketHdSectionId == liHdSectionId.Value)
            {
                switch (Solver)
                {
                    case "newSolver":
                        Error.AddSkipReason(Resources.Localization.TicketsWasntPassedToSolver);
                        break;
                    case "toOperator":
                        Error.AddSkipReason(Resources.Localization.TicketsWasntReturnedToMainSolver);
                        break;
                    case "noChange":
                        break;
                }
                return false;
            }

            if (!currentPerson.HaveTicketRole(hdTicketId: hdt.iHdTicketId, roles: tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember))
            {
                Error.AddErrorReason(Resources.Localization.YouDontHavePermissionToMoveTicketToSection);
                return false;
            }
            // The requester needs an SLA for the target section, and so does the requested-for
            // person when different. For example, requester 10 with requested-for 11 needs two
            // checks, while 10 and 10 needs one.
            if (!tPerson.HasAnySla(hdt.liHdTicketUserPersonId, (int)liHdSectionId)
                || (hdt.liHdTicketUserPersonId != hdt.RequestedForPersonId
                && !tPerson.HasAnySla(hdt.RequestedForPersonId, (int)liHdSectionId)))
            {
                Error.AddErrorReason(Resources.Localization.RequesterOrRequestedForHasNoSlaForChoosenSection);
                return false;
            }
            return true;
        }
    }

    public class TicketsTakeThisModel : TicketsActionModel
    {
        /// <summary>
        /// Collects the tickets removed by RemoveInvalidTickets.
        /// </summary>
        private List<tHdTicket> invalidTicketList;
        public bool TicketsHaveSolver { get; private set; }
        public bool TicketsHaveSolverGroup { get; private set; }
        public string Warning { get; set; }
        public bool SomeTicketHaveWorkflow { get; private set; }
        public bool InsufficientRightsToTakeSomeTicket { get; private set; }
        public int SelectedTicketsCount { get; private set; }
        private Mimerex.WebApp.Service.SD.Interfaces.ISectionService sectionService = new Mimerex.WebApp.Service.SD.SectionService();

        public TicketsTakeThisModel() : base()
        {
            invalidTicketList = new List<tHdTicket>();
            SelectedTicketsCount = TicketList.Count;
            RemoveInvalidTickets();
        }

        public TicketsTakeThisModel(string ticketIds) : base(ticketIds, FillTicketList.OnlyNotRemoved)
        {
            invalidTicketList = new List<tHdTicket>();
            // The solver-group check runs only when no ticket has a solver, so
            // TicketsHaveSolverGroup stays false whenever TicketsHaveSolver is true.
            CheckSolvers();
            if (!TicketsHaveSolver)
                CheckSolverGroups();
            // Counted before the invalid tickets are removed, so it holds the number the person
            // selected.
            SelectedTicketsCount = TicketList.Count;
            RemoveInvalidTickets();
        }

        private void CheckSolvers()
        {
            foreach (var hdt in TicketList)
            {
                if (hdt.HasSolver())
                {
                    TicketsHaveSolver = true;
                    break;
                }
            }
        }

        private void CheckSolverGroups()
        {
            foreach (var hdt in TicketList)
            {
                // Flags a ticket whose solver group the current person does not belong to; the
                // membership is fetched again for each ticket.
                if (hdt.SolverGroupRoleId != null && !API.Common.Person.GetGroupMembership(Infrastructure.PersonPrincipal.CurrentPerson.iPersonId).Contains(hdt.SolverGroupRoleId.Value))
                {
                    TicketsHaveSolverGroup = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Only the section solver and operator roles count here. A ticket that fails the role
        /// check sets only InsufficientRightsToTakeSomeTicket, even if its section also has a
        /// custom workflow.
        /// </summary>
        private void RemoveInvalidTickets()
        {
            foreach (var hdt in TicketList)
            {
                var hasPermission = Infrastructure.PersonPrincipal.CurrentPerson.HaveTicketRole(
                    hdTicketId: hdt.iHdTicketId, 
                    roles: tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator);
                if (!hasPermission)
                {
                    invalidTicketList.Add(hdt);
                    InsufficientRightsToTakeSomeTicket = true;
                }
                else if (!string.IsNullOrEmpty(hdt.Section.sHdSectionHdTicketCustomWorkflowUrl))
                {
                    invalidTicketList.Add(hdt);
                    SomeTicketHaveWorkflow = true;
                }
            }
            foreach (var hdt in invalidTicketList)
                TicketList.Remove(hdt);
        }

        public override void Execute()
        {
            var errorTickets = 0;
            // An empty list is reloaded with all tickets and filtered again before the tickets are
            // taken.
            if (TicketList.Count == 0)
            {
                FillList(FillTicketList.All);
                RemoveInvalidTickets();
            }
            foreach (var hdt in TicketList)
            {
                try
                {
                    int? groupId = null;

                    var solverGroups = API.Common.Person.GetGroupMembership(Infrastructure.PersonPrincipal.CurrentPerson.iPersonId);
                    // The ticket keeps its own solver group when the person belongs to it;
                    // otherwise the section service picks a group from the person's memberships.
                    if (hdt.SolverGroupRoleId.HasValue && solverGroups.Contains(hdt.SolverGroupRoleId.Value))
                    {
                        groupId = hdt.SolverGroupRoleId.Value;
                    }
                    if (!groupId.HasValue)
                    {
                        groupId = this.sectionService.GetNewSolverGroupIdForAssignToMe(solverGroups, hdt);
                    }

                    // The person becomes solver with an empty message and the upload id of a new
                    // AttachmentsModel.
                    hdt.SolverChange(Infrastructure.PersonPrincipal.CurrentPerson, Infrastructure.PersonPrincipal.CurrentPerson.iPersonId, groupId, "", true, new AttachmentsModel().UniqueUploadId);
                } 
                catch(RequiredFieldsException)
                {
                    // Required-field failures are counted, while any other exception is ignored
                    // and the loop moves on.
                    ++errorTickets;
                }
                catch(Exception)
                {}
            }

            // A single exception covers all failures, carries their count in
            // Data["errorTicketsCount"], and is thrown only after every ticket has been tried.
            if (errorTickets > 0)
            {
                var ex = new RequiredFieldsException(Resources.Localization.NotFilledRequiredFieldsForFirstSolverStateChange);
                ex.Data["errorTicketsCount"] = errorTickets;
                throw ex;
            }
        }
    }
}
