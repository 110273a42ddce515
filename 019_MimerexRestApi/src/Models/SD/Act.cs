/*
 * Describes one act recorded on a ticket as a data-contract model that extends ActBase with
 * attachments, visibility flags, related ids and an operation string. The Links property builds
 * hypermedia paths from Id and TicketId every time it is read. Those two values must therefore be
 * set before the object is serialized.
 */
using Mimerex.RestApi.Models.AM;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class Act : ActBase
    {
        [DataMember(Name = "attachments")]
        public IEnumerable<AttachmentLink> Attachments { get; set; }

        [DataMember(Name = "showToRequester")]
        public bool? ShowToRequester { get; set; }

        [DataMember(Name = "id")]
        public int? Id { get; set; }

        [DataMember(Name = "approvalItemId")]
        public int? ApprovalItemId { get; set; }

        [DataMember(Name = "isShownInCommunication")]
        public bool? IsShownInCommunication { get; set; }

        [DataMember(Name = "changeId")]
        public int? ChangeId { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so a data-contract serializer leaves it out of the payload.
        /// It is still read by Links to build the ticket path.
        /// </summary>
        public int TicketId { get; set; }

        /// <summary>
        /// Held as free text; nothing in this class checks it against OperationEnum.
        /// </summary>
        [DataMember(Name = "operation")]
        public string Operation { get; set; }

        [DataMember(Name = "isRead")]
        public bool? IsRead { get; set; }

        [DataMember(Name = "isInitialAct")]
        public bool? IsInitialAct { get; set; }

        /// <summary>
        /// Numbered 1 to 14 explicitly. The EnumMember values give the wire names under
        /// data-contract serialization.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum OperationEnum
        {
            //Change of status
            [EnumMember(Value = "changeStatus")]
            ChangeStatus = 1,
            //Pass over to the main solver
            [EnumMember(Value = "assignedToSolver")]
            AssignedToSolver = 2,
            //Resolved
            [EnumMember(Value = "resolved")]
            Resolved = 3,
            //Reopen
            [EnumMember(Value = "reopened")]
            Reopened = 4,
            //Due date modification
            [EnumMember(Value = "changeInDueDate")]
            ChangeInDueDate = 5,
            //Due date setting
            [EnumMember(Value = "dueDateSet")]
            DueDateSet = 6,
            //Cancelling Due Date
            [EnumMember(Value = "dueDateCancellation")]
            DueDateCancellation = 7,
            //Change of SLA
            [EnumMember(Value = "slaChanged")]
            SlaChanged = 8,
            //Return to main solver
            [EnumMember(Value = "returnedToTheMainSolver")]
            ReturnedToTheMainSolver = 9,
            //Move to service
            [EnumMember(Value = "movedToService")]
            MovedToService = 10,
            //Closed
            [EnumMember(Value = "closed")]
            Closed = 11,
            //Merge tickets
            [EnumMember(Value = "mergeTickets")]
            MergeTickets = 12,
            //Approving Result
            [EnumMember(Value = "approvingResult")]
            ApprovingResult = 13,
            //Approval Process Initiated
            [EnumMember(Value = "approvalProcessInitiated")]
            ApprovalProcessInitiated = 14,
        }

        [DataMember(Name = "_links")]
        public ActLinks Links
        {
            get
            { 
                ActLinks link = new ActLinks();
                // A null Id yields no self link. For example, Id 5 and TicketId 42 give "acts/5"
                // and "tickets/42".
                link.Self = Id.HasValue ? new($"acts/{Id}") : null;
                // TicketId is not nullable, so an unset value still produces "tickets/0".
                link.Ticket = new($"tickets/{TicketId}");

                return link;
            }
            // Assigned values are discarded; every read rebuilds the links from Id and TicketId.
            set
            {
            }
        }
    }
}
