namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Sestavení Edice Windows s tím, že v Intune to je v jiné položce
    /// </summary>
    public class HwInformationModel
    {
        /// <summary>
        /// Null when hardware detection did not supply the edition.
        /// </summary>
        public string? OperatingSystemEdition { get; set; }
    }
}
