using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.SD
{
	// CustomItem joins 019 from 003 (Models/SD/CustomItem.cs); its CustomItemWrapper there is the
	// older copy of the one in CreateTicket.cs.
	[DataContract]
	public class CustomItem
	{
		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "value")]
		public string Value { get; set; }
	}
}
