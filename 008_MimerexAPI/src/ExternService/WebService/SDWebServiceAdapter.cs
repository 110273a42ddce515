/*
 * Routes one set of ticket and custom-app calls to two separate back ends. Service desk
 * notifications and a few service desk queries go to the web service held in SDWS, while act,
 * object, ticket, approval and command events go to the client held in CustomAppsClient. Each
 * method makes one call to one target and passes its arguments and result through unchanged, so
 * the adapter holds no state beyond the two references given to its constructor. The adapter never
 * catches exceptions, so anything a target throws reaches the caller as is.
 */
using System;
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Service;
using Mimerex.API.ExternService.WebService.Model;
using Mimerex.API.SD.Service;

namespace Mimerex.API.ExternService.WebService
{
    /// <summary>
    /// Lets a caller hold one object and use it through any of the four interfaces it implements,
    /// while the real work stays in the two injected services.
    /// </summary>
    internal class SDWebServiceAdapter : IWebService, ISDWebService, ISDCustomAppsClientService, IAMCustomAppsClientService
    {
        /// <summary>
        /// Receives every service desk notification, plus the portal URL, message rejection and
        /// related-ticket rule calls. It is protected and not readonly, so a derived class can
        /// reach it or replace it after construction.
        /// </summary>
        protected ISDWebService SDWS;
        /// <summary>
        /// Receives every custom-app event and command call, including the request-object forms of
        /// OnActCreated and OnActChanged.
        /// </summary>
        protected ICustomAppsClientService CustomAppsClient;

        /// <summary>
        /// Neither argument is checked for null. A null reference is stored as given and fails with
        /// a NullReferenceException only when a method that uses it is called.
        /// </summary>
        public SDWebServiceAdapter(ISDWebService sdws, ICustomAppsClientService customAppsClient)
        {
            SDWS = sdws;
            CustomAppsClient = customAppsClient;
        }

        /// <summary>
        /// The argument names keep the capitalisation of the interface declaration and are passed
        /// through in the same order.
        /// </summary>
        public void NotifyOnHdTicketDeadlineChanged(int ActId, DateTime OldDeadline, DateTime NewDeadline, string Message,
            string HtmlMessage)
        {
            SDWS.NotifyOnHdTicketDeadlineChanged(ActId, OldDeadline, NewDeadline, Message, HtmlMessage);
        }

        public void NotifySubscribersOnHdTicketDeadlineChanged(int actId, DateTime newDeadline, string message, string htmlMessage)
        {
            SDWS.NotifySubscribersOnHdTicketDeadlineChanged(actId, newDeadline, message, htmlMessage);
        }

        /// <summary>
        /// Offers a plain-argument form of the OnActCreated(OnActCreatedRequest) overload further
        /// down. It builds the request from only ActId and PersonId, so any other property of the
        /// request keeps its default value.
        /// </summary>
        public void OnActCreated(int actId, int personId)
        {
            CustomAppsClient.OnActCreated(new OnActCreatedRequest() { ActId = actId, PersonId = personId });
        }

        /// <summary>
        /// Wraps the three values into an OnActChangedRequest. The properties string is passed
        /// through untouched and is not parsed or validated here.
        /// </summary>
        public void OnActChanged(int actId, int personId, string properties)
        {
            CustomAppsClient.OnActChanged(new OnActChangedRequest() { ActId = actId, PersonId = personId, Properties = properties });
        }

        public void NotifyOnHdTicketPassed(int actId, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId, int newSolverGroupId,
            string message, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketPassed(actId, oldSolverPersonId, newSolverPersonId, oldSolverGroupId, newSolverGroupId,
                message, htmlMessage);
        }

        public void NotifyOnHdTicketResolved(int actId, string message, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketResolved(actId, message, htmlMessage);
        }

        public void NotifySubscribersOnHdTicketResolved(int actId, string message, string htmlMessage)
        {
            SDWS.NotifySubscribersOnHdTicketResolved(actId, message, htmlMessage);
        }

        public void NotifyOnHdTicketAccepted(int ticketApprovalItemId)
        {
            SDWS.NotifyOnHdTicketAccepted(ticketApprovalItemId);
        }

        public void NotifyOnHdTicketApprovalItem(int ticketApprovalItemId, int personId)
        {
            SDWS.NotifyOnHdTicketApprovalItem(ticketApprovalItemId, personId);
        }

        public void NotifyOnHdTicketApprovalItemFinished(int ticketApprovalItemId)
        {
            SDWS.NotifyOnHdTicketApprovalItemFinished(ticketApprovalItemId);
        }

