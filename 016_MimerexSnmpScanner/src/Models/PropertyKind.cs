using System.Runtime.Serialization;

namespace Mimerex.Snmp.Scanner.Models
{
    /// <summary>
    /// Id-only base. CreateObjectRequest and the devices' GetPropertiesWithValue use it when only
    /// the kind id is sent.
    /// </summary>
    [DataContract]
    public class PropertyKindBase
    {
        [DataMember(Name = "id")]
        public int? Id { get; set; }
    }

    /// <summary>
    /// Representing kind of properties.
    /// </summary>
    [DataContract]
    public class PropertyKind : PropertyKindBase
    {
        /// <summary>
        /// Kind name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }
        /// <summary>
        /// Kind code.
        /// </summary>
        [DataMember(Name = "kindCode")]
        public int KindCode { get; set; }
        /// <summary>
        /// Kind data type.
        /// </summary>
        [DataMember(Name = "kindDataTypeId")]
        public int KindDataTypeId { get; set; }
    }
}
