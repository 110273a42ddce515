namespace Mimerex.Service.Models.AM.Detection
{
    /// <summary>
    /// Data, které lze na počítači změnit ručně
    /// </summary>
    /// <remarks>
    /// Scan (= detekce)
    /// </remarks>
    internal class ExtraDetectionModel
    {
        /// <summary>
        /// Počítač
        /// </summary>
        public int ComputerId { get; set; }

        /// <summary>
        /// Osoba
        /// </summary>
        public int PersonId { get; set; }

        /// <summary>
        /// Metoda této detekce
        /// </summary>
        public int DetectMethodId { get; set; }

        /// <summary>
        /// Rozšířeno detekce
        /// </summary>
        public bool FullSwDet { get; set; }

        /// <summary>
        /// Detekce připojených pevných disků
        /// </summary>
        public string? SwInclude { get; set; }

        /// <summary>
        /// Vyňaté pevné disky
        /// </summary>
        public string? SwExclude { get; set; }

        /// <summary>
        /// Typ detekce
        /// </summary>
        public int DetectPeriod { get; set; }
    }
}
