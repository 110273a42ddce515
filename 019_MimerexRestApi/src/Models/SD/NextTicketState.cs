/*
 * Extends TicketState with the columns that must be filled and whether comments for approvers or
 * requesters are required, matching the comment fields that ChangeState sends.
 */
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Models.SD
{
    public class NextTicketState : TicketState
    {
        [DataMember(Name = "requiredColumns")]
        public IEnumerable<Column> RequiredColumns { get; set; }

        [DataMember(Name = "isCommentForApproversRequired")]
        public bool IsCommentForApproversRequired { get; set; }

        [DataMember(Name = "isCommentForRequestersRequired")]
        public bool IsCommentForRequestersRequired { get; set; }
    }
}
