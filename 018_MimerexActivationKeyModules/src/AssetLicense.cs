using System;

namespace Mimerex.ActivationKey.Modules
{
    public class AssetLicense : LicenseModule
    {
        /// <summary>
        /// Fixed number that identifies this module inside an activation key.
        /// </summary>
        public const int MODULENUMBER = 1253;

        public AssetLicense()
        {
        }

        public AssetLicense(DateTime ModuleDate, bool TimeLimited) : base(MODULENUMBER, ModuleDate, TimeLimited)
        {
        }

        /// <summary>
        /// Computers the key allows; no key is read here, so none.
        /// </summary>
        public int GetComputerCount()
        {
            return 0;
        }

        /// <summary>
        /// Objects other than computers the key allows; no key is read here, so none.
        /// </summary>
        public int GetOtherObjectCount()
        {
            return 0;
        }
    }
}
