using Mimerex.API.Common.Model.Database;
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models
{
    /// <summary>
    /// Ticket Detail Model
    /// </summary>
    [DataContract]
    public class TicketDetailModel : tHdTicket
    {
        /// <summary>
        /// General information about section from where is ticket submitted
        /// </summary>
        [DataMember(Name = "sHdSection")]
        public string sHdSection { get; set; }

        /// <summary>
        /// Localised short section name; null when the section has no text in the requested locale.
        /// </summary>
        [DataMember(Name = "sHdSectionShort")]
        public string sHdSectionShort { get; set; }

        [DataMember(Name = "mHdSectionDesc")]
        public string mHdSectionDesc { get; set; }

        /// <summary>
        /// Raw column text from the section, passed through unparsed.
        /// </summary>
        [DataMember(Name = "sHdSectionUserShowFields")]
        public string sHdSectionUserShowFields { get; set; }

        [DataMember(Name = "sHdTicketSolverPerson")]
        public string sHdTicketSolverPerson { get; set; }

        /// <summary>
        /// Localised short text of the priority value; never null from the query, since the join is
        /// inner.
        /// </summary>
        [DataMember(Name = "priority")]
        public string Priority { get; set; }

        /// <summary>
        /// Next planned action
        /// </summary>
        [DataMember(Name = "nextAction")]
        public string NextAction { get; set; }

        /// <summary>
        /// Deadline for next action
        /// </summary>
        [DataMember(Name = "nextActionDeadline")]
        public DateTime? NextActionDeadline { get; set; }

        /// <summary>
        /// Ticket SLA name
        /// </summary>
        [DataMember(Name = "sHdTicketSla")]
        public string sHdTicketSla { get; set; }

        /// <summary>
        /// Non-nullable: a ticket without an SLA maps null iSlaId to 0.
        /// </summary>
        [DataMember(Name = "iSlaId")]
        public int iSlaId { get; set; }

        [DataMember(Name = "mHdTicketStartingActNotice")]
        public string mHdTicketStartingActNotice { get; set; }

        /// <summary>
        /// Defaulted to 0 in SQL via ISNULL, so null work hours become 0. The same applies to
        /// travel hours and kilometres below.
        /// </summary>
        [DataMember(Name = "nHdTicketWorkHours")]
        public double nHdTicketWorkHours { get; set; }

        [DataMember(Name = "nHdTicketTravelHours")]
        public double nHdTicketTravelHours { get; set; }

        [DataMember(Name = "nHdTicketTravelKm")]
        public double nHdTicketTravelKm { get; set; }

        /// <summary>
        /// specifies if requester can open a tunnel for side solvers (for invited non-assigned persons)
        /// </summary>
        [DataMember(Name = "bHdTicketUserOpenProtected")]
        public bool bHdTicketUserOpenProtected { get; set; }

        /// <summary>
        /// Account of the ticket's requester; null when the person has no linked account.
        /// </summary>
        [DataMember(Name = "sUserAccount")]
        public string sUserAccount { get; set; }

        [DataMember(Name = "sHdSectionEmail")]
        public string sHdSectionEmail { get; set; }

        /// <summary>
        /// Process on ticket
        /// </summary>
        [DataMember(Name = "processOnTicket")]
        public string processOnTicket { get; set; }

        /// <summary>
        /// Ticket process id
        /// </summary>
        [DataMember(Name = "ticketProcessId")]
        public int TicketProcessId { get; set; }

        /// <summary>
        /// Computed per ticket by a database function in the query.
        /// </summary>
        [DataMember(Name = "relatedAccount")]
        public string RelatedAccount { get; set; }

        [DataMember(Name = "sHdTicketCustomWorkflowUrl")]
        public string sHdTicketCustomWorkflowUrl { get; set; }

        /// <summary>
        /// The three flags below come from a left join. Dapper leaves them false if the view has no
        /// row for the ticket.
        /// </summary>
        [DataMember(Name = "slaPause")]
        public bool SlaPause { get; set; }

        [DataMember(Name = "isSlaPaused")]
        public bool IsSlaPaused { get; set; }

        [DataMember(Name = "isNextActionInternalTarget")]
        public bool IsNextActionInternalTarget { get; set; }

        /// <summary>
        /// First subscriber
        /// </summary>
        [DataMember(Name = "firstSubscriber")]
        public string FirstSubscriber { get; set; }

        /// <summary>
        /// SubscribersCount
        /// </summary>
        [DataMember(Name = "subscribersCount")]
        public int SubscribersCount { get; set; }

        /// <summary>
        /// Next planned action (for requester and support users only)
        /// </summary>
        [DataMember(Name = "nextActionForRequesterOnly")]
        public string NextActionForRequesterOnly { get; set; }

        /// <summary>
        /// Deadline for next planned action (for requester and support users only)
        /// </summary>
        [DataMember(Name = "nextActionDeadlineForRequesterOnly")]
        public DateTime? NextActionDeadlineForRequesterOnly { get; set; }

        /// <summary>
        /// Ticket state (e.g.: "In progress")
        /// </summary>
        [DataMember(Name = "ticketState")]
        public string TicketState { get; set; }

        /// <summary>
        /// The query selects no column with this name, so it keeps its default unless set elsewhere
        /// or inherited mapping supplies it. The same applies to the next property.
        /// </summary>
        [DataMember(Name = "showFirstTimeNotificationForRequester")]
        public bool ShowFirstTimeNotificationForRequester { get; set; }

        [DataMember(Name = "userCreateTicketNotificationWasSent")]
        public bool UserCreateTicketNotificationWasSent { get; set; }

        /// <summary>
        /// First ticket participant
        /// </summary>
        [DataMember(Name = "firstRequestParticipant")]
        public string FirstTicketParticipant { get; set; }

        /// <summary>
        /// Ticket participants count
        /// </summary>
        [DataMember(Name = "requestParticipantsCount")]
        public int TicketParticipantsCount { get; set; }

        /// <summary>
        /// true if the deadline differs from the original deadline
        /// </summary>
        [DataMember(Name = "isDeadlineSetManually")]
        public bool IsDeadlineSetManually => dHdTicketDeadline != OriginalDeadline;

        /// <summary>
        /// Name of requested person
        /// </summary>
        [DataMember(Name = "requestedForPersonName")]
        public string RequestedForPersonName { get; set; }

        /// <summary>
        /// Name of solver group
        /// </summary>
        [DataMember(Name = "solverGroup")]
        public string SolverGroup { get; set; }
    }
}
