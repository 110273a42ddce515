/*
 * Implements ISDWebService by forwarding each call, with its arguments unchanged, to another
 * ISDWebService taken from AppsConfig.WebService when an instance is created. Results and
 * exceptions from the inner service go straight back to the caller, because no method adds checks,
 * caching or conversion. The four hooks for created acts, changed acts, received messages and
 * periodic actions are the exception: they throw NotSupportedException instead of forwarding. The
 * inner reference is read once per object, so a later change to AppsConfig.WebService affects only
 * objects created afterwards.
 */
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.ExternService.WebService;
using Mimerex.API.ExternService.WebService.Model;
using System;

namespace Mimerex.Apps.WebService
{
    public class HelpdeskWebService : ISDWebService
    {
        /// <summary>
        /// The field initializer runs before any constructor body, so the inner service is fixed at
        /// construction. If it is null, every forwarding call throws NullReferenceException.
        /// Because the field is protected, a subclass may read or replace it.
        /// </summary>
        protected ISDWebService SDWS = AppsConfig.WebService;

        /// <summary>
        /// Both the old and the new deadline are forwarded as a pair, whereas the subscriber
        /// variant below passes only the new one.
        /// </summary>
        public void NotifyOnHdTicketDeadlineChanged(int ActId, DateTime OldDeadline, DateTime NewDeadline, string Message, string HtmlMessage)
        {
            SDWS.NotifyOnHdTicketDeadlineChanged(ActId, OldDeadline, NewDeadline, Message, HtmlMessage);
        }

        public void NotifySubscribersOnHdTicketDeadlineChanged(int actId, DateTime newDeadline, string message, string htmlMessage)
        {
            SDWS.NotifySubscribersOnHdTicketDeadlineChanged(actId, newDeadline, message, htmlMessage);
        }

        /// <summary>
        /// The old and new solver person ids and group ids keep their incoming positions, with old
        /// before new for each. All four are int, so passing them in the wrong positions would
        /// compile without error.
        /// </summary>
        public void NotifyOnHdTicketPassed(int actId, int oldSolverPersonId, int newSolverPersonId,  int oldSolverGroupId, int newSolverGroupId, string message, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketPassed(actId, oldSolverPersonId, newSolverPersonId, oldSolverGroupId, newSolverGroupId, message, htmlMessage);
        }

        public void NotifyOnHdTicketResolved(int actId, string message, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketResolved(actId, message, htmlMessage);
        }

        public void NotifySubscribersOnHdTicketResolved(int actId, string message, string htmlMessage)
        {
            SDWS.NotifySubscribersOnHdTicketResolved(actId, message, htmlMessage);
        }

        /// <summary>
        /// This call and the next three take an approval item id, while the expired and canceled
        /// calls after them take a ticket id. Both ids are int, so mixing them up still compiles.
        /// </summary>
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
        /// actId and stateId are nullable and reach the inner service unchanged, nulls included,
        /// because this layer supplies no default.
        /// </summary>
        public void NotifyOnHdTicketStateChange(int ticketId, int? actId, bool isAfterApproval, int? stateId)
        {
            SDWS.NotifyOnHdTicketStateChange(ticketId, actId, isAfterApproval, stateId);
        }

        public void NotifyOnHdTicketHdSectionChanged(int actId, int oldSectionId, int newSectionId, string message, string htmlMessage)
        {
            SDWS.NotifyOnHdTicketHdSectionChanged(actId, oldSectionId, newSectionId, message, htmlMessage);
        }

        public void NotifyOnHdTicketCreated(int startingActId, bool notifyUser)
        {
            SDWS.NotifyOnHdTicketCreated(startingActId, notifyUser);
        }

        /// <summary>
        /// sendNewMessageNotification is an int, not a bool, and is forwarded without any range
        /// check.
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

        public void NotifyOnChildOrBlocksResolvedTicket(int ticketId)
        {
            SDWS.NotifyOnChildOrBlocksResolvedTicket(ticketId);
        }
        /// <summary>
        /// From here on, query methods hand back exactly the object the inner service returned,
        /// with no copy. A null result reaches the caller as null.
        /// </summary>
        public string GetServiceDeskPortalUrl()
        {
            return SDWS.GetServiceDeskPortalUrl();
        }

