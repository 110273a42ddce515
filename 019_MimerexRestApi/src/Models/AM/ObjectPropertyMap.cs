namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// An object's properties by name ($expand=propertyMap).
    /// </summary>
    [DataContract]
    public class ObjectPropertyMap
    {
        [DataMember(Name = "properties")]
        public Dictionary<string, object> Properties { get; set; }
    }
}
