using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using static Mimerex.RestApi.Models.Common.Column;

namespace Mimerex.RestApi.Models.Common
{
    /// <summary>
    /// database reader column class
    /// </summary>
    [DataContract]
    public class Column : ColumnBase
    {
        /// <summary>
        /// Database column name.
        /// </summary>
        [DataMember(Name = "dbName")]
        public string DbName { get; set; }

        /// <summary>
        /// Database table name.
        /// </summary>
        [DataMember(Name = "dbTable")]
        public string DbTable { get; set; }

        /// <summary>
        /// Column description.
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Column type. (column's data type).
        /// </summary>
        [DataMember(Name = "type")]
        public TypeEnum? Type { get; set; }

        /// <summary>
        /// Column max length of value.
        /// </summary>
        [DataMember(Name = "maxLength")]
        public int? MaxLength { get; set; }

        /// <summary>
        /// Column has values (multi choice in database reader - sent during listing of filter definition).
        /// </summary>
        [DataMember(Name = "hasValueList")]
        public bool? HasValueList { get; set; }

        /// <summary>
        /// columns' types definitions
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum TypeEnum
        {
            /// <summary>
            /// Numbering starts at 1, so default(TypeEnum), which is 0, is not a named member.
            /// Members after this one take 2 to 7 in declaration order, so reordering or inserting
            /// changes stored numeric values.
            /// </summary>
            [EnumMember(Value = "int")]
            @int = 1,
            /// <summary>
            /// EnumMember values equal the identifiers (without @), so DataContract and string-enum
            /// JSON output give the same text. Keep them identical when adding members.
            /// </summary>
            [EnumMember(Value = "nvarchar")]
            nvarchar,
            [EnumMember(Value = "datetime")]
            datetime,
            [EnumMember(Value = "bit")]
            bit,
            [EnumMember(Value = "float")]
            @float,
            [EnumMember(Value = "date")]
            date,
            /// <summary>
            /// user is a custom type name, not a SQL type like the others. Clients must handle it
            /// as a distinct kind.
            /// </summary>
            [EnumMember(Value = "user")]
            user,
        }
    }
}
