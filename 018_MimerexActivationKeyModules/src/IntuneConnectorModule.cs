/*
 * A module type whose constructor always hands its fixed number to BasicModule.
 */
using System;

namespace Mimerex.ActivationKey.Modules
{
    public class IntuneConnectorModule : BasicModule
    {

        public const int MODULENUMBER = 2675;

        public IntuneConnectorModule() { }
        /// <summary>
        /// Callers supply only the date and the time-limited flag; the number comes from
        /// MODULENUMBER.
        /// </summary>
        public IntuneConnectorModule(DateTime ModuleDate, bool TimeLimited) : base(MODULENUMBER, ModuleDate, TimeLimited) { }

    }
}
