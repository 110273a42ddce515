/*
 * Approval input for a ticket: an HTML comment and a list of attachments, the list being null
 * unless the caller sets it.
 */
using Mimerex.RestApi.Models.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class TicketApproval
    {

        [DataMember(Name = "commentHtml")]
        public string CommentHtml { get; set; }


        [DataMember(Name = "attachments")]
        public List<Attachment> Attachments { get; set; }
    }
}
