/*
 * Holds a new ticket request and the custom column values sent with it. CustomItemWrapper keeps
 * those values as a name-to-value dictionary. Its converter reads and writes them as a flat JSON
 * object, and its parameterized constructor builds one from a key-value sequence. ToColumnValues
 * checks each entry against the custom table and turns it into a typed ColumnValue, with
 * ExtractString first reducing the raw value to text.
 */
using System.Runtime.Serialization;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.AM;
using Newtonsoft.Json;
using Mimerex.API.Common.Model;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Infrastructure.Helpers;
using Attachment = Mimerex.RestApi.Models.Common.Attachment;
using ColumnValue = Mimerex.API.Common.Model.ColumnValue;

namespace Mimerex.RestApi.Models.SD
{
    [DataContract]
    public class CreateTicket : PriorityImpactUrgencyFields
    {
        [DataMember(Name = "attachments")]
        public List<Attachment>? Attachments { get; set; }

        [DataMember(Name = "requester")]
        public UserBase? Requester { get; set; }

        [DataMember(Name = "requestedForPersonId")]
        public int? RequestedForPersonId { get; set; }

        [DataMember(Name = "serviceId")]
        public int ServiceId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "descriptionHtml")]
        public string DescriptionHtml { get; set; }

        [DataMember(Name = "slaId")]
        public int? SlaId { get; set; }

        [DataMember(Name = "customItems")]
        public CustomItemWrapper? CustomItems { get; set; }

        [DataMember(Name = "objects")]
        public List<int>? Objects { get; set; }

        [DataMember(Name = "messageId")]
        public string? MessageId { get; set; }

        [DataMember(Name = "deviceNumber")]
        public string? DeviceNumber { get; set; }
        [DataMember(Name = "relatedOrganization")]
        public string? RelatedOrganization { get; set; }

        [DataMember(Name = "ignoreRequiredItems")]
        public bool IgnoreRequiredItems { get; set; }

        /// <summary>
        /// Has no DataMember, so data-contract serialization leaves it out.
        /// </summary>
        public IDictionary<string, object>? AdditionalProperties { get; set; }
    }

    [DataContract]
    [JsonConverter(typeof(CustomItemWrapperJsonConverter))]
    public partial class CustomItemWrapper
    {
        /// <summary>
        /// Starts as an empty dictionary so the constructor can Add to it; ReadJson replaces it
        /// with the dictionary it reads.
        /// </summary>
        [DataMember]
        public IDictionary<string, object>? CustomItems { get; set; } = new Dictionary<string, object>();

        public CustomItemWrapper(IEnumerable<KeyValuePair<string, object>> customItems
            , TimeZoneInfo userTimeZone, List<string> skipProperties, string custTableName, IReadOnlyDictionary<string, string> customSchema)
        {
            // Adds to the caller's own list, so Separator is skipped here and remains in that list
            // afterwards.
            skipProperties.Add("Separator");
            foreach (var i in customItems)
            {
                var key = i.Key;
                // Any key containing the table name has every "name." occurrence removed, so with
                // table tCust the key "tCust.Color" becomes "Color". If two keys map to the same
                // name, Add throws ArgumentException.
                if (i.Key.Contains(custTableName))
                {
                    key = i.Key.Replace(custTableName + ".", "");
                }
                CustomItems.Add(key, i.Value);
            }
            // Filtering runs after prefix removal, so skipProperties must hold the stripped names.
            // Null values are dropped here, before the rest is passed to ToCustomItems with the
            // user's time zone and schema.
            CustomItems = CustomItems.Where(i => i.Value != null && !skipProperties.Contains(i.Key)).ToCustomItems(userTimeZone, customSchema);
        }

        public CustomItemWrapper()
        {

        }

        /// <summary>
        /// Loads every column of the table for the locale and filter on each call, then compares
        /// names ordinally and case-sensitively, so "color" does not match "Color".
        /// </summary>
        private bool ContainsCustomColumnName(IColumnRepository columnRepository, string custTableName, string columnName, int localeId, bool integrationFilter)
        {
            var customColumns = columnRepository.GetAll(localeId, custTableName, integrationFilter);
            return customColumns.Any(item => item.sColumn != null && item.sColumn.Equals(columnName));
        }

        public IEnumerable<ColumnValue> ToColumnValues(IColumnRepository columnRepository, string custTableName, int localeId, bool integrationFilter = true)
        {
            List<ColumnValue> ret = new List<ColumnValue>();

            var columnSchema = CustomItemHelper.GetColumnTypeMap(columnRepository, custTableName, localeId, integrationFilter);

            // Each key is checked before conversion, which loads the column list once per item. An
            // unknown key throws BadRequestException, and no partial list is returned.
            foreach (var item in CustomItems)
            {
                if (!ContainsCustomColumnName(columnRepository, custTableName, item.Key, localeId, integrationFilter))
                {
                    throw new Exceptions.BadRequestException("Unknown column db type of " + item.Key);
                }
                object val = CustomItemHelper.FromString(ExtractString(item.Value), item.Key, columnSchema);

                // A value that FromString returns as a string is tagged String; anything else is
                // tagged Other.
                ret.Add(new ColumnValue
                {
                    ColumnName = item.Key,
                    Value = val,
                    DataType = val is string ? API.Common.Database.ValueDataType.String : API.Common.Database.ValueDataType.Other
                });
            }
            return ret;
        }

        /// <summary>
        /// The text of a custom item as a client sends it: a plain value, or an object holding
        /// "value" (the shape of CustomItem); dates and numbers in the invariant culture.
        /// </summary>
        private static string ExtractString(object value)
        {
            // DateTime and DateTimeOffset are matched before IFormattable, which they also
            // implement, so they get the round-trip "o" format instead of the general one.
            switch (value)
            {
                case null:
                    return null;
                case CustomItem item:
                    return item.Value;
                case Newtonsoft.Json.Linq.JObject obj:
                    return obj.GetValue("value", StringComparison.OrdinalIgnoreCase)?.ToString();
                // Unwraps the primitive and recurses, so a JValue holding a double reaches the
                // invariant-culture branch: 1.5 gives "1.5" even where the current culture would
                // write "1,5".
                case Newtonsoft.Json.Linq.JValue jValue:
                    return ExtractString(jValue.Value);
                case DateTime dateTime:
                    return dateTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }

    public class CustomItemWrapperJsonConverter : JsonConverter<CustomItemWrapper>
    {
        public override CustomItemWrapper? ReadJson(JsonReader reader, Type objectType,
            CustomItemWrapper? existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            // A JSON null deserializes to a null dictionary, which leaves the wrapper holding its
            // empty dictionary instead of returning null; existingValue is ignored.
            var wrapper = new CustomItemWrapper();
            var dict = serializer.Deserialize<IDictionary<string, object>>(reader);

            if (dict != null)
            {
                wrapper.CustomItems = dict;
            }

            return wrapper;
        }

        public override void WriteJson(JsonWriter writer, CustomItemWrapper? value, JsonSerializer serializer)
        {
            // A null wrapper or dictionary is written as JSON null. Otherwise the dictionary is
            // written as a flat object, the same shape ReadJson accepts.
            if (value?.CustomItems == null)
            {
                writer.WriteNull();
                return;
            }

            serializer.Serialize(writer, value.CustomItems);
        }
    }
}
