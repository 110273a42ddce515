namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Model aplikací zařízení v Intune
    /// </summary>
    /// <remarks>Typ je Json z https://graph.microsoft.com/v1.0/deviceManagement/managedDevices/{deviceId}/detectedApps</remarks>
    internal class IntuneApplicationModel
    {
        /// <summary>
        /// Id aplikace
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Jméno aplikace
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// Verze software
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// Počet instalací na škále Mimerex
        /// </summary>
        public int? DeviceCount { get; set; }

        /// <summary>
        /// Výrobce
        /// </summary>
        public string? Publisher { get; set; }

        /// <summary>
        /// Platforma
        /// </summary>
        public string? Platform { get; set; }
    }
}
