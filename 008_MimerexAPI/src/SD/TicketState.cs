using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

/// <summary>
/// Static entry points for ticket states. Each call resolves ITicketStateService (or, for the
/// state's related-ticket rules, IRelatedTicketRuleService) through ActionInvoker and returns its
/// result. The entity is written in full because inside this class the bare name TicketState means
/// this static class.
/// </summary>
public static class TicketState
{
    public static Common.Model.Database.TicketState GetById(int stateId)
    {
        return ActionInvoker<ITicketStateService>.InvokeAction(Service => Service.GetById(stateId));
    }

    /// <summary>
    /// The state of that name in the ticket's workflow.
    /// </summary>
    public static Common.Model.Database.TicketState GetByName(string stateName, int ticketId)
    {
        return ActionInvoker<ITicketStateService>.InvokeAction(Service => Service.GetByName(stateName, ticketId));
    }

    public static Common.Model.Database.TicketState GetByBehaviorId(TicketStateBehavior.BehaviorId behaviorId, int sectionId)
    {
        return ActionInvoker<ITicketStateService>.InvokeAction(Service => Service.GetByBehaviorId(behaviorId, sectionId));
    }

    public static Common.Model.Database.TicketState GetCurrentStateByTicketId(int ticketId)
    {
        return ActionInvoker<ITicketStateService>.InvokeAction(Service => Service.GetCurrentByTicketId(ticketId));
    }

    public static IEnumerable<Common.Model.Database.TicketState> GetFromProcess(int processId)
    {
        return ActionInvoker<ITicketStateService>.InvokeAction(Service => Service.GetFromProcess(processId));
    }

    public static IEnumerable<StateRequiredColumnModel> GetEmptyRequiredFieldsForState(int ticketId, int stateId)
    {
        return ActionInvoker<ITicketStateService>.InvokeAction(Service => Service.GetEmptyRequiredFieldsForState(ticketId, stateId));
    }

    public static bool IsAdHocApproval(int stateId)
    {
        return ActionInvoker<ITicketStateService>.InvokeAction(Service => Service.IsAdHocApprovalEnabled(stateId));
    }

    public static IEnumerable<RelatedTicketRuleModel> GetRelatedTicketRules(int stateId)
    {
        return ActionInvoker<IRelatedTicketRuleService>.InvokeAction(Service => Service.GetRelatedTicketRules(stateId));
    }
}
