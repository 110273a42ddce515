/*
 * Answers questions about the stored Microsoft Entra tenants: which exist, which have a given
 * feature, which one has an id, which tenant id to use for sign-in, and whether a feature is on.
 * Every query reads the full tenant list from the repository and filters it in memory. The feature
 * checks go through CacheUtil, and the private internal methods compute the answer only when the
 * cache has no entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Utils;
using Mimerex.Global;
using static Mimerex.Global.ModuleInfo;
using static Mimerex.API.Common.Code.MSEntraTenant;
using static Mimerex.API.Utils.CacheUtil.CacheParameters;

namespace Mimerex.API.Common.Service.Implementation
{
	internal class MSEntraTenantService : ServiceBase, IMSEntraTenantService
	{
		private readonly IMSEntraTenantRepository tenantRepository;
		private readonly IActivationKeyService activationKeyService;

		public MSEntraTenantService(IMSEntraTenantRepository tenantRepository, IActivationKeyService activationKeyService)
		{
			this.tenantRepository = tenantRepository;
			this.activationKeyService = activationKeyService;
		}

		public IEnumerable<AzureAdTenant> GetAll()
		{
			return tenantRepository.GetAll();
		}

		public IEnumerable<AzureAdTenant> GetByFeature(Feature feature)
		{
			string featureName = feature.ToString();
			// Uses reflection to find a tenant property named exactly like the enum value; tenants
			// without that property are left out, and the property's value must be a bool or the
			// cast throws.
			return tenantRepository.GetAll().Where(t => {
				var property = t.GetType().GetProperty(featureName);
				return property != null && (bool)property.GetValue(t);
			});
		}

		public AzureAdTenant GetById(int tenantId)
		{ 
			// Returns null when no tenant has this id.
			return tenantRepository.GetAll().FirstOrDefault(t => t.id == tenantId);
		}

		public string? GetForLogin()
		{
			var tenants = tenantRepository.GetAll();
			// With no tenants this returns null and with one it returns that tenant's id; with
			// several, the multitenant module's activation decides.
			switch (tenants.Count())
			{
				case 0:
					return null;
				case 1:
					return tenants.First().AzureTenantId;
				default:
					//detect multiple tenants activation
					if (!activationKeyService.IsModuleActivated(ModuleId.NAMULTITENANT))
					{
						//for backward compatibility, return first tenant
						return tenants.First().AzureTenantId;
					}
					else
					{
						// In Microsoft identity platform sign-in, "common" accepts accounts from
						// any tenant instead of a fixed one.
						return "common";
					}
			}
		}

		public bool IsFeatureEnabled(Feature feature)
		{
			// The cache key includes the feature, for example
			// "MSEntraTenantService_IsFeatureEnabled_X", so later changes to tenant settings show
			// up only once that entry is gone.
			return CacheUtil.GetOrCreateCachedItem("MSEntraTenantService_IsFeatureEnabled_" + feature.ToString(), () => { return IsFeatureEnabledInternal(feature); });
		}

		public bool IsFeatureEnabled(Feature feature, int tenantId)
		{
			return CacheUtil.GetOrCreateCachedItem("MSEntraTenantService_IsFeatureEnabled_" + feature.ToString() + "_" + tenantId, () => { return IsFeatureEnabledInternal(feature, tenantId); });
		}

		private bool IsFeatureEnabledInternal(Feature feature)
		{
			return tenantRepository.GetAll().Any(t => { return t.GetSettingByFeature(feature); }); //if at least one tenant has the feature enabled
		}

		private bool IsFeatureEnabledInternal(Feature feature, int tenantId)
		{
			// An unknown tenant id gives false rather than an error.
			return tenantRepository.GetAll().Any(t => { return t.id == tenantId && t.GetSettingByFeature(feature); });
		}

	}
}