        public ActInfo[] GetTicketActList(int ticketId, int displayMode, int localeId)
        {
            return SDWS.GetTicketActList(ticketId, displayMode, localeId);
        }

        public bool HasPersonSlaInSection(int personId, int sectionId)
        {
            return SDWS.HasPersonSlaInSection(personId, sectionId);
        }

        public bool IsActivated(int moduleId)
        {
            return SDWS.IsActivated(moduleId);
        }

        public bool IsConnectedToDb(string serverName, string dbName)
        {
            return SDWS.IsConnectedToDb(serverName, dbName);
        }

        public bool IsExistingTicket(int ticketId)
        {
            return SDWS.IsExistingTicket(ticketId);
        }

        public bool IsPersonMemberOfGroup(int personId, int roleId)
        {
            return SDWS.IsPersonMemberOfGroup(personId, roleId);
        }

        public DateTime GetLastSectionChange()
        {
            return SDWS.GetLastSectionChange();
        }

        public GroupInfo[] GetGroupList()
        {
            return SDWS.GetGroupList();
        }

        /// <summary>
        /// The twelve arguments keep their positions, and the adjacent string parameters for
        /// sender, from, to and cc are easy to misorder. The returned int is not checked here.
        /// </summary>
        public int CreateAct(int ticketId, int creatorId, string subject, string message, string htmlMessage, string senderName, string fromEmail, string toEmails, string ccEmails, DateTime created, int actKindId, bool showApplicant)
        {
            return SDWS.CreateAct(ticketId, creatorId, subject, message, htmlMessage, senderName, fromEmail, toEmails, ccEmails, created, actKindId, showApplicant);
        }

        public int CreateGroup(string name, string description)
        {
            return SDWS.CreateGroup(name, description);
        }

        public int CreatePerson(string fullName, string login, string email, string phone, string personalNumber)
        {
            return SDWS.CreatePerson( fullName, login, email, phone, personalNumber);
        }

        /// <summary>
        /// requestedForPersonId is nullable and forwarded as given. messageCreated and
        /// ticketCreated are separate DateTime values, and neither is adjusted here.
        /// </summary>
        public int CreateTicket(int creatorId, int requesterId, string requesterName, string requesterEmail, string serviceName, string slaName, string subject, string message, string htmlMessage, string fromEmail, string toEmails, string ccEmails, DateTime messageCreated, DateTime ticketCreated, int actKindId, int? requestedForPersonId)
        {
            return SDWS.CreateTicket( creatorId, requesterId, requesterName, requesterEmail, serviceName, slaName, subject, message, htmlMessage, fromEmail, toEmails, ccEmails, messageCreated, ticketCreated, actKindId, requestedForPersonId);
        }

        public int CreateTicketRelation(int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId)
        {
            return SDWS.CreateTicketRelation(beginTicketId, endTicketId, ticketRelationTypeId, personId);
        }

        public int FindPerson(string name, string email)
        {
            return SDWS.FindPerson(name, email);
        }

        public int GetTicketByMessageTag(string text)
        {
            return SDWS.GetTicketByMessageTag(text);
        }

        public int GetTicketStateAfterAssignToSolver(int ticketId)
        {
            return SDWS.GetTicketStateAfterAssignToSolver(ticketId);
        }

        public int[] GetPersonGroupList(int personId)
        {
            return SDWS.GetPersonGroupList(personId);
        }

        /// <summary>
        /// Columns, filter and sorting travel to the inner service as raw strings with no parsing
        /// here. The jagged object array comes back as-is.
        /// </summary>
        public object[][] GetPersonList(string columns, string filterCondition, string sorting)
        {
            return SDWS.GetPersonList(columns, filterCondition, sorting);
        }

        /// <summary>
        /// maxRecord and localeId pass through without bounds checks, so zero or negative counts
        /// are left to the inner service to handle.
        /// </summary>
        public object[][] GetTicketList(string columns, string filterCondition, string sorting, int localeId, int maxRecord)
        {
            return SDWS.GetTicketList(columns, filterCondition, sorting, localeId, maxRecord);
        }

        public Mimerex.API.Common.Model.AzureApplicationOptions GetAzureApplicationOptions()
        {
            return SDWS.GetAzureApplicationOptions();
        }

        public string GetPersonNameFromMail(string emailAdress, string displayName)
        {
            return SDWS.GetPersonNameFromMail(emailAdress, displayName);
        }

