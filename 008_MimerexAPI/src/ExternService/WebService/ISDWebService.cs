using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.ExternService.WebService.Model;
using Mimerex.API.SD.Service;
using System;

namespace Mimerex.API.ExternService.WebService
{
    /// <summary>
    /// Rozhraní webové služby.
    /// </summary>
    public interface ISDWebService : IWebService
    {
        /// <summary>
        /// Oznamuje změnu termínu řešení tiketu.
        /// </summary>
        /// <param name="ActId">Identifikátor podání.</param>
        /// <param name="OldDeadline">Původní termín řešení.</param>
        /// <param name="NewDeadline">Nový termín řešení.</param>
        /// <param name="Message">e-mailová zpráva.</param>
        /// <param name="HtmlMessage">HTML zpráva.</param>
        void NotifyOnHdTicketDeadlineChanged(int ActId, DateTime OldDeadline, DateTime NewDeadline, string Message,
            string HtmlMessage);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům změnu termínu řešení tiketu.
        /// </summary>
        /// <param name="actId">Identifikátor podání.</param>
        /// <param name="newDeadline">Nový termín řešení.</param>
        /// <param name="message">e-mailová zpráva.</param>
        /// <param name="htmlMessage">HTML zpráva.</param>
        void NotifySubscribersOnHdTicketDeadlineChanged(int actId, DateTime newDeadline, string message, string htmlMessage);

        /// <summary>
        /// Vyvolá se na pasivním řešiteli při předání tiketu.
        /// </summary>
        /// <param name="actId">Identifikátor zprávy.</param>
        /// <param name="oldSolverPersonId">Identifikátor osoby předchozího řešitele.</param>
        /// <param name="newSolverPersonId">Identifikátor osoby nového řešitele.</param>
        /// <param name="oldSolverGroupId">Identifikátor skupiny předchozího řešitele.</param>
        /// <param name="newSolverGroupId">Identifikátor skupiny nového řešitele.</param>
        /// <param name="message">e-mailová zpráva.</param>
        /// <param name="htmlMessage">HTML zpráva.</param>
        void NotifyOnHdTicketPassed(int actId, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId, int newSolverGroupId,
            string message, string htmlMessage);

        /// <summary>
        /// Oznamuje oprávněné osobě vyřešení tiketu.
        /// </summary>
        /// <param name="actId">Identifikátor podání.</param>
        /// <param name="message">e-mailová zpráva.</param>
        /// <param name="htmlMessage">HTML zpráva.</param>
        void NotifyOnHdTicketResolved(int actId, string message, string htmlMessage);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům vyřešení tiketu.
        /// </summary>
        /// <param name="actId">Identifikátor podání.</param>
        /// <param name="message">e-mailová zpráva.</param>
        /// <param name="htmlMessage">HTML zpráva.</param>
        void NotifySubscribersOnHdTicketResolved(int actId, string message, string htmlMessage);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům schválení podání.
        /// </summary>
        /// <param name="ticketApprovalItemId">Identifikátor schválení.</param>
        void NotifyOnHdTicketAccepted(int ticketApprovalItemId);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům schválení ke schválení tiketu.
        /// </summary>
        /// <param name="ticketApprovalItemId">Identifikátor schválení.</param>
        /// <param name="personId">Identifikátor osoby.</param>
        void NotifyOnHdTicketApprovalItem(int ticketApprovalItemId, int personId);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům odeslání schvalovací zprávy.
        /// </summary>
        /// <param name="ticketApprovalItemId">Identifikátor schválení.</param>
        void NotifyOnHdTicketApprovalItemFinished(int ticketApprovalItemId);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům zamítnutí podání.
        /// </summary>
        /// <param name="ticketApprovalItemId">Identifikátor schválení.</param>
        void NotifyOnHdTicketRejected(int ticketApprovalItemId);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům vypršení požadavku.
        /// </summary>
        /// <param name="ticketId">Identifikátor tiketu.</param>
        void NotifyOnHdTicketExpired(int ticketId);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům zrušení podání.
        /// </summary>
        /// <param name="ticketId">Identifikátor tiketu.</param>
        void NotifyOnHdTicketApprovalCanceled(int ticketId);

