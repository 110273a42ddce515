/*
 * Answers questions about the configured Microsoft Entra tenants by loading every tenant from the
 * repository and filtering the list in memory. It returns tenant records by id or by feature, and
 * picks the tenant value used for sign-in, where the activation key service decides whether
 * several tenants may be offered together. Feature checks are wrapped in CacheUtil under keys
 * built from the feature and the tenant.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace Mimerex.API.Common.Service;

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
        return this.tenantRepository.GetAll();
    }

    public IEnumerable<AzureAdTenant> GetByFeature(MSEntraTenant.Feature feature)
    {
        var featureName = feature.ToString();
        return this.tenantRepository.GetAll().Where(t =>
        {
            // The enum value's name must match a property on the tenant type. Tenants without that
            // property are left out instead of failing.
            var prop = t.GetType().GetProperty(featureName);
            return prop != null && (bool)prop.GetValue(t);
        });
    }

    public AzureAdTenant GetById(int tenantId)
    {
        return this.tenantRepository.GetAll().FirstOrDefault(t => t.id == tenantId);
    }

    public string GetForLogin()
    {
        var tenants = this.tenantRepository.GetAll();
        // No tenants gives null, and one tenant gives its Azure tenant id. With two or more, the
        // multitenant module decides: if it is activated the sign-in target is "common", otherwise
        // only the first listed tenant is used.
        switch (tenants.Count())
        {
            case 0:
                return null;
            case 1:
                return tenants.First().AzureTenantId;
            default:
                if (this.activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.MSEntraMultitenantSupport))
                {
                    return "common";
                }
                else
                {
                    return tenants.First().AzureTenantId;
                }
        }
    }

    public bool IsFeatureEnabled(MSEntraTenant.Feature feature)
    {
        // The key holds only the feature, so the answer means "enabled on any tenant". It never
        // shares an entry with the per-tenant overload, whose key adds the id.
        return CacheUtil.GetOrCreateCachedItem($"MSEntraTenantService_IsFeatureEnabled_{feature}", () => this.IsFeatureEnabledInternal(feature), 1);
    }

    public bool IsFeatureEnabled(MSEntraTenant.Feature feature, int tenantId)
    {
        return CacheUtil.GetOrCreateCachedItem($"MSEntraTenantService_IsFeatureEnabled_{feature}_{tenantId}", () => this.IsFeatureEnabledInternal(feature, tenantId), 1);
    }

    private bool IsFeatureEnabledInternal(MSEntraTenant.Feature feature)
    {
        return this.tenantRepository.GetAll().Any(t => t.GetSettingByFeature(feature));
    }

    private bool IsFeatureEnabledInternal(MSEntraTenant.Feature feature, int tenantId)
    {
        // An id with no matching tenant gives false, as does a matching tenant whose setting for
        // the feature is off.
        return this.tenantRepository.GetAll().Any(t => t.id == tenantId && t.GetSettingByFeature(feature));
    }
}
