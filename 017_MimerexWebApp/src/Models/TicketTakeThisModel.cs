/*
 * Assigns a ticket to the current person. Get reads the ticket's current solver, solver group and
 * solver name. Execute may first stop with a ChangeStateException when the ticket should go
 * through a state change window. Otherwise it works out which solver group to send, together with
 * the current person, to the ticket API. Execute reads SolverName, so SolverName must be filled
 * before Execute runs, for example from Get.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Mimerex.WebApp.Models
{
    public class TicketTakeThisModel
    {
        private ISectionService sectionService = new SectionService();

        public int? LastSolver { get; set; }
        public int TicketID { get; set; }
        public int PersonID { get; set; }
        public bool myself { get; set; }
        public string Wmessage { get; set; }
        public string SolverName { get; set; }
        public int? TicketSolverPersonId { get; set; }
        public int? SolverGroupRoleId { get; set; }

        public TicketTakeThisModel()
        {
            LastSolver = 0;
            TicketID = 0;
            PersonID = 0;
            myself = false;
            Wmessage = "error";
        }
        public static TicketTakeThisModel Get(int id)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The left join keeps the row when the ticket has no solver and gives a null
                // SolverName. When no ticket matches, SingleOrDefault returns null.
                var q = scope.Connection.Query<TicketTakeThisModel>(@"SELECT 
                    T.liHdTicketSolverPersonId as TicketSolverPersonId, 
                    T.SolverGroupRoleId, 
                    P.sPerson as SolverName 
                FROM tHdTicket as T 
                    LEFT JOIN tPerson AS P ON P.iPersonId = T.liHdTicketSolverPersonId
                WHERE iHdTicketId = @iHdTicketId", new { iHdTicketId = id }, scope.Transaction).SingleOrDefault();

                return q;
            }
        }

        public void Execute()
        {
            var ticket = tHdTicket.Get(TicketID);
            var ticketState = API.SD.TicketState.GetById(ticket.TicketStateId);

            // A move to a processing state is considered only when no solver name is known, the
            // state's behavior id is 1 and no approval is in progress.
            if (SolverName == null && ticketState != null && ticketState.TicketStateBehaviorId == 1
                && !tHdTicket.ApprovalInProgress(TicketID))
            {
                var newStateId = Database.TicketState.GetTicketStateIdByBehavior(TicketStateBehavior.BehaviorId.Processing, TicketID);
                // A result of 0 or less means no processing state was found, and the assignment
                // continues without a state change.
                if (newStateId > 0)
                {
                    var availableStates = tHdTicket.GetAvailableStates(TicketID, TicketStateModel.ChangeStateMode.ChangeSolver);
                    var newState = Database.TicketState.Get(newStateId);
                    // The exception carries the state id so the caller can show the change window
                    // instead of assigning now. It is thrown only when that state is reachable in
                    // change-solver mode and its window should be shown.
                    if (availableStates.Select(m => m.id).Contains(newStateId) && Database.TicketState.ShowStateChangeWindow(TicketID, newState))
                    {
                        throw new ChangeStateException(newStateId);
                    }
                }
            }

            IEnumerable<int> solverGroups = API.Common.Person.GetGroupMembership(PersonPrincipal.CurrentPerson.iPersonId, false);
            int? groupId = sectionService.GetNewSolverGroupIdForAssignToMe(solverGroups, ticket);

            // solverGroupId stays -1 when the ticket's group is one of the person's groups, or
            // when the ticket has no group and no new group was found. Otherwise groupId is sent,
            // which may be null. For example, a ticket in group 5 with memberships {3, 7} sends
            // groupId.
            int? solverGroupId = -1;
            if(ticket.SolverGroupRoleId != null)
            {
                if(!solverGroups.Contains(ticket.SolverGroupRoleId.Value))
                    solverGroupId = groupId;
            }
            else if(groupId != null)
            {
                solverGroupId = groupId;
            }

            API.SD.Ticket.ChangeSolverOrGroup(TicketID, PersonPrincipal.CurrentPersonId, solverGroupId);
        }  
    }
}
