/*
 * Holds work hours, travel hours and travel distance as nullable doubles; ActBase inherits them so
 * each act can carry its costs.
 */
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class Costs
    {
        [DataMember(Name = "workHours")]
        public double? WorkHours { get; set; }

        [DataMember(Name = "travelHours")]
        public double? TravelHours { get; set; }

        [DataMember(Name = "travelKm")]
        public double? TravelKm { get; set; }
    }
}
