/*
 * Name/value pairs for custom fields, and a wrapper that builds them from key/value pairs and
 * converts them back to column values through CustomItemHelper.
 */
using Mimerex.Rest.Api.Infrastructure.Helpers;
using Mimerex.API.Common.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Mimerex.Rest.Api.Models.SD
{
	[DataContract]
	public class CustomItem
	{
		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "value")]
		public string Value { get; set; }
	}

	[DataContract]
	public class CustomItemWrapper
	{
		[DataMember(Name = "customItems")]
		[JsonExtensionData]
		public IDictionary<string, object> CustomItems { get; set; }

		/// <summary>
		/// Adds "Separator" to the caller's skip list, which the caller sees afterward, then drops
		/// entries with null values or skipped keys before CustomItemHelper converts the rest with
		/// the user's time zone.
		/// </summary>
		public CustomItemWrapper(IEnumerable<KeyValuePair<string, object>> customItems, TimeZoneInfo userTimeZone, List<string> skipProperties)
		{
			skipProperties.Add("Separator");
			CustomItems = CustomItemHelper.ToCustomItems(
				customItems
				.Where((i) => i.Value != null && !skipProperties.Contains(i.Key)),
				userTimeZone
			);
		}

		/// <summary>
		/// Leaves CustomItems null until it is set.
		/// </summary>
		public CustomItemWrapper() { }

		/// <summary>
		/// Lazy: each dictionary value must be a CustomItem or the cast throws during enumeration,
		/// and each string value is parsed back by CustomItemHelper.FromString.
		/// </summary>
		public IEnumerable<ColumnValue> ToColumnValues()
		{
			return CustomItems.Select((v) => new ColumnValue
			{
				ColumnName = v.Key,
				Value = CustomItemHelper.FromString(((CustomItem)v.Value).Value)
			});
		}
	}
}