        public void NotifyOnHdTicketRejected(int ticketApprovalItemId)
        {
            SDWS.NotifyOnHdTicketRejected(ticketApprovalItemId);
        }

        public void NotifyOnHdTicketExpired(int ticketId)
        {
            SDWS.NotifyOnHdTicketExpired(ticketId);
        }

        public void NotifyOnHdTicketApprovalCanceled(int ticketId)
        {
            SDWS.NotifyOnHdTicketApprovalCanceled(ticketId);
        }

        /// <summary>
        /// The nullable actId and stateId go through as they are, so a missing act or state still
        /// reaches SDWS as null and is not turned into zero.
        /// </summary>
        public void NotifyOnHdTicketStateChange(int ticketId, int? actId, bool isAfterApproval, int? stateId)
        {
            SDWS.NotifyOnHdTicketStateChange(ticketId, actId,  isAfterApproval,  stateId);
        }

        public void NotifyOnHdTicketHdSectionChanged(int actId, int oldSectionId, int newSectionId, string message,
            string htmlMessage)
        {
            SDWS.NotifyOnHdTicketHdSectionChanged(actId, oldSectionId, newSectionId, message, htmlMessage);
        }

        public void NotifyOnHdTicketCreated(int startingActId, bool notifyUser)
        {
            SDWS.NotifyOnHdTicketCreated(startingActId, notifyUser);
        }

        /// <summary>
        /// The interface describes sendNewMessageNotification as -1 (use the section setting), 0 or
        /// 1. The adapter passes the value on without checking that it is in this range.
        /// </summary>
        public void NotifyOnMessageSent(int actId, int sendNewMessageNotification)
        {
            SDWS.NotifyOnMessageSent(actId, sendNewMessageNotification);
        }

        public void NotifyOnHdTicketUserOpen(int actId, string actNotice, string htmlMessage, bool sendToSubscribers)
        {
            SDWS.NotifyOnHdTicketUserOpen(actId, actNotice, htmlMessage, sendToSubscribers);
        }

        public void NotifyOnHdTicketSolverOpen(int actId, string actNotice, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketSolverOpen(actId, actNotice, htmlMessage);
        }

        public void NotifySubscribersOnHdTicketOpen(int actId, string actNotice, string htmlMessage)
        {
            SDWS.NotifySubscribersOnHdTicketOpen(actId, actNotice, htmlMessage);
        }

        public void NotifyOnChildOrBlocksResolvedTicket(int resolvedTicketId)
        {
            SDWS.NotifyOnChildOrBlocksResolvedTicket(resolvedTicketId);
        }

        /// <summary>
        /// Returns whatever SDWS returns, with no caching. A null result reaches the caller as
        /// null.
        /// </summary>
        public string GetServiceDeskPortalUrl()
        {
            return SDWS.GetServiceDeskPortalUrl();
        }

        public void NotifySubscribersOnMessageSent(int actId)
        {
            SDWS.NotifySubscribersOnMessageSent(actId);
        }

        /// <summary>
        /// All mail fields go through as plain strings in the order SDWS expects, so swapping two
        /// string arguments would compile without error.
        /// </summary>
        public void NotifyUserOnMessageRejected(int hdSectionId, string fromName, string fromEmail, string mailTo, string mailSent, string mailMessageId, string mailSubject, string mailBody)
        {
            SDWS.NotifyUserOnMessageRejected(hdSectionId, fromName, fromEmail, mailTo, mailSent, mailMessageId, mailSubject, mailBody);
        }

        public void NotifyUserOnOpenRejected(int ticketId, int hdSectionId, string fromName, string fromEmail, string mailTo, string mailCc, string mailSent, string mailMessageId, string mailSubject, string mailBody, string ticketMark)
        {
            SDWS.NotifyUserOnOpenRejected(ticketId, hdSectionId, fromName, fromEmail, mailTo, mailCc, mailSent, mailMessageId, mailSubject, mailBody, ticketMark);
        }

        /// <summary>
        /// Both OnActCreated overloads end up at the same client method. This one hands over a
        /// request that the caller has already built.
        /// </summary>
        public void OnActCreated(OnActCreatedRequest onActCreatedRequest)
        {
            CustomAppsClient.OnActCreated(onActCreatedRequest);
        }

        public void OnActChanged(OnActChangedRequest onActChangedRequest)
        {
            CustomAppsClient.OnActChanged(onActChangedRequest);
        }

