/*
 * Defines a module type whose full constructor always hands its fixed number, plus the given date
 * and flag, to BasicModule.
 */
using System;

namespace Mimerex.ActivationKey.Modules
{
    public class EndpointManagerConnectorModule : BasicModule
    {
        public const int MODULENUMBER = 2675;

        /// <summary>
        /// Passes no module number to the base, so base state stays as BasicModule's parameterless
        /// constructor sets it.
        /// </summary>
        public EndpointManagerConnectorModule()
        {
        }

        public EndpointManagerConnectorModule(DateTime ModuleDate, bool TimeLimited) : base(MODULENUMBER, ModuleDate, TimeLimited)
        {
        }
    }
}
