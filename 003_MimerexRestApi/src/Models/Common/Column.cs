/*
 * Describes a column's metadata: its display name, its database table and column, its data type,
 * its length limit and whether it has a value list. The nested TypeEnum gives the data types
 * stable numbers and lowercase wire strings.
 */
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Mimerex.Rest.Api.Models.Common
{
    [DataContract]
    public class Column
    {
        #region Properties

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "dbName")]
        public string DbName { get; set; }

        [DataMember(Name = "dbTable")]
        public string DbTable { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Null when the type is not sent; otherwise one of the seven TypeEnum members.
        /// </summary>
        [DataMember(Name = "type")]
        public TypeEnum? Type { get; set; }

        [DataMember(Name = "maxLength")]
        public int? MaxLength { get; set; }

        [DataMember(Name = "hasValueList")]
        public bool? HasValueList { get; set; }

        /// <summary>
        /// The @ prefix lets the C# keywords int and float be member names. The EnumMember strings
        /// are what Newtonsoft writes, and the explicit numbers 1–7 are the integer values, so keep
        /// both stable when adding types.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public enum TypeEnum
        {
            [EnumMember(Value = "int")] @int = 1,
            [EnumMember(Value = "nvarchar")] nvarchar = 2,
            [EnumMember(Value = "datetime")] datetime = 3,
            [EnumMember(Value = "bit")] bit = 4,
            [EnumMember(Value = "float")] @float = 5,
            [EnumMember(Value = "date")] date = 6,
            [EnumMember(Value = "user")] user = 7
        }
        #endregion
    }
}
