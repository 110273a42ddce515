/*
 * An SLA offered for a service, with its name, description and whether it is that service's
 * default; the ids are non-nullable ints.
 */
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class SlaForService
	{
		[DataMember(Name = "id")]
		public int Id { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "description")]
		public string Description { get; set; }

		[DataMember(Name = "isDefault")]
		public bool IsDefault { get; set; }

		[DataMember(Name = "serviceId")]
		public int ServiceId { get; set; }
	}
}
