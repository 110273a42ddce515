/*
 * Soft-deletes a ticket act for the current person. A constructor loads the act and throws
 * ActNotFoundException if it is missing. Execute checks rights through HasRightToDelete and throws
 * UnauthorizedActOperationException on refusal. Only after that does DeleteAct stamp the removal
 * time inside a transaction and queue the follow-up custom-app and assistant calls on the
 * connection scope.
 */
using System;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using static Mimerex.WebApp.Infrastructure.Data.DelayedNotification;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models;

public class DeleteActModel {
    Database.tAct Act;
    bool isStartingAct;

    /// <summary>
    /// Loads the act's ticket to learn its starting act; when no ticket is found, isStartingAct
    /// stays false.
    /// </summary>
    public DeleteActModel(int actId) {
        Act = tAct.Get(actId) ?? throw new ActNotFoundException(actId);
        Act.Ticket = tHdTicket.Get(Act.liActHdTicketId);
        if (Act.Ticket != null)
            isStartingAct = Act.iActId == Act.Ticket.liHdTicketStartingActId;
    }

    /// <summary>
    /// The caller supplies the starting act id, so no ticket lookup is made.
    /// </summary>
    public DeleteActModel(int actId, int startingActId) {
        Act = tAct.Get(actId) ?? throw new ActNotFoundException(actId);
        isStartingAct = Act.iActId == startingActId;
    }

    public void Execute() {
        var hasRightToDelete = HasRightToDelete();
        if (!hasRightToDelete)
            throw new UnauthorizedActOperationException(Act.iActId);

        DeleteAct();
    }

    /// <summary>
    /// Allows deletion only to the act's author, only when the act is removable and the person is
    /// not classed as a requester. The requester roles are tested only when neither the solver nor
    /// the reader roles match, so a solver or reader who also holds a requester role still passes.
    /// </summary>
    public bool HasRightToDelete() {
        var solver = PersonPrincipal.CurrentPerson.HaveTicketRole(Act.liActHdTicketId, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketApprovalAuthority | tPerson.TicketRoles.SectionExceptionalSolver | tPerson.TicketRoles.TicketSolverGroupMember, false);
        var reader = !solver && PersonPrincipal.CurrentPerson.HaveTicketRole(Act.liActHdTicketId, null, tPerson.TicketRoles.SectionReader | tPerson.TicketRoles.TicketFollower, true);
        var requester = !reader && !solver && PersonPrincipal.CurrentPerson.HaveTicketRole(Act.liActHdTicketId, null, tPerson.TicketRoles.TicketRequesterOrRequesterManager | tPerson.TicketRoles.TicketRequestParticipant | tPerson.TicketRoles.TicketReaderDueToSectionSla | tPerson.TicketRoles.TicketReaderDueToParentTicket, true);

        var anonymousRule = false;
        return Act.IsAuthor(PersonPrincipal.CurrentPersonId) && Act.IsRemovable && !anonymousRule && !requester;
    }

    void DeleteAct() {
        using var scope = ConnectionScope.Get();

        scope.BeginTransaction();
        // Re-reads the row within the transaction and sets dActRemoved to the UTC time instead of
        // deleting it, so the act row stays in the table.
        var fromDb = scope.Connection.Get<tAct>(Act.iActId, scope.Transaction);
        fromDb.dActRemoved = DateTime.UtcNow;
        scope.Connection.Update(fromDb, scope.Transaction);
        // The custom-app calls and the assistant hook are wrapped in a Notification handed to the
        // scope rather than run here. When it runs, it fires OnActRemove, then OnActChange, then
        // OnActRemoved.
        scope.AddNotification(new Notification(() => {
            var ca = new CustomAutoAction(Act.iActId, PersonPrincipal.CurrentPersonId);
            var ca2 = new CustomAutoAction(Act.iActId, PersonPrincipal.CurrentPersonId);
            ca2.CallCustomApps(CustomAutoAction.Service.OnActRemove);

            ca.CallCustomApps(CustomAutoAction.Service.OnActChange);

            API.AI.Assistant.OnActRemoved(Act.iActId);
        }));
        scope.CommitTransaction();
    }
}
