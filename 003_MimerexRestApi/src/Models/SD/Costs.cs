/*
 * Work hours, travel hours and travel distance in km, each a nullable double, so an absent value
 * binds as null.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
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
