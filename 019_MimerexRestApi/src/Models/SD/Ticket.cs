/*
 * Full ticket record returned by the REST API: identity, requester and solver, service, SLA,
 * state, dates, targets and warnings, plus priority fields from PriorityImpactUrgencyFields and
 * custom items. Many values appear both as an id and a display name, and some also as a nested
 * object, all set independently. The _links member is computed from Id, SolverId and InitialActId
 * on each read and ignores incoming values, so callers set those ids before serializing.
 */
using Mimerex.API;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class Ticket : PriorityImpactUrgencyFields, ICustomItemEntity
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }


        [DataMember(Name = "nameShort")]
        public string NameShort { get; set; }


        [DataMember(Name = "customItems")]
        public CustomItemWrapper CustomItems { get; set; } 


        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name = "messageTag")]
        public string MessageTag { get; set; }
        [DataMember(Name = "requesterName")]
        public string RequesterName { get; set; }
        [DataMember(Name = "requesterId")]
        public int? RequesterId { get; set; }
        [DataMember(Name = "requestedForId")]
        public int? RequestedForId { get; set; }
        [DataMember(Name = "requestedForName")]
        public string RequestedForName { get; set; }
        /// <summary>
        /// CoRequesters and Objects are lists that stay null until assigned, because nothing here
        /// creates them.
        /// </summary>
        [DataMember(Name = "coRequesters")]
        public List<UserBase> CoRequesters { get; set; }
        [DataMember(Name = "solverId")]
        public int? SolverId { get; set; }
        [DataMember(Name = "solverName")]
        public string SolverName { get; set; }
        [DataMember(Name = "solverTeamId")]
        public int? SolverTeamId { get; set; }
        [DataMember(Name = "solverTeamName")]
        public string SolverTeamName { get; set; }
        /// <summary>
        /// ServiceId and ServiceName sit beside the nested Service object, and each may be filled
        /// without the other.
        /// </summary>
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
        [DataMember(Name = "stateId")]
        public int? StateId { get; set; }
        [DataMember(Name = "stateName")]
        public string StateName { get; set; }
        /// <summary>
        /// State carries the full TicketState, including its behavior, while StateId and StateName
        /// are flat values filled separately.
        /// </summary>
        [DataMember(Name = "state")]
        public TicketState State { get; set; }
        /// <summary>
        /// All dates are DateTimeOffset?, so the offset travels with each value and a missing date
        /// stays null.
        /// </summary>
        [DataMember(Name = "createdDate")]
        public DateTimeOffset? CreatedDate { get; set; }
        [DataMember(Name = "resolvedDate")]
        public DateTimeOffset? ResolvedDate { get; set; }
        [DataMember(Name = "closedDate")]
        public DateTimeOffset? ClosedDate { get; set; }
        [DataMember(Name = "initialActId")]
        public int? InitialActId { get; set; }
        [DataMember(Name = "removedDate")]
        public DateTimeOffset? RemovedDate { get; set; }
        [DataMember(Name = "inApproval")]
        public bool? InApproval { get; set; }
        [DataMember(Name = "service")]
        public Service Service { get; set; }
        [DataMember(Name = "requester")]
        public UserBase Requester { get; set; }
        [DataMember(Name = "objects")]
        public List<TicketObjectLink> Objects { get; set; }
        [DataMember(Name = "dueDate")]
        public DateTimeOffset? DueDate { get; set; }
        [DataMember(Name = "deviceNumber")]
        public string DeviceNumber { get; set; }
        [DataMember(Name = "relatedOrganization")]
        public string RelatedOrganization { get; set; }
        [DataMember(Name = "internalTargetDate")]
        public DateTimeOffset? InternalTargetDate { get; set; }
        [DataMember(Name = "internalTarget")]
        public string InternalTarget { get; set; }
        [DataMember(Name = "currentTarget")]
        public string CurrentTarget { get; set; }
        [DataMember(Name = "currentTargetDate")]
        public DateTimeOffset? CurrentTargetDate { get; set; }
        /// <summary>
        /// This is a non-nullable float, and IsSlaPaused below is a plain bool. When unset they
        /// serialize as 0 and false rather than null, unlike the nullable target dates beside them.
        /// </summary>
        [DataMember(Name = "currentTargetRemainingHours")]
        public float CurrentTargetRemainingHours { get; set; }
        [DataMember(Name = "isSlaPaused")]
        public bool IsSlaPaused { get; set; }
        [DataMember(Name = "tagName")]
        public string TagName { get; set; }
        [DataMember(Name = "tagColor")]
        public string TagColor { get; set; }
        [DataMember(Name = "warning")]
        public string Warning { get; set; }
        [DataMember(Name = "warningSeverity")]
        public string WarningSeverity { get; set; }
        [DataMember(Name = "lastActivityDate")]
        public DateTimeOffset? LastActivityDate { get; set; }
        /// <summary>
        /// A double? rather than an integer, so fractional hours such as 1.5 are kept.
        /// </summary>
        [DataMember(Name = "waitingForUserHours")]
        public double? WaitingForUserHours { get; set; }



        /// <summary>
        /// Serialized as _links, not links as in Service, so clients read the two shapes under
        /// different keys.
        /// </summary>
        [DataMember(Name = "_links")]
        public TicketLinks Links
        {
            get
            {
                // Built on each read. For Id 7, SolverId 5 and InitialActId 30, Self is tickets/7,
                // Solver is users/5 and InitialAct is acts/30, while a null SolverId gives a null
                // Solver.
                var links = new TicketLinks
                {
                    Self = new Link($"tickets/{Id}"),
                    Solver = SolverId == null ? null : new Link($"users/{SolverId}"),
                    InitialAct = new Link($"acts/{InitialActId}"),
                };

                return links;
            }
            // Assignments are dropped, so links in an incoming payload never override the computed
            // ones.
            set { }
        }
    }
}
