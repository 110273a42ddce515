namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// A value offered for an asset property (id 0 where the value is free text).
    /// </summary>
    [DataContract]
    public class ObjectPropertySuggestion
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
