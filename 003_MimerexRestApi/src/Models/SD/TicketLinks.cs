/*
 * Holds the links that Ticket computes for itself, its solver and its initial act. The solver link
 * is null when no solver is set.
 */
using Mimerex.Rest.Api.Models.AM;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.Rest.Api.Models.SD
{
    [DataContract]
    public class TicketLinks
    {
        #region Properties
        [DataMember(Name = "self")]
        public Link Self { get; set; }

        [DataMember(Name = "solver")]
        public Link Solver { get; set; }

        [DataMember(Name = "initialAct")]
        public Link InitialAct { get; set; }

        #endregion
    }
}
