/*
 * Describes one software product found on a computer, with its licence and installation details,
 * as a JSON data contract without logic.
 */
namespace Mimerex.RestApi.Models.AM
{
    /// <summary>
    /// A product installed on a computer (ObjectSoftwareRepository's columns).
    /// </summary>
    [DataContract]
    public class InstalledSoftware
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "vendor")]
        public string Vendor { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "license")]
        public string License { get; set; }

        /// <summary>
        /// A plain bool, so it is always written, as false when no licence is assigned.
        /// </summary>
        [DataMember(Name = "licenseAssigned")]
        public bool LicenseAssigned { get; set; }

        /// <summary>
        /// Null when no install date is known; as a DateTimeOffset it keeps the source's offset on
        /// the wire.
        /// </summary>
        [DataMember(Name = "installed")]
        public DateTimeOffset? Installed { get; set; }

        [DataMember(Name = "installedBy")]
        public string InstalledBy { get; set; }
    }
}
