/*
 * Answers module-licensing questions by reading one activation key object, loaded through the
 * repository and held in a local cache for one minute. Every activation check, including the
 * fixed-number shortcuts, goes through the numeric IsModuleActivated. The organization, load-state
 * and module lookups read the same cached key.
 */
namespace Mimerex.API.Common.Service
{
    using System;
    using Mimerex.Context.DB;

    using ActivationKey;
    using ActivationKey.Modules;
    using Mimerex.API.Common.Repository.Interfaces;
    using Mimerex.API.Common.Service.Interfaces;

    using Global;

    using Setting;

    using Utils;

    internal class ActivationKeyService : ServiceBase, IActivationKeyService
    {
        private readonly IDbContext dbContext;

        private readonly IActivationKeyRepository activationKeyRepository;

        public ActivationKeyService(IDbContext dbContext, IActivationKeyRepository activationKeyRepository)
        {
            this.dbContext = dbContext;
            this.activationKeyRepository = activationKeyRepository;
        }

        public bool IsModuleActivated(ModuleInfo.ModuleId module)
        {
            // Casts the enum to its integer value and uses the numeric overload.
            return this.IsModuleActivated((int)module);
        }

        public bool IsModuleActivated(int moduleNumber)
        {
            return this.ActivationKey.CheckModuleValidity(moduleNumber);
        }

        public bool IsSDAdvancedWorkflowActivated()
        {
            return this.IsModuleActivated(2890);
        }

        public bool IsAmActivated()
        {
            return this.IsModuleActivated(1253);
        }

        public bool IsSdActivated()
        {
            // The non-short-circuiting | evaluates both module checks; the result is true when
            // either module is valid.
            return this.IsModuleActivated(1443)
                | this.IsModuleActivated(428);
        }

        /// <summary>
        /// Passes the repository's Get method as the factory, with a one-minute lifetime, under the
        /// name ActivationKey and flagged LocalOnly; every member reads the key through this
        /// property.
        /// </summary>
        private ActivationKey ActivationKey => CacheUtil.GetOrCreateCachedItem(
            "ActivationKey",
            this.activationKeyRepository.Get,
            TimeSpan.FromMinutes(1),
            CacheUtil.SpecialCacheFlags.LocalOnly);

        public bool IsKeyLoaded()
        {
            return this.ActivationKey.isKeyLoaded();
        }

        public string? OrganizationName => this.ActivationKey.Organization;

        public LicenseModule GetModule(int moduleNumber)
        {
            return this.ActivationKey.GetModule(moduleNumber);
        }
    }
}
