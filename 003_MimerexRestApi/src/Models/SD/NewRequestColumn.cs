/*
 * A column for a new-request form that adds required and system flags and a sort order to Column;
 * all three are non-nullable, so absent values bind as false and 0.
 */
using Mimerex.Rest.Api.Models.Common;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class NewRequestColumn : Column
	{
		[DataMember(Name = "isRequired")]
		public bool IsRequired { get; set; }

		[DataMember(Name = "isSystem")]
		public bool IsSystem { get; set; }

		[DataMember(Name = "order")]
		public int Order { get; set; }
	}
}
