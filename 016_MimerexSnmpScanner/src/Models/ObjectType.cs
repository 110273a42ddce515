using System.Runtime.Serialization;

namespace Mimerex.Snmp.Scanner.Models
{
    /// <summary>
    /// Type of object.
    /// </summary>
    [DataContract]
    public class ObjectType
    {
        /// <summary>
        /// Type id.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Type name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Value determines whether it is a computer type.
        /// </summary>
        [DataMember(Name = "isComputer")]
        public bool IsComputer { get; set; }

        /// <summary>
        /// The id of the template object that should generated for this object type.
        /// </summary>
        [DataMember(Name = "defaultTemplateObjectId")]
        public int? DefaultTemplateObjectId { get; set; }

        /// <summary>
        /// Id of object types.
        /// </summary>
        public enum TypeId
        {
            /// <summary>
            /// These are fixed ids, not ordinals. Members must not be renumbered, or each name
            /// would identify a different type.
            /// </summary>
            DesktopComputer = 5,
            Printer = 21,
            ActiveNetworkElement = 59,
            UnknownDevice = 60
        }
    }
}
