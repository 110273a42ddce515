using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.AM
{
	[DataContract]
	public class UpdateProperties
	{
		/// <summary>
		/// The list sits under "value" so the body has the shape {"value": [ { "name", "value" }
		/// ]}.
		/// </summary>
		[DataMember(Name = "value")]
		public IEnumerable<UpdateProperty> Value { get; set; }
	}

	[DataContract]
	public class UpdateProperty
	{
		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "value")]
		public string Value { get; set; }
	}
}
