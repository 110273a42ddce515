/*
 * Carries a requested due date and an optional HTML message for the requester; both may be null.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class ChangeDueDate
    {
        [DataMember(Name = "dueDate")]
        public DateTimeOffset? DueDate { get; set; }

        [DataMember(Name = "messageForRequesterHtml")]
        public string? MessageForRequesterHtml { get; set; }
    }
}
