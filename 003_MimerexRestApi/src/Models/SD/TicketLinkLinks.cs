/*
 * Holds the single link that TicketLink builds to its target ticket.
 */
using Mimerex.Rest.Api.Models.AM;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class TicketLinkLinks
    {
        #region Properties

        [DataMember(Name = "ticket")]
        public Link Ticket { get; set; }

        #endregion
    }
}
