/*
 * Looks up ticket states by id, by behavior within a section, as a ticket's current state or by
 * name in a ticket's context, and lists a process's states. It also reports the empty required
 * fields for a target state and whether ad hoc approval is enabled for a state. TicketState is
 * aliased to the database model type.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces;

using TicketState = Mimerex.API.Common.Model.Database.TicketState;

public interface ITicketStateService
{
    public TicketState GetById(int stateId);
    public TicketState GetByBehaviorId(TicketStateBehavior.BehaviorId behaviorId, int sectionId);
    public TicketState GetCurrentByTicketId(int ticketId);
    public TicketState GetByName(string stateName, int ticketId);
    public IEnumerable<StateRequiredColumnModel> GetEmptyRequiredFieldsForState(int ticketId, int stateId);
    public bool IsAdHocApprovalEnabled(int ticketStateId);
    public IEnumerable<TicketState> GetFromProcess(int processId);
}
