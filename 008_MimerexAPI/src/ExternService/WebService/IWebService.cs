/*
 * Declares the operations offered to custom apps: reading and creating tickets, acts, persons and
 * groups, reading and writing single columns, sending notifications and audit records, and
 * evaluating related ticket rules. Results are returned as plain types, object arrays or the
 * ActInfo and GroupInfo models, so callers need no database types.
 */
using System;
using Mimerex.API.Common.Model;
using Mimerex.API.ExternService.WebService.Model;

namespace Mimerex.API.ExternService.WebService;

/// <summary>
/// The help desk web service offered to custom apps: tickets, acts, persons and groups, column
/// access, notifications and audit records, and related ticket rules.
/// </summary>
public interface IWebService
{
    string GetServiceDeskPortalUrl();
    ActInfo[] GetTicketActList(int ticketId, int displayMode, int localeId);
    bool HasPersonSlaInSection(int personId, int sectionId);
    bool IsActivated(int moduleId);
    bool IsConnectedToDb(string serverName, string dbName);
    bool IsExistingTicket(int ticketId);
    bool IsPersonMemberOfGroup(int personId, int roleId);
    DateTime GetLastSectionChange();
    GroupInfo[] GetGroupList();
    /// <summary>
    /// CreateAct and CreateTicket each take the recipients as single to and cc strings, along with
    /// both a plain and an HTML body.
    /// </summary>
    int CreateAct(int ticketId, int creatorId, string subject, string message, string htmlMessage, string senderName, string fromEmail, string toEmails, string ccEmails, DateTime created, int actKindId, bool showApplicant);
    int CreateGroup(string name, string description);
    int CreatePerson(string fullName, string login, string email, string phone, string personalNumber);
    /// <summary>
    /// requestedForPersonId is the only nullable argument among the creation calls.
    /// </summary>
    int CreateTicket(int creatorId, int requesterId, string requesterName, string requesterEmail, string serviceName, string slaName, string subject, string message, string htmlMessage, string fromEmail, string toEmails, string ccEmails, DateTime messageCreated, DateTime ticketCreated, int actKindId, int? requestedForPersonId);
    int CreateTicketRelation(int beginTicketId, int endTicketId, int ticketRelationTypeId, int personId);
    int FindPerson(string name, string email);
    int GetTicketByMessageTag(string text);
    int GetTicketStateAfterAssignToSolver(int ticketId);
    int[] GetPersonGroupList(int personId);
    /// <summary>
    /// Both list calls return rows as object arrays, with columns, filter and sorting all passed as
    /// strings; GetTicketList also takes a locale and a record limit.
    /// </summary>
    object[][] GetPersonList(string columns, string filterCondition, string sorting);
    object[][] GetTicketList(string columns, string filterCondition, string sorting, int localeId, int maxRecord);
    AzureApplicationOptions GetAzureApplicationOptions();
    string GetPersonNameFromMail(string emailAdress, string displayName);
    string GetWebServiceVersion();
    /// <summary>
    /// ReadColumn and WriteColumn address one value by record id, table name and column name,
    /// carrying it as a string in both directions.
    /// </summary>
    string ReadColumn(int recordId, string table, string column);
    string[] GetHdSectionsList(int personId);
    string[] GetPersonCommunicationTickets(int personId, int ticketsCount);
    void AddPersonToGroup(int personId, int roleId);
    void AssignTicketToSolver(int ticketId, int newPersonId, int personId, string message, string htmlMessage, bool sendNotification);
    void DeleteGroup(int roleId);
    /// <summary>
    /// An audit record is a numeric message type plus any number of key/value properties.
    /// </summary>
    void LogAuditRecord(int messageType, KeyValue[] properties);
    void NotifySubscribersOnMessageSent(int actId);
    void NotifyUserOnMessageRejected(int hdSectionId, string fromName, string fromEmail, string mailTo, string mailSent, string mailMessageId, string mailSubject, string mailBody);
    void NotifyUserOnOpenRejected(int ticketId, int hdSectionId, string fromName, string fromEmail, string mailTo, string mailCc, string mailSent, string mailMessageId, string mailSubject, string mailBody, string ticketMark);
    void RemovePersonFromGroup(int personId, int roleId);
    void ResolveTicket(int ticketId, string message);
    void WriteColumn(int recordId, string table, string column, string value);
    void EvaluateRelatedTicketRules(int ticketId, int recursionDepth);
}
