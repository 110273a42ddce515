using System.Text.Json.Serialization;

namespace Mimerex.Snmp.Scanner.Models
{
    /// <summary>
    /// Create object model request.
    /// </summary>
    public class CreateObjectRequest
    {
        /// <summary>
        /// Template object of object.
        /// </summary>
        public int TemplateObjectId { get; set; }

        /// <summary>
        /// Parent object of object.
        /// </summary>
        public int? ParentObjectId { get; set; }

        /// <summary>
        /// Properties that don't need to be generated to the object.
        /// </summary>
        public IEnumerable<PropertyKindBase>? ExcludeGeneratingPropertyKindIds { get; set; }
    }
}