        /// <summary>
        /// Forwards the client's boolean result unchanged, so what true or false means is decided
        /// by CustomAppsClient.
        /// </summary>
        public bool OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
        {
            return CustomAppsClient.OnMessageReceived(onMessageReceivedRequest);
        }

        public void RunPeriodicCustomActions()
        {
            CustomAppsClient.RunPeriodicCustomActions();
        }

        public bool IsInterfaceActivated(IsInterfaceActivatedRequest request)
        {
            return CustomAppsClient.IsInterfaceActivated(request);
        }

        /// <summary>
        /// Returns the client's ObjectPropertyModifyResult without looking at it. Acting on that
        /// result is left to the caller.
        /// </summary>
        public ObjectPropertyModifyResult OnObjectPropertyModifying(OnObjectPropertyModifyingRequest request)
        {
            return CustomAppsClient.OnObjectPropertyModifying(request);
        }

        public void OnObjectPropertyModified(OnObjectPropertyModifiedRequest request)
        {
            CustomAppsClient.OnObjectPropertyModified(request);
        }

        /// <summary>
        /// Returns the client's ObjectMoveResult unchanged, in the same way as
        /// OnObjectPropertyModifying.
        /// </summary>
        public ObjectMoveResult OnObjectMoving(OnObjectMovingRequest request)
        {
            return CustomAppsClient.OnObjectMoving(request);
        }

        public void OnObjectMoved(OnObjectMovedRequest request)
        {
            CustomAppsClient.OnObjectMoved(request);
        }

        public void OnActRemoved(OnActRemovedRequest request)
        {
            CustomAppsClient.OnActRemoved(request);
        }

        public void OnTicketCreated(OnTicketCreatedRequest request)
        {
            CustomAppsClient.OnTicketCreated(request);
        }

        public void OnTicketChanged(OnTicketChangedRequest request)
        {
            CustomAppsClient.OnTicketChanged(request);
        }

        public void OnApproved(OnApprovedRequest request)
        {
            CustomAppsClient.OnApproved(request);
        }

        public void OnRejected(OnRejectedRequest request)
        {
            CustomAppsClient.OnRejected(request);
        }

        public void OnApproverAdded(OnApproverAddedRequest request)
        {
            CustomAppsClient.OnApproverAdded(request);
        }

        public void OnApproverCanceled(OnApproverCanceledRequest request)
        {
            CustomAppsClient.OnApproverCanceled(request);
        }

        /// <summary>
        /// Returns the list object produced by the client, so a null or empty list reaches the
        /// caller as is.
        /// </summary>
        public List<CustomViewDesc> GetTicketCustomViews(GetCustomTicketViewRequest request)
        {
            return CustomAppsClient.GetTicketCustomViews(request);
        }

        public List<CommandDesc> TicketCustomCommands(GetCustomTicketCommandsRequest request)
        {
            return CustomAppsClient.TicketCustomCommands(request);
        }

        public CommandDesc GetCommand(GetCommandRequest request)
        {
            return CustomAppsClient.GetCommand(request);
        }

        public List<CommandDesc> CustomGeneralCommands(CustomGeneralCommandsRequest request)
        {
            return CustomAppsClient.CustomGeneralCommands(request);
        }

        public CommandDesc GetGeneralCommand(GetGeneralCommandRequest request)
        {
            return CustomAppsClient.GetGeneralCommand(request);
        }

        /// <summary>
        /// This is one of the few calls outside the notification group that goes to SDWS rather
        /// than to the custom-app client. The second argument v is passed on as the second argument
        /// of SDWS.EvaluateRelatedTicketRules.
        /// </summary>
        public void EvaluateRelatedTicketRules(int ticketId, int v)
        {
            SDWS.EvaluateRelatedTicketRules(ticketId, v);
        }

        /// <summary>
        /// Runs a ticket command through the client and returns its CommandResult without checking
        /// or changing it.
        /// </summary>
        public CommandResult RunTicketCustomCommand(RunCustomTicketCommandRequest request)
        {
            return CustomAppsClient.RunTicketCustomCommand(request);
        }

        public CommandResult RunCustomGeneralCommand(RunCustomGeneralCommandRequest request)
        {
            return CustomAppsClient.RunCustomGeneralCommand(request);
        }

        /// <summary>
        /// Returns the identity string reported by the custom-app client, not by the service desk
        /// web service.
        /// </summary>
        public string GetIdentity()
        {
            return CustomAppsClient.GetIdentity();
        }
    }
}
