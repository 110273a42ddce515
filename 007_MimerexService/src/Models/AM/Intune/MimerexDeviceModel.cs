namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Model pro info data zařízení amu_intune_devices
    /// https://learn.microsoft.com/en-us/graph/api/resources/intune-devices-manageddevice?view=graph-rest-beta#properties
    /// </summary>
    internal class MimerexDeviceModel
    {
        /// <summary>
        /// NODE Id
        /// </summary>
        public int intNodeId { get; set; }

        /// <summary>
        /// ID zařízení
        /// </summary>
        public string? IntuneDeviceId { get; set; }

        /// <summary>
        /// UPN uzivatele
        /// </summary>
        public string? UserPrincipalName { get; set; }

        /// <summary>
        /// Třída které odpovídá platforme
        /// </summary>
        public int? lintClassId { get; set; }

        /// <summary>
        /// Posledni synchronizace s intune - compliance
        /// </summary>
        public DateTime? IntuneLastCheckIn { get; set; }

        /// <summary>
        /// Příznak, že je třeba vyhlásit alert při importu
        /// </summary>
        public bool ImportDuplicateAlert { get; set; }
    }
}
