namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Model pro statistiky importu z Intune
    /// </summary>
    internal class IntuneStatsModel
    {
        /// <summary>
        /// Počet objektů nově vytvořených
        /// </summary>
        public int IntuneCreatedCount { get; set; }

        /// <summary>
        /// Počet aktualizovaných
        /// </summary>
        public int IntuneUpdatedCount { get; set; }

        /// <summary>
        /// Počet aktualizovaných wap enrollment
        /// </summary>
        public int WapCreatedCount { get; set; }

        /// <summary>
        /// Počet skenů storjech
        /// </summary>
        public int SwScansCreatedCount { get; set; }

        /// <summary>
        /// Počet zařízení označených jako nenalezených v Intune
        /// </summary>
        public int MarkedNotFoundAmDevices { get; set; }

        /// <summary>
        /// Indikace, že se nic nezměnilo
        /// </summary>
        public bool NothingChanged
        {
            get
            {
                // True only when all five counters are zero. A new counter must also be added
                // here, or its changes alone would be reported as nothing changed.
                return IntuneCreatedCount == 0 &&
                    IntuneUpdatedCount == 0 &&
                    WapCreatedCount == 0 &&
                    SwScansCreatedCount == 0 &&
                    MarkedNotFoundAmDevices == 0;
            }
        }
    }
}
