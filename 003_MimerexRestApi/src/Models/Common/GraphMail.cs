/*
 * Pairs a mail's internet message id, which is the key and is exposed on the wire as "id", with
 * its sender and recipients.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Graph;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.Common
{
    [DataContract]
    public class GraphMail
    {
        [Key]
        [DataMember(Name = "id")]
        public string InternetMessageId { get; set; }

        [DataMember(Name = "graphMailRecipients")]
        public GraphMailRecipients GraphMailRecipients { get; set; }
    }
}
