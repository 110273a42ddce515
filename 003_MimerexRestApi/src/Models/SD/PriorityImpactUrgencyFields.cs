/*
 * Base class giving priority, impact and urgency as nullable enums that Newtonsoft writes and
 * reads as lower-case strings taken from their EnumMember values.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class PriorityImpactUrgencyFields
	{
		[DataMember(Name = "priority")]
		public PriorityEnum? Priority { get; set; }

		[DataMember(Name = "impact")]
		public ImpactEnum? Impact { get; set; }

		[DataMember(Name = "urgency")]
		public UrgencyEnum? Urgency { get; set; }

		/// <summary>
		/// Fully qualified because System.Text.Json.Serialization is also imported and has its own
		/// JsonConverter attribute; StringEnumConverter uses EnumMember, so High goes out as
		/// "high".
		/// </summary>
		[Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
		public enum PriorityEnum
		{
			/// <summary>
			/// Numbering starts at 1, so 0 has no member: priority spans 1 to 5, impact and urgency
			/// 1 to 3, and null means not set.
			/// </summary>
			[EnumMember(Value = "planning")]
			Planning = 1,

			[EnumMember(Value = "low")]
			Low = 2,

			[EnumMember(Value = "medium")]
			Medium = 3,

			[EnumMember(Value = "high")]
			High = 4,

			[EnumMember(Value = "critical")]
			Critical = 5,
		}

		[Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
		public enum ImpactEnum
		{
			[EnumMember(Value = "low")]
			Low = 1,

			[EnumMember(Value = "medium")]
			Medium = 2,

			[EnumMember(Value = "high")]
			High = 3,
		}

		[Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
		public enum UrgencyEnum
		{
			[EnumMember(Value = "low")]
			Low = 1,

			[EnumMember(Value = "medium")]
			Medium = 2,

			[EnumMember(Value = "high")]
			High = 3,
		}
	}
}
