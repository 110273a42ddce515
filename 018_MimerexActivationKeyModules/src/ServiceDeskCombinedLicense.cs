using System;

namespace Mimerex.ActivationKey.Modules
{
    public class ServiceDeskCombinedLicense : LicenseModule
    {
        /// <summary>
        /// Fixed number that identifies this module inside an activation key.
        /// </summary>
        public const int MODULENUMBER = 428;

        public ServiceDeskCombinedLicense()
        {
        }

        public ServiceDeskCombinedLicense(DateTime ModuleDate, bool TimeLimited) : base(MODULENUMBER, ModuleDate, TimeLimited)
        {
        }

        /// <summary>
        /// Users the key allows; no key is read here, so none.
        /// </summary>
        public int GetUserCount()
        {
            return 0;
        }

        /// <summary>
        /// Solvers the key allows; no key is read here, so none.
        /// </summary>
        public int GetSolverCount()
        {
            return 0;
        }
    }
}
