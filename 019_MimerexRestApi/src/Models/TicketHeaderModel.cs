/*
 * Carries the localized summary shown at the top of a ticket: requester, solver and their
 * accounts, state, next action and deadlines. It is filled from one query row whose column aliases
 * match the property names.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models
{
    /// <summary>
    /// Ticket Header Model
    /// </summary>
    [DataContract]
    public class TicketHeaderModel
    {
        /// <summary>
        /// Requester
        /// </summary>
        [DataMember(Name = "requester")]
        public string Requester { get; set; }

        /// <summary>
        /// Account name linked to the requester's person record; it stays null when that person has
        /// no linked account row.
        /// </summary>
        [DataMember(Name = "requesterAccount")]
        public string RequesterAccount { get; set; }


        /// <summary>
        /// Solver group
        /// </summary>
        [DataMember(Name = "solverGroup")]
        public string SolverGroup { get; set; }

        /// <summary>
        /// Solver
        /// </summary>
        [DataMember(Name = "solver")]
        public string Solver { get; set; }

        [DataMember(Name = "solverAccount")]
        public string SolverAccount { get; set; }

        /// <summary>
        /// Ticket state
        /// </summary>
        [DataMember(Name = "ticketState")]
        public string TicketState { get; set; }

        /// <summary>
        /// NextAction
        /// </summary>
        [DataMember(Name = "nextAction")]
        public string NextAction { get; set; }

        /// <summary>
        /// NextActionTarget and Deadline
        /// </summary>
        [DataMember(Name = "nextActionTargetAndDeadline")]
        public string NextActionTargetAndDeadline { get; set; }

        /// <summary>
        /// Ticket Participants Count
        /// </summary>
        [DataMember(Name = "requestParticipantsCount")]
        public int TicketParticipantsCount { get; set; }

        /// <summary>
        /// These members have no DataMember attribute, so a data-contract serializer omits them.
        /// They are filled by the header query and feed IsDeadlineSetManually.
        /// </summary>
        public string NextActionForRequesterOnly { get; set; }
        public DateTime? NextActionDeadlineForRequesterOnly { get; set; }
        public DateTime? NextActionDeadline { get; set; }
        public DateTime? dHdTicketDeadline { get; set; }
        public bool SlaPause { get; set; }
        public bool IsSlaPaused { get; set; }
        public bool IsNextActionInternalTarget { get; set; }
        public int iHdTicketId { get; set; }
        public int? WaitingActId { get; set; }
        public DateTime? OriginalDeadline { get; set; }
        /// <summary>
        /// Plain nullable comparison: both null gives false, and exactly one null gives true. The
        /// header query sets dHdTicketDeadline to NULL while IsSlaPaused is 1, so a paused ticket
        /// with an OriginalDeadline reports true.
        /// </summary>
        public bool IsDeadlineSetManually => dHdTicketDeadline != OriginalDeadline;
        public int? FirstReactionActId { get; set; }
    }
}
