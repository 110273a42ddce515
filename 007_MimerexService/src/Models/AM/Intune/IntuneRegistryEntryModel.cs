namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Záznam z registru Windows pro instalace/odinstalace SW z registru
    /// </summary>
    internal class IntuneRegistryEntryModel
    {
        /// <summary>
        /// Název aplikace
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Verze software
        /// </summary>
        public string Version { get; set; } = "";

        /// <summary>
        /// Výrobce
        /// </summary>
        public string Publisher { get; set; } = "";

        /// <summary>
        /// Cesta k registru
        /// </summary>
        public string Path { get; set; } = "";
    }
}
