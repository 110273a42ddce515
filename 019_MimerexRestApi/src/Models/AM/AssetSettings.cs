namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// Asset management settings (the AssetSettings entity set).
    /// </summary>
    [DataContract]
    public class AssetSettings
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Computers are named with their domain (the setting
        /// AssetManagement.NewComputer.SiteNameWithDomain).
        /// </summary>
        [DataMember(Name = "createComputersWithDomainName")]
        public bool CreateComputersWithDomainName { get; set; }
    }
}
