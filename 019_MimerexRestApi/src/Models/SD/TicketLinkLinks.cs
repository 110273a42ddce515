/*
 * Container for the single ticket link that TicketLink builds on each read.
 */
using Mimerex.RestApi.Models.AM;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class TicketLinkLinks
    {
        [DataMember(Name = "ticket")]
        public Link Ticket { get; set; }
    }
}
