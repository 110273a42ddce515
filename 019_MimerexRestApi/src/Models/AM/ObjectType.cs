/*
 * Describes one asset class as a JSON data contract: whether it is a computer class, and its
 * default template object.
 */
namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// An asset class (ObjectTypeRepository's columns).
    /// </summary>
    [DataContract]
    public class ObjectType
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "isComputer")]
        public bool IsComputer { get; set; }

        /// <summary>
        /// Null when the class has no default template.
        /// </summary>
        [DataMember(Name = "defaultTemplateObjectId")]
        public int? DefaultTemplateObjectId { get; set; }
    }
}
