using System;

namespace Mimerex.ActivationKey.Modules
{
    /// <summary>
    /// One module of an activation key: its fixed number, its date and whether it is time-limited.
    /// </summary>
    public abstract class LicenseModule
    {
        private readonly int moduleNo;

        private readonly DateTime moduleDate;

        private readonly bool timeLimited;

        protected LicenseModule()
        {
        }

        protected LicenseModule(int ModuleNo, DateTime ModuleDate, bool TimeLimited)
        {
            moduleNo = ModuleNo;
            moduleDate = ModuleDate;
            timeLimited = TimeLimited;
        }

        public int GetModuleNo()
        {
            return moduleNo;
        }

        /// <summary>Whether the module is a testing one; SendTelemetryTask sends only for modules that are not.</summary>
        public bool Testing { get; init; }

        public DateTime GetModuleDate()
        {
            return moduleDate;
        }

        public bool GetTimeLimited()
        {
            return timeLimited;
        }

        /// <summary>
        /// The module date of a time-limited module; null for a module that does not expire.
        /// </summary>
        public DateTime? GetExpirationDate()
        {
            return timeLimited ? moduleDate : null;
        }
    }
}
