/*
 * Answers license questions by reading one ActivationKey object obtained through CacheUtil, whose
 * factory loads it from the activation key repository. Every public member goes through the
 * private ActivationKey property. The enum overload and the two named checks all funnel into the
 * integer overload, which asks the key's CheckModuleValidity.
 */
using Mimerex.ActivationKey;
using Mimerex.ActivationKey.Modules;
using Mimerex.API.Common.Repository;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.API.Common.Service.Implementation
{
    internal class ActivationKeyService : ServiceBase, IActivationKeyService
    {
        private readonly IDbContext dbContext;
        private readonly IActivationKeyRepository activationKeyRepository;

        public ActivationKeyService(IDbContext dbContext, IActivationKeyRepository activationKeyRepository)
        {
            this.dbContext = dbContext;
            this.activationKeyRepository = activationKeyRepository;
        }

        public bool IsModuleActivated(ModuleId module)
        {
            // The enum value is cast to its underlying integer so that both overloads share one
            // check.
            return IsModuleActivated((int)module);
        }

        public bool IsModuleActivated(int moduleNumber)
        {           
            return ActivationKey.CheckModuleValidity(moduleNumber);
        }

        public bool IsSDAdvancedWorkflowActivated()
        {
            return IsModuleActivated(2890);
        }

        public bool IsAmActivated()
        {
            return IsModuleActivated(1253);
        }

        /// <summary>
        /// Fetched through CacheUtil under the key "ActivationKey" with a ten-minute span and the
        /// LocalOnly flag; the repository Get call is only passed in as the factory argument.
        /// </summary>
        private Mimerex.ActivationKey.ActivationKey ActivationKey => CacheUtil.GetOrCreateCachedItem(
            "ActivationKey",
            () => activationKeyRepository.Get(),
            TimeSpan.FromMinutes(10),
            CacheUtil.SpecialCacheFlags.LocalOnly);

        public bool IsKeyLoaded()
        {
            return ActivationKey.isKeyLoaded();
        }
        public string OrganizationName { get { return ActivationKey.Organization; } }

        public LicenseModule GetModule(int moduleNumber)
        {
            return ActivationKey.GetModule(moduleNumber);
        }
    }
}
