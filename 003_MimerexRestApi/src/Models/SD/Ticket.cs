/*
 * Gives the full read view of a ticket, with its names, requester and co-requesters, solver and
 * team, service, process, SLA, state, dates, target times, tags and warnings. Many references come
 * in pairs, a nullable id and a display name, plus some nested objects such as Service, Requester
 * and State. Priority, impact and urgency come from the base class. The _links property is
 * computed from the ids on every read and ignores incoming values.
 */
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Models.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class Ticket : PriorityImpactUrgencyFields
    {
        #region Properties

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "nameShort")]
        public string NameShort { get; set; }

        /// <summary>
        /// Custom field values, in the same wrapper type used by Service, TicketState and
        /// UpdateTicket.
        /// </summary>
        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// The tag text for the ticket's messages, next to the numeric Id.
        /// </summary>
        [DataMember(Name = "messageTag")]
        public string MessageTag { get; set; }

        [DataMember(Name = "requesterName")]
        public string RequesterName { get; set; }

        /// <summary>
        /// Requester and RequestedFor are separate people, each with an optional id and a name.
        /// CoRequesters holds any further requesters.
        /// </summary>
        [DataMember(Name = "requesterId")]
        public int? RequesterId { get; set; }

        [DataMember(Name = "requestedForId")]
        public int? RequestedForId { get; set; }

        [DataMember(Name = "requestedForName")]
        public string RequestedForName { get; set; }

        [DataMember(Name = "coRequesters")]
        public List<UserBase> CoRequesters { get; set; }

        /// <summary>
        /// Id and name pairs like this one can both be null when no solver or team is assigned.
        /// </summary>
        [DataMember(Name = "solverId")]
        public int? SolverId { get; set; }

        [DataMember(Name = "solverName")]
        public string SolverName { get; set; }

        [DataMember(Name = "solverTeamId")]
        public int? SolverTeamId { get; set; }

        [DataMember(Name = "solverTeamName")]
        public string SolverTeamName { get; set; }

        [DataMember(Name = "serviceId")]
        public int? ServiceId { get; set; }

        [DataMember(Name = "serviceName")]
        public string ServiceName { get; set; }

        [DataMember(Name = "processName")]
        public string ProcessName { get; set; }

        [DataMember(Name = "slaId")]
        public int? SlaId { get; set; }

        [DataMember(Name = "slaName")]
        public string SlaName { get; set; }

        /// <summary>
        /// StateId and StateName give the flat form, while State carries the full TicketState with
        /// its behavior and order.
        /// </summary>
        [DataMember(Name = "stateId")]
        public int? StateId { get; set; }

        [DataMember(Name = "stateName")]
        public string StateName { get; set; }

        [DataMember(Name = "state")]
        public TicketState State { get; set; }

        /// <summary>
        /// The three lifecycle timestamps are nullable. Resolved and closed stay null until those
        /// steps happen.
        /// </summary>
        [DataMember(Name = "createdDate")]
        public DateTimeOffset? CreatedDate { get; set; }

        [DataMember(Name = "resolvedDate")]
        public DateTimeOffset? ResolvedDate { get; set; }

        [DataMember(Name = "closedDate")]
        public DateTimeOffset? ClosedDate { get; set; }

        [DataMember(Name = "initialActId")]
        public int? InitialActId { get; set; }

        /// <summary>
        /// A RemovedDate marks the ticket as deleted while keeping it readable.
        /// </summary>
        [DataMember(Name = "removedDate")]
        public DateTimeOffset? RemovedDate { get; set; }

        /// <summary>
        /// Nullable, so "not sent" differs from false.
        /// </summary>
        [DataMember(Name = "inApproval")]
        public bool? InApproval { get; set; }

        /// <summary>
        /// The nested service, whose own computed links are written too when it is serialized.
        /// </summary>
        [DataMember(Name = "service")]
        public Service Service { get; set; }

        [DataMember(Name = "requester")]
        public UserBase Requester { get; set; }

        /// <summary>
        /// Objects attached to the ticket. Each entry adds its own "objects/{id}" link.
        /// </summary>
        [DataMember(Name = "objects")]
        public List<TicketObjectLink> Objects { get; set; }

        [DataMember(Name = "dueDate")]
        public DateTimeOffset? DueDate { get; set; }

        [DataMember(Name = "deviceNumber")]
        public string DeviceNumber { get; set; }

        [DataMember(Name = "relatedOrganization")]
        public string RelatedOrganization { get; set; }

        /// <summary>
        /// The internal target and the current target each pair a label string with a date.
        /// </summary>
        [DataMember(Name = "internalTargetDate")]
        public DateTimeOffset? InternalTargetDate { get; set; }

        [DataMember(Name = "internalTarget")]
        public string InternalTarget { get; set; }

        [DataMember(Name = "currentTarget")]
        public string CurrentTarget { get; set; }

        [DataMember(Name = "currentTargetDate")]
        public DateTimeOffset? CurrentTargetDate { get; set; }

        /// <summary>
        /// A non-nullable float, so it reads 0 when not set, the same as a deadline reached exactly
        /// now.
        /// </summary>
        [DataMember(Name = "currentTargetRemainingHours")]
        public float CurrentTargetRemainingHours { get; set; }

        /// <summary>
        /// True while the SLA clock is paused.
        /// </summary>
        [DataMember(Name = "isSlaPaused")]
        public bool IsSlaPaused { get; set; }

        [DataMember(Name = "tagName")]
        public string TagName { get; set; }

        [DataMember(Name = "tagColor")]
        public string TagColor { get; set; }
        /// <summary>
        /// The warning text and its severity, both plain strings.
        /// </summary>
        [DataMember(Name = "warning")]
        public string Warning { get; set; }
        [DataMember(Name = "warningSeverity")]
        public string WarningSeverity { get; set; }

        /// <summary>
        /// Nullable, so it is null when no activity time is known.
        /// </summary>
        [DataMember(Name = "lastActivityDate")]
        public DateTimeOffset? LastActivityDate { get; set; }

        /// <summary>
        /// Written under "_links", unlike Service's "links". It is rebuilt from Id, SolverId and
        /// InitialActId on every read, and the empty setter discards incoming values. Example: with
        /// Id 7 and SolverId 3, self is "tickets/7" and solver is "users/3". With SolverId null,
        /// solver is null.
        /// </summary>
        [DataMember(Name = "_links")]
        public TicketLinks Links
        {
            get
            {
                return new TicketLinks()
                {
                    Self = new Link(String.Format("tickets/{0}", Id)),

                    Solver = SolverId.HasValue ?
                        new Link(String.Format("users/{0}", SolverId)) : null,

                    InitialAct = new Link(String.Format("acts/{0}", InitialActId)),
                };
            }
            set { }
        }

        #endregion
    }
}
