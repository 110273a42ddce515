/*
 * Holds one property value as text in Value, which is serialized along with KindBehaviorId; the
 * typed properties convert to and from that text.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    public class PropertyValueXmlModel
    {
        /// <summary>
        /// Not serialized to XML, so after deserialization it is null and parsing falls back to the
        /// EnglishUnitedStates locale.
        /// </summary>
        [XmlIgnore]
        public int? LocaleId { get; set; }

        [XmlIgnore, JsonIgnore]
        public string StringValue
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }

        [XmlIgnore, JsonIgnore]
        public int? IntValue
        {
            get
            {
                // A null Value gives null; any other text goes through int.Parse with the current
                // culture.
                return Value == null ? null : (int?)int.Parse(Value);
            }
            set
            {
                Value = value.HasValue ? value.ToString() : null;
            }
        }

        [XmlIgnore, JsonIgnore]
        public DateTime? DateValue
        {
            get
            {
                if (Value == null)
                    return null;

                // Parses with LocaleId's culture: under a day-first culture, 03/04 reads as 3
                // April. The setter formats with the current culture instead.
                CultureInfo loc = new CultureInfo(LocaleId ?? (int)MimerexLocaleId.EnglishUnitedStates);

                return DateTime.Parse(Value, loc);
            }
            set
            {
                Value = value.HasValue ? value.ToString() : null;
            }
        }

        [XmlIgnore, JsonIgnore]
        public double? FloatValue
        {
            get
            {
                // Null or empty text gives null; under a comma-decimal culture, "1,5" parses as
                // 1.5.
                if (string.IsNullOrEmpty(Value))
                    return null;

                CultureInfo loc = new CultureInfo(LocaleId ?? (int)MimerexLocaleId.EnglishUnitedStates);

                return double.Parse(Value, loc);
            }
            set
            {
                Value = value.HasValue ? value.ToString() : null;
            }
        }

        [XmlElement]
        public string Value { get; set; }

        [XmlElement]
        public int? KindBehaviorId { get; set; }
    }
}
