namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// Asset management settings (the AssetSettings entity set; no route serves it yet).
    /// </summary>
    [DataContract]
    public class AssetSettings
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
    }
}
