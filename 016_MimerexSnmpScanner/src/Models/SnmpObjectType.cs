using System.Runtime.Serialization;

namespace Mimerex.Snmp.Scanner.Models
{
    /// <summary>
    /// Representation of a SNMP object type.
    /// </summary>
    [DataContract]
    public class SnmpObjectType
    {
        /// <summary>
        /// ID.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Regex for object types.
        /// </summary>
        [DataMember(Name = "regex")]
        public string Regex { get; set; }
        
        /// <summary>
        /// Representation of the Object type.
        /// </summary>
        [DataMember(Name = "objectTypeId")]
        public int ObjectTypeId { get; set; }
    }
}
