using System;

namespace Mimerex.ActivationKey.Modules
{
    /// <summary>
    /// A module that carries no more than its number, date and time limit.
    /// </summary>
    public class BasicModule : LicenseModule
    {
        public BasicModule()
        {
        }

        public BasicModule(int ModuleNo, DateTime ModuleDate, bool TimeLimited) : base(ModuleNo, ModuleDate, TimeLimited)
        {
        }
    }
}
