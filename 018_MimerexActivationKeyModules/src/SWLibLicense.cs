/*
 * A licence module whose number is always MODULENUMBER, adding nothing to LicenseModule's date and
 * time limit.
 */
using System;

namespace Mimerex.ActivationKey.Modules
{
    public class SWLibLicense : LicenseModule
    {
        public const int MODULENUMBER = 165;

        /// <summary>
        /// Sets nothing, so GetModuleNo returns 0 rather than MODULENUMBER and GetTimeLimited
        /// returns false.
        /// </summary>
        public SWLibLicense()
        {
        }

        public SWLibLicense(DateTime ModuleDate, bool TimeLimited) : base(MODULENUMBER, ModuleDate, TimeLimited)
        {
        }
    }
}
