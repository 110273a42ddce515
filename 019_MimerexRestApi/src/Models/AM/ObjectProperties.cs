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

		/// <summary>
		/// Names the property by its id instead of its (localized) name.
		/// </summary>
		[DataMember(Name = "kindId")]
		public int? KindId { get; set; }

		/// <summary>
		/// A value given by its id in the property's value list (for a user property, the user).
		/// </summary>
		[DataMember(Name = "kindValueBehaviorId")]
		public int? KindValueBehaviorId { get; set; }

		/// <summary>
		/// False saves the value without an entry in the object's log; not given means true.
		/// </summary>
		[DataMember(Name = "logChange")]
		public bool? LogChange { get; set; }
	}
}
