using System;

namespace Mimerex.ActivationKey.Modules
{
    public class ServiceDeskLicense : LicenseModule
    {
        /// <summary>
        /// Fixed number that identifies this module inside an activation key.
        /// </summary>
        public const int MODULENUMBER = 1443;

        /// <summary>
        /// What the object count of the licence counts. The names are those the callers use.
        /// </summary>
        public enum SDActivationTypes
        {
            None = 0,
            Requesters,
            RequestersSubscription,
            Solvers,
            SolversSubscription,
            ByUsers,
            BySolvers,
            CombinedActUsers,
            CombinedActSolves,
            SDActivationTypeRequester,
            SDActivationTypeCombinedRequester,
            SDActivationTypeSolver,
            SDActivationTypeCombined,
            USERS_WITH_SOLVERS,
            COMPUTERS_WITH_SOLVERS_AND_USERS,
            SOLVERS,
            COMPUTERS_WITH_SOLVERS,
            FTE,
            FTE_Empl,
            Solver,
            Solver_Empl
        }

        public ServiceDeskLicense()
        {
        }

        public ServiceDeskLicense(DateTime ModuleDate, bool TimeLimited) : base(MODULENUMBER, ModuleDate, TimeLimited)
        {
        }

        /// <summary>
        /// No key is read here, so the licence counts nothing.
        /// </summary>
        public SDActivationTypes GetActivationType()
        {
            return SDActivationTypes.None;
        }

        /// <summary>
        /// Users or solvers the key allows, as GetActivationType says; no key is read here, so none.
        /// </summary>
        public int GetObjectCount()
        {
            return 0;
        }
    }
}
