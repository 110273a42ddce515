namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// An asset property kind the user may read (PropertyRepository's columns).
    /// </summary>
    [DataContract]
    public class PropertyKind
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "kindCode")]
        public int? KindCode { get; set; }

        [DataMember(Name = "kindDataTypeId")]
        public int? KindDataTypeId { get; set; }
    }
}
