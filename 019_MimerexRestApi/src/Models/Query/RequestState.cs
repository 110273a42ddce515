/*
 * Holds one row describing a request state. It carries a name, flags for approving and SLA
 * pausing, two integer status fields, the state's place in the solving order and the process it
 * belongs to.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class RequestState : QueryModelBase
    {
        [DataMember(Name="Approving")]
        public virtual bool Approving { get; set; }
        [DataMember(Name="Description_x0020_for_x0020_the_x0020_requester")]
        public virtual string DescriptionForTheRequester { get; set; }
        [DataMember(Name="Exceptional_x0020_status")]
        public virtual int ExceptionalStatus { get; set; }
        [DataMember(Name="Emergency_x0020_status")]
        public virtual int EmergencyStatus { get; set; }
        [DataMember(Name="Name")]
        public virtual string Name { get; set; }
        /// <summary>
        /// This is a plain int, so an absent order reads as 0, and the class itself does not sort
        /// by it.
        /// </summary>
        [DataMember(Name="Order_x0020_in_x0020_solving_x0020_process")]
        public virtual int OrderInSolvingProcess { get; set; }
        [DataMember(Name="ProcessId")]
        public virtual System.Nullable<int> ProcessId { get; set; }
        [DataMember(Name="SLA_x0020_paused")]
        public virtual bool SLAPaused { get; set; }
        [DataMember(Name="AdminUrl")]
        public virtual string AdminUrl { get; set; }
    }
}
