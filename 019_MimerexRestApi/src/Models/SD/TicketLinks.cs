/*
 * Navigation links of a ticket under self, solver and initialAct. Ticket builds a new instance on
 * every read and leaves Solver null without a solver id.
 */
using Mimerex.RestApi.Models.AM;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{

    [DataContract]
    public class TicketLinks
    {
        [DataMember(Name = "self")]
        public Link Self { get; set; }


        [DataMember(Name = "solver")]
        public Link Solver { get; set; }


        [DataMember(Name = "initialAct")]
        public Link InitialAct { get; set; }
    }
}