        /// <summary>
        /// Vyvolá se při změně stavu tiketu.
        /// </summary>
        /// <param name="ticketId">Identifikátor tiketu.</param>
        /// <param name="actId">Identifikátor události, která změnu vyvolala (nemusí být vyplněno).</param>
        /// <param name="isAfterApproval">Je nastavo <code>true</code>, pokud událost vypršení čekání na schválení.</param>
        /// <param name="stateId">Identifikátor nového stavu tiketu (může chybět).</param>
        void NotifyOnHdTicketStateChange(int ticketId, int? actId, bool isAfterApproval, int? stateId);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům přeřazení na jinou sekci HD.
        /// </summary>
        /// <param name="actId">Identifikátor podání.</param>
        /// <param name="oldSectionId">Identifikátor původní sekce.</param>
        /// <param name="newSectionId">Identifikátor nové sekce.</param>
        /// <param name="message">e-mailová zpráva.</param>
        /// <param name="htmlMessage">HTML zpráva.</param>
        void NotifyOnHdTicketHdSectionChanged(int actId, int oldSectionId, int newSectionId, string message, string htmlMessage);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům vytvoření tiketu.
        /// </summary>
        /// <param name="startingActId">Identifikátor podání se kterým tiket začal.</param>
        /// <param name="notifyUser">Posílat mailovou notifikaci uživateli.</param>
        void NotifyOnHdTicketCreated(int startingActId, bool notifyUser);

        /// <summary>
        /// Oznamuje přidání zprávy do tiketu.
        /// </summary>
        /// <param name="actId">Identifikátor podání.</param>
        /// <param name="sendNewMessageNotification">Posílat mailovou notifikaci uživateli. -1 = nastavení pro sekci, 0 = neposílat, 1 = posílat</param>
        void NotifyOnMessageSent(int actId, int sendNewMessageNotification);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům nového žadatele.
        /// </summary>
        /// <param name="actId">Identifikátor podání.</param>
        /// <param name="actNotice">Poznámka.</param>
        /// <param name="htmlMessage">HTML zpráva.</param>
        /// <param name="sendToSubscribers">Posílat odběratelům.</param>
        void NotifyOnHdTicketUserOpen(int actId, string actNotice, string htmlMessage, bool sendToSubscribers);

        /// <summary>
        /// Oznamuje žadateli o výsledku řešení (zamítnutí) tiketu.
        /// </summary>
        /// <param name="actId">Identifikátor podání.</param>        
        /// <param name="actNotice">Poznámka.</param>
        /// <param name="htmlMessage">HTML zpráva.</param>
        void NotifyOnHdTicketSolverOpen(int actId, string actNotice, string htmlMessage);

        /// <summary>
        /// Oznamuje odhlášeným uživatelům nového žadatele.
        /// </summary>
        /// <param name="actId">Identifikátor podání.</param>
        /// <param name="actNotice">Poznámka.</param>
        /// <param name="htmlMessage">HTML zpráva.</param>
        void NotifySubscribersOnHdTicketOpen(int actId, string actNotice, string htmlMessage);


        /// <summary>
        /// Vyvolá se když nastane stav <code>Resolved</code> u jakéhokoli tiketu.
        /// </summary>
        /// <param name="resolvedTicketId">Identifikátor vyřešeného tiketu.</param>
        void NotifyOnChildOrBlocksResolvedTicket(int resolvedTicketId);

        /// <summary>
        /// Nastaví požadavek v daném modulu. 
        /// </summary>
        /// <param name="ticketId">Identifikátor požadavku.</param>
        /// <param name="personId">Identifikátor osoby, která vyvolala změnu v systému.</param>
        /// <param name="newStateId">Identifikátor nového stavu tiketu.</param>
        void SetTicketState(int ticketId, int personId, int newStateId);
    }
}
