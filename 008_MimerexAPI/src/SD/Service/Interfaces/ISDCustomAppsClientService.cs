/*
 * Exposes one method for each custom-app hook, named after the hook interface and event, and each
 * method takes its matching request type. The events cover acts, tickets, approvals, received mail
 * and a periodic tick. Among the event hooks, only IMailMessageAutoAction_OnMessageReceived
 * returns a result, a bool. The view and command members return descriptor lists, a single
 * CommandDesc or a CommandResult. Ticket commands and general commands are kept as parallel Show,
 * Run and Get sets.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;

namespace Mimerex.API.SD.Service.Interfaces;

public interface ISDCustomAppsClientService
{
    void IActAutoAction_OnActCreated(OnActCreatedRequest onActCreatedRequest);

    void IActAutoAction_OnActChanged(OnActChangedRequest onActChangedRequest);

    bool IMailMessageAutoAction_OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest);

    void IActAutoAction_OnActRemoved(OnActRemovedRequest request);

    void ITicketAutoAction_OnTicketCreated(OnTicketCreatedRequest request);

    void ITicketAutoAction_OnTicketChanged(OnTicketChangedRequest request);

    void ITicketApprovalAutoAction_OnApproved(OnApprovedRequest request);

    void ITicketApprovalAutoAction_OnRejected(OnRejectedRequest request);

    void ITicketApprovalAutoAction_OnApproverAdded(OnApproverAddedRequest request);

    void ITicketApprovalAutoAction_OnApproverCanceled(OnApproverCanceledRequest request);

    void IPeriodicAction_OnPeriod();

    List<CustomViewDesc> IView_Show(GetCustomTicketViewRequest request);

    List<CommandDesc> ICommand_Show(GetCustomTicketCommandsRequest request);

    CommandResult ICommand_Run(RunCustomTicketCommandRequest request);

    CommandDesc GetCommand(GetCommandRequest request);

    List<CommandDesc> IGeneralCommand_Show(CustomGeneralCommandsRequest request);

    CommandResult IGeneralCommand_Run(RunCustomGeneralCommandRequest request);

    CommandDesc GetGeneralCommand(GetGeneralCommandRequest request);
}
