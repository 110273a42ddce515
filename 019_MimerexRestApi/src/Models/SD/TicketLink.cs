/*
 * A typed reference to a ticket, serialized with a _links member computed from TicketId on each
 * read. For TicketId 15 it yields tickets/15, and incoming _links values are discarded by the
 * empty setter.
 */
using Mimerex.RestApi.Models.AM;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class TicketLink
    {

        [DataMember(Name = "type")]
        public string Type { get; set; }


        [DataMember(Name = "ticketId")]
        public int TicketId { get; set; }


        [DataMember(Name = "_links")]
        public TicketLinkLinks Links
        {
            get
            {
                var links = new TicketLinkLinks 
                { 
                    Ticket = new Link($"tickets/{TicketId}") 
                };

                return links;
            }
            set { }
        }
    }
}
