/*
 * Requests a move to a state given by id or name, with an optional comment, attachments, and
 * separate comments for approvers and requesters. NextTicketState flags when those two comments
 * are required.
 */
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class ChangeState
    {
        [DataMember(Name = "stateId")]
        public int? StateId { get; set; }

        [DataMember(Name = "stateName")]
        public string? StateName { get; set; }

        [DataMember(Name = "commentHtml")]
        public string? CommentHtml { get; set; }

        [DataMember(Name = "attachments")]
        public List<Attachment>? Attachments { get; set; }

        [DataMember(Name = "commentForApprovers")]
        public string? CommentForApprovers { get; set; }

        [DataMember(Name = "commentForRequesters")]
        public string? CommentForRequesters { get; set; }
    }
}
