/*
 * Refers to another ticket by id with a type string and adds a computed link to it.
 */
using System;
using System.Runtime.Serialization;
using Mimerex.Rest.Api.Models.AM;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class TicketLink
    {
        #region Properties

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "ticketId")]
        public int TicketId { get; set; }

        /// <summary>
        /// Rebuilt from TicketId on every read, and the setter ignores incoming values. Example:
        /// TicketId 15 gives ticket "tickets/15". Without a TicketId the default 0 gives
        /// "tickets/0".
        /// </summary>
        [DataMember(Name = "_links")]
        public TicketLinkLinks Links
        {
            get
            {
                return new TicketLinkLinks()
                {
                    Ticket = new Link(String.Format("tickets/{0}", TicketId)),
                };
            }
            set { }
        }

        #endregion
    }
}
