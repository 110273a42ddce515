/*
 * Provides a do-nothing ISDWebService. Every notification and write method returns at once, and
 * every query returns null, false, 0 or DateTime.MinValue without touching any external system.
 * The class has no fields, so its results never depend on earlier calls. Code that receives this
 * object must accept these empty results, for example null arrays and zero identifiers. If it is
 * passed to SDWebServiceAdapter as sdws, every call that the adapter routes to SDWS becomes a
 * no-op or returns an empty value.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.ExternService.WebService.Model;
using System;

namespace Mimerex.API.ExternService.WebService
{
    /// <summary>
    /// Has no constructor arguments and no state, so any number of callers can use a single
    /// instance.
    /// </summary>
    internal class VoidWebService : ISDWebService
    {
        #region IWebService Member

        /// <summary>
        /// Does nothing, so no deadline-change mail or HTML message is produced. The same applies
        /// to the other empty notification methods below.
        /// </summary>
        public void NotifyOnHdTicketDeadlineChanged(int ActId, DateTime OldDeadline, DateTime NewDeadline, string Message, string HtmlMessage)
        {
        }

        public void NotifySubscribersOnHdTicketDeadlineChanged(int actId, DateTime newDeadline, string message, string htmlMessage)
        {
        }

        public void NotifyOnHdTicketPassed(int actId, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId,
            int newSolverGroupId, string message, string htmlMessage)
        {
        }

        public void NotifyOnHdTicketResolved(int actId, string message, string htmlMessage)
        {
        }

        public void NotifySubscribersOnHdTicketResolved(int actId, string message, string htmlMessage)
        {
        }
        
        public void NotifyOnHdTicketAccepted(int ticketApprovalItemId)
        {
        }

        public void NotifyOnHdTicketApprovalItem(int ticketApprovalItemId, int personId)
        {
        }

        public void NotifyOnHdTicketApprovalItemFinished(int ticketApprovalItemId)
        {
        }

        public void NotifyOnHdTicketRejected(int ticketApprovalItemId)
        {
        }

        public void NotifyOnHdTicketExpired(int ticketId)
        {
        }

        public void NotifyOnHdTicketApprovalCanceled(int ticketId)
        {
        }

        /// <summary>
        /// Ignores both nullable identifiers, so calling it with null and calling it with values
        /// have the same effect.
        /// </summary>
        public void NotifyOnHdTicketStateChange(int ticketId, int? actId, bool isAfterApproval, int? stateId)
        {
        }

        public void NotifyOnHdTicketHdSectionChanged(int actId, int oldSectionId, int newSectionId, string message, string htmlMessage)
        {
        }

        public void NotifyOnHdTicketCreated(int startingActId, bool notifyUser)
        {
        }

        public void NotifyOnMessageSent(int actId, int sendNewMessageNotification)
        {
        }

        public void NotifyOnHdTicketUserOpen(int actId, string actNotice, string htmlMessage, bool sendToSubscribers)
        {
        }

        public void NotifyOnHdTicketSolverOpen(int actId, string actNotice, string htmlMessage)
        {
        }

        public void NotifySubscribersOnHdTicketOpen(int actId, string actNotice, string htmlMessage)
        {
        }

        public void NotifyOnChildOrBlocksResolvedTicket(int resolvedTicketId)
        {
        }

        /// <summary>
        /// Returns null rather than an empty string, so a caller that builds a link from this value
        /// must check for null first.
        /// </summary>
        public string GetServiceDeskPortalUrl()
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty array, so enumerating the result without a null check
        /// throws.
        /// </summary>
        public ActInfo[] GetTicketActList(int ticketId, int displayMode, int localeId)
        {
            return null;
        }

        public bool HasPersonSlaInSection(int personId, int sectionId)
        {
            return false;
        }

        /// <summary>
        /// Always returns false, so every module is reported as not activated.
        /// </summary>
        public bool IsActivated(int moduleId)
        {
            return false;
        }

        /// <summary>
        /// Returns false for any server and database name, including null ones.
        /// </summary>
        public bool IsConnectedToDb(string serverName, string dbName)
        {
            return false;
        }

        public bool IsExistingTicket(int ticketId)
        {
            return false;
        }

        public bool IsPersonMemberOfGroup(int personId, int roleId)
        {
            return false;
        }

        /// <summary>
        /// DateTime.MinValue compares as earlier than any real timestamp, so a caller comparing
        /// against this value always sees the last section change as older.
        /// </summary>
        public DateTime GetLastSectionChange()
        {
            return DateTime.MinValue;
        }

        public GroupInfo[] GetGroupList()
        {
            return null;
        }

        /// <summary>
        /// Returns 0 instead of a new act identifier and stores nothing, so a caller that reads the
        /// act back by this identifier will not find it.
        /// </summary>
        public int CreateAct(int ticketId, int creatorId, string subject, string message, string htmlMessage, string senderName, string fromEmail, string toEmails, string ccEmails, DateTime created, int actKindId, bool showApplicant)
        {
            return 0;
        }

        public int CreateGroup(string name, string description)
        {
            return 0;
        }

        public int CreatePerson(string fullName, string login, string email, string phone, string personalNumber)
        {
            return 0;
        }

        /// <summary>
        /// Like the other Create methods, it returns 0 and creates no ticket. The nullable
        /// requestedForPersonId is ignored.
        /// </summary>
        public int CreateTicket(int creatorId, int requesterId, string requesterName, string requesterEmail, string serviceName, string slaName, string subject,
             string message, string htmlMessage, string fromEmail, string toEmails, string ccEmails, DateTime messageCreated, DateTime ticketCreated, int actKindId, int? requestedForPersonId)
        {
            return 0;
        }

        public int CreateTicketRelation(int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId)
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 for any name and email, which callers see as the same result for every lookup.
        /// </summary>
        public int FindPerson(string name, string email)
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 for any text, so no message tag is ever matched to a ticket.
        /// </summary>
        public int GetTicketByMessageTag(string text)
        {
            return 0;
        }

        public int GetTicketStateAfterAssignToSolver(int ticketId)
        {
            return 0;
        }
        
        public int[] GetPersonGroupList(int personId)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty row array, whatever columns, filter and sorting are
        /// passed in.
        /// </summary>
        public object[][] GetPersonList(string columns, string filterCondition, string sorting)
        {
            return null;
        }

        public object[][] GetTicketList(string columns, string filterCondition, string sorting, int localeId, int maxRecord)
        {
            return null;
        }

        public Common.Model.AzureApplicationOptions GetAzureApplicationOptions()
        {
            return null;
        }

        public string GetPersonNameFromMail(string emailAdress, string displayName)
        {
            return null;
        }

        public string GetWebServiceVersion()
        {
           return null;
        }

        public string ReadColumn(int recordId, string table, string column)
        {
            return null;
        }

        public string[] GetHdSectionsList(int personId)
        {
            return null;
        }

        public string[] GetPersonCommunicationTickets(int personId, int ticketsCount)
        {
            return null;
        }

        public void AddPersonToGroup(int personId, int roleId)
        {
        }

        public void AssignTicketToSolver(int ticketId, int newPersonId, int personId, string message, string htmlMessage, bool sendNotification)
        {
        }

        public void DeleteGroup(int roleId)
        {
        }

        /// <summary>
        /// Discards the audit record together with its properties array, and records nothing
        /// anywhere.
        /// </summary>
        public void LogAuditRecord(int messageType, KeyValue[] properties)
        {
        }

        public void NotifySubscribersOnMessageSent(int actId)
        {
        }

        public void NotifyUserOnMessageRejected(int hdSectionId, string fromName, string fromEmail, string mailTo, string mailSent, string mailMessageId, string mailSubject, string mailBody)
        {
        }

        public void NotifyUserOnOpenRejected(int ticketId, int hdSectionId, string fromName, string fromEmail, string mailTo, string mailCc, string mailSent, string mailMessageId, string mailSubject, string mailBody, string ticketMark)
        {
        }

        public void RemovePersonFromGroup(int personId, int roleId)
        {
        }

        public void ResolveTicket(int ticketId, string message)
        {
        }

        /// <summary>
        /// Leaves the ticket state unchanged and never reports a failure.
        /// </summary>
        public void SetTicketState(int ticketId, int personId, int newStateId)
        {
        }

        public void WriteColumn(int recordId, string table, string column, string value)
        {
        }

        /// <summary>
        /// Ignores recursionDepth and does nothing, so no related-ticket rules are ever evaluated.
        /// </summary>
        public void EvaluateRelatedTicketRules(int ticketId, int recursionDepth)
        {
        }
        #endregion
    }
}
