/*
 * Holds one SLA row: contract number, name, description, notes, operating hours as text, a
 * nullable quality index and two hour targets.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    [DataContract()]
    public class Sla : QueryModelBase
    {
        /// <summary>
        /// On the wire this is Contract (number), and it is held as a string.
        /// </summary>
        [DataMember(Name="Contract_x0020__x0028_number_x0029_")]
        public virtual string ContractNumber { get; set; }
        [DataMember(Name="Description")]
        public virtual string Description { get; set; }
        [DataMember(Name="Name")]
        public virtual string Name { get; set; }
        [DataMember(Name="Notes")]
        public virtual string Notes { get; set; }
        [DataMember(Name="Operating_x0020_hours")]
        public virtual string OperatingHours { get; set; }
        [DataMember(Name="Quality_x0020_index")]
        public virtual System.Nullable<double> QualityIndex { get; set; }
        /// <summary>
        /// Both hour targets are nullable doubles, so null marks a missing target rather than zero.
        /// OperatingHours beside them is a plain string, and nothing here parses it.
        /// </summary>
        [DataMember(Name="Time_x0020_to_x0020_resolve_x0020__x0028_hours_x0020_during_x0020_the_x0020_operating_x0020_hours_x0029_")]
        public virtual System.Nullable<double> TimeToResolveHoursDuringTheOperatingHours { get; set; }
        [DataMember(Name="Time_x0020_until_x0020_the_x0020_first_x0020_response_x0020__x0028_hours_x0020_during_x0020_the_x0020_operating_x0020_hours_x0029_")]
        public virtual System.Nullable<double> TimeUntilTheFirstResponseHoursDuringTheOperatingHours { get; set; }
        [DataMember(Name="AdminUrl")]
        public virtual string AdminUrl { get; set; }
    }
}
