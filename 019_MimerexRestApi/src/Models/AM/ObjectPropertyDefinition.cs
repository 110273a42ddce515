/*
 * Describes how one asset property is defined, as a JSON data contract: its name, whether values
 * come from a list, its value kind, code, scope and column.
 */
namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// The definition of an asset property (ObjectPropertyDefinitionRepository's columns).
    /// </summary>
    [DataContract]
    public class ObjectPropertyDefinition
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "isSelectionOnly")]
        public bool IsSelectionOnly { get; set; }

        [DataMember(Name = "hasValueList")]
        public bool HasValueList { get; set; }

        /// <summary>
        /// A null ValueKindId or Code is written as JSON null, because EmitDefaultValue keeps its
        /// default here.
        /// </summary>
        [DataMember(Name = "valueKindId")]
        public int? ValueKindId { get; set; }

        [DataMember(Name = "code")]
        public int? Code { get; set; }

        [DataMember(Name = "hasGlobalScope")]
        public bool HasGlobalScope { get; set; }

        [DataMember(Name = "columnName")]
        public string ColumnName { get; set; }
    }
}
