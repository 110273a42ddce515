/*
 * Changes a ticket's state and runs the related steps. These steps check required columns for the
 * new state, start approval when the current state is an approval state, switch workflow when the
 * section's process changes, check solver group changes and log the change. Change returns a bool
 * and takes its options in ChangeTicketStateSettingsModel.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces;

using TicketState = Mimerex.API.Common.Model.Database.TicketState;

public interface IStateChangeService
{
    public bool Change(int ticketId, int newStateId, int authorId, ChangeTicketStateSettingsModel settings);
    public void CheckRequiredColumns(tHdTicket ticket, TicketState newState, bool newTicket = true);
    public void StartApprovalIfCurrentStateIsApprovalState(int ticketId, bool ignoreRights);
    /// <summary>
    /// The ticketId parameter takes a tHdTicket, not an id. solverGroupChangeEnabled defaults to
    /// true.
    /// </summary>
    public void ChangeWorkflowToNewStateIfProcessChanged(tHdTicket ticketId, int? authorPersonId, int oldSectionId, int newSectionId, bool solverGroupChangeEnabled = true);
    /// <summary>
    /// newState is optional and defaults to null.
    /// </summary>
    public void CheckSolverGroupChange(tHdTicket ticket, int authorId, TicketState newState = null);
    public void LogStatusChange(int authorId, int ticketId, TicketState currentState, TicketState newState, int localeId, ChangeTicketStateSettingsModel settings);
}
