/*
 * Lets System.Text.Json serialize types marked with DataContractAttribute by their DataMember
 * markings. The factory accepts such types and builds one generic inner converter per type. That
 * converter writes an object holding only properties that have DataMemberAttribute and lack
 * IgnoreDataMemberAttribute. It reads by handing the reader back to the serializer with this
 * factory removed from the options. Property values are serialized with the caller's options, so
 * nested data-contract objects pass through the factory again.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// Serializuje objekty řízené atributy System.Runtime.Serialization (DataContractAttribute + DataMemberAttribute).
    /// </summary>
    class DataContractJsonConverter : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert.GetCustomAttributes(typeof(DataContractAttribute), inherit: true).Length > 0;
        }

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            // Closes the inner converter over the requested type, so a type Foo yields
            // DataContractJsonConverterInner<Foo>, created through its parameterless constructor.
            Type converterType = typeof(DataContractJsonConverterInner<>).MakeGenericType(typeToConvert);
            return (JsonConverter)Activator.CreateInstance(converterType)!;
        }

        private class DataContractJsonConverterInner<T> : JsonConverter<T>
        {
            public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // Reading hands back to the serializer with a copy of the options without this factory,
                // so DataMember names are not honoured on input.
                var innerOptions = new JsonSerializerOptions(options);
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                // Without this removal, the nested Deserialize would pick this factory again for T
                // and loop back into Read.
                for (int i = innerOptions.Converters.Count - 1; i >= 0; i--)
                {
                    if (innerOptions.Converters[i] is DataContractJsonConverter)
                        innerOptions.Converters.RemoveAt(i);
                }
                return JsonSerializer.Deserialize<T>(ref reader, innerOptions);
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();

                // Properties come in whatever order reflection returns them; DataMember Order is
                // not consulted.
                PropertyInfo[] dataMembers = typeof(T)
                    .GetProperties()
                    .Where(p =>
                        p.GetCustomAttributes(typeof(DataMemberAttribute), inherit: true).Length > 0 &&
                        p.GetCustomAttributes(typeof(IgnoreDataMemberAttribute), inherit: true).Length == 0
                    )
                    .ToArray();

                foreach (PropertyInfo dataMemberProp in dataMembers)
                {
                    var dataMemberAttr = (DataMemberAttribute)dataMemberProp
                        .GetCustomAttributes(typeof(DataMemberAttribute), inherit: true)
                        .First();

                    // An empty or missing DataMember Name falls back to the property name, so
                    // [DataMember(Name = "id")] Id writes "id" and a plain [DataMember] Id writes
                    // "Id".
                    string jsonName = !string.IsNullOrEmpty(dataMemberAttr.Name)
                        ? dataMemberAttr.Name
                        : dataMemberProp.Name;

                    object? propValue = dataMemberProp.GetValue(value);

                    // Null values are left out entirely rather than written as JSON null.
                    if (propValue is not null)
                    {
                        writer.WritePropertyName(jsonName);
                        JsonSerializer.Serialize(writer, propValue, options);
                    }
                }

                writer.WriteEndObject();
            }
        }
    }
}
