/*
 * Static facade for custom application hooks: every method wraps one ICustomAppsClientService call
 * in ActionInvoker, passes the request through unchanged and returns the service's result where
 * there is one. The methods fall into three groups. One group lists and runs commands and views,
 * another sends event notifications for acts, tickets, approvals and mail, and the third is a
 * parameterless periodic trigger. The public names differ from the service members they call, so
 * the mapping is only visible in each lambda.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using System.Collections.Generic;

namespace Mimerex.API.SD
{
    public static class CustomApps
    {
        /// <summary>
        /// Lists general commands through the service's IGeneralCommand_Show;
        /// RunCustomGeneralCommand is the matching execute call.
        /// </summary>
        public static List<CommandDesc> CustomGeneralCommands(CustomGeneralCommandsRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IGeneralCommand_Show(request));
        }

        /// <summary>
        /// Fetches a single command description, unlike the list-returning Show calls.
        /// </summary>
        public static CommandDesc GetCommand(GetCommandRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.GetCommand(request));
        }
        public static CommandDesc GetGeneralCommand(GetGeneralCommandRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.GetGeneralCommand(request));
        }

        /// <summary>
        /// Maps to IView_Show and returns the list of view descriptions for the request.
        /// </summary>
        public static List<CustomViewDesc> GetTicketCustomViews(GetCustomTicketViewRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IView_Show(request));
        }

        /// <summary>
        /// The three act hooks return nothing to the caller; they differ only in which
        /// IActAutoAction_ member receives the request.
        /// </summary>
        public static void OnActChanged(OnActChangedRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IActAutoAction_OnActChanged(request));
        }
        public static void OnActCreated(OnActCreatedRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IActAutoAction_OnActCreated(request));
        }
        public static void OnActRemoved(OnActRemovedRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IActAutoAction_OnActRemoved(request));
        }

        /// <summary>
        /// Approval hooks call the ITicketApprovalAutoAction_ members; OnRejected further down
        /// belongs to the same group.
        /// </summary>
        public static void OnApproved(OnApprovedRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.ITicketApprovalAutoAction_OnApproved(request));
        }

        public static void OnApproverAdded(OnApproverAddedRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.ITicketApprovalAutoAction_OnApproverAdded(request));
        }

        public static void OnApproverCanceled(OnApproverCanceledRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.ITicketApprovalAutoAction_OnApproverCanceled(request));
        }

        /// <summary>
        /// The only event hook with a result: the bool from
        /// IMailMessageAutoAction_OnMessageReceived is returned as is.
        /// </summary>
        public static bool OnMessageReceived(OnMessageReceivedRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IMailMessageAutoAction_OnMessageReceived(request));
        }

        public static void OnRejected(OnRejectedRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.ITicketApprovalAutoAction_OnRejected(request));
        }

        /// <summary>
        /// Ticket change and creation hooks forward to the ITicketAutoAction_ members.
        /// </summary>
        public static void OnTicketChanged(OnTicketChangedRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.ITicketAutoAction_OnTicketChanged(request));
        }
        public static void OnTicketCreated(OnTicketCreatedRequest request)
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.ITicketAutoAction_OnTicketCreated(request));
        }

        public static CommandResult RunCustomGeneralCommand(RunCustomGeneralCommandRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IGeneralCommand_Run(request));
        }

        /// <summary>
        /// Takes no request; IPeriodicAction_OnPeriod is invoked without arguments, so when and how
        /// often it runs is up to the caller.
        /// </summary>
        public static void RunPeriodicCustomActions()
        {
            ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.IPeriodicAction_OnPeriod());
        }

        /// <summary>
        /// Runs a ticket command through ICommand_Run; TicketCustomCommands below lists the
        /// commands through ICommand_Show.
        /// </summary>
        public static CommandResult RunTicketCustomCommand(RunCustomTicketCommandRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.ICommand_Run(request));
        }

        public static List<CommandDesc> TicketCustomCommands(GetCustomTicketCommandsRequest request)
        {
            return ActionInvoker<ICustomAppsClientService>.InvokeAction(service => service.ICommand_Show(request));
        }
    }
}