        public string GetWebServiceVersion()
        {
            return SDWS.GetWebServiceVersion();
        }

        /// <summary>
        /// Table and column names are plain strings passed through unchanged, as in WriteColumn.
        /// The value always comes back typed as string.
        /// </summary>
        public string ReadColumn(int recordId, string table, string column)
        {
            return SDWS.ReadColumn(recordId, table, column);
        }

        public string[] GetHdSectionsList(int personId)
        {
            return SDWS.GetHdSectionsList(personId);
        }

        public string[] GetPersonCommunicationTickets(int personId, int ticketsCount)
        {
            return SDWS.GetPersonCommunicationTickets(personId, ticketsCount);
        }

        public void AddPersonToGroup(int personId, int roleId)
        {
            SDWS.AddPersonToGroup(personId, roleId);
        }

        /// <summary>
        /// newPersonId and personId are both int and are forwarded in that order, and
        /// sendNotification is passed straight through.
        /// </summary>
        public void AssignTicketToSolver(int ticketId, int newPersonId, int personId, string message, string htmlMessage, bool sendNotification)
        {
            SDWS.AssignTicketToSolver(ticketId, newPersonId, personId, message, htmlMessage, sendNotification);
        }

        public void DeleteGroup(int roleId)
        {
            SDWS.DeleteGroup(roleId);
        }

        /// <summary>
        /// The caller's properties array reference itself is passed on, with no copy made.
        /// </summary>
        public void LogAuditRecord(int messageType, KeyValue[] properties)
        {
            SDWS.LogAuditRecord(messageType, properties);
        }

        public void NotifySubscribersOnMessageSent(int actId)
        {
            SDWS.NotifySubscribersOnMessageSent(actId);
        }

        public void NotifyUserOnMessageRejected(int hdSectionId, string fromName, string fromEmail, string mailTo, string mailSent, string mailMessageId, string mailSubject, string mailBody)
        {
            SDWS.NotifyUserOnMessageRejected(hdSectionId, fromName, fromEmail, mailTo, mailSent, mailMessageId, mailSubject, mailBody);
        }

        public void NotifyUserOnOpenRejected(int ticketId, int hdSectionId, string fromName, string fromEmail, string mailTo, string mailCc, string mailSent, string mailMessageId, string mailSubject, string mailBody, string ticketMark)
        {
            SDWS.NotifyUserOnOpenRejected(ticketId, hdSectionId, fromName, fromEmail, mailTo, mailCc, mailSent, mailMessageId, mailSubject, mailBody, ticketMark);
        }

        public void RemovePersonFromGroup(int personId, int roleId)
        {
            SDWS.RemovePersonFromGroup(personId, roleId);
        }

        public void ResolveTicket(int ticketId, string message)
        {
            SDWS.ResolveTicket(ticketId, message);
        }

        public void SetTicketState(int ticketId, int personId, int newStateId)
        {
            SDWS.SetTicketState(ticketId, personId, newStateId);
        }

        /// <summary>
        /// The target is identified the same way as in ReadColumn, by record id plus table and
        /// column names, and value is always sent as a string.
        /// </summary>
        public void WriteColumn(int recordId, string table, string column, string value)
        {
            SDWS.WriteColumn(recordId, table, column, value);
        }

        /// <summary>
        /// This member and the next three belong to ISDWebService but throw NotSupportedException
        /// instead of forwarding. A caller reaching them through this adapter always gets the
        /// exception, and the inner service is never called.
        /// </summary>
        public void OnActCreated(OnActCreatedRequest onActCreatedRequest)
        {
            throw new NotSupportedException();
        }

        public void OnActChanged(OnActChangedRequest onActChangedRequest)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The method throws before any value can be returned, so callers never receive true or
        /// false from this adapter.
        /// </summary>
        public bool OnMessageReceived(OnMessageReceivedRequest onMessageReceivedRequest)
        {
            throw new NotSupportedException();
        }

        public void RunPeriodicCustomActions()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// recursionDepth is passed unchanged, because this adapter neither increments it nor stops
        /// at any limit.
        /// </summary>
        public void EvaluateRelatedTicketRules(int ticketId, int recursionDepth)
        {
            SDWS.EvaluateRelatedTicketRules(ticketId, recursionDepth);
        }
    }
}
