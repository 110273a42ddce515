/*
 * A property as read from an object: its id, kind code, data type and the object it is inherited
 * from, on top of the base name, value and kind id.
 */
using System.Runtime.Serialization;

namespace Mimerex.Snmp.Scanner.Models
{
    public class ObjectProperty : ObjectPropertyBase
    {
        [DataMember(Name = "id")]
        public int? Id { get; set; }

        [IgnoreDataMember]
        public int ObjectId { get; set; }

        /// <summary>
        /// Mirrors KindCode as a nullable int so the kindCode member carries a number; setting it
        /// casts back without checking for a defined enum value.
        /// </summary>
        [DataMember(Name = "kindCode")]
        public int? KindCodeInt { get => (int?)KindCode; set => KindCode = (Kind.KindCode?)value; }
        public Kind.KindCode? KindCode { get; set; }

        [DataMember(Name = "dataType")]
        public string DataType { get; set; }

        [DataMember(Name = "inheritedFromObjectId")]
        public int? InheritedFromObjectId { get; set; }
    }
}
