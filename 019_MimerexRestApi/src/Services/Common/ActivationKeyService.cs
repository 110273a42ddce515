/*
 * Supplies the activation key for module checks. The key is loaded from the database through a
 * scope from the injected IDbContext, then cached under the property name for ten minutes. Every
 * call between reloads works on the same loaded key.
 */
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.RestApi.Services.Common.Interfaces;
using System;

namespace Mimerex.RestApi.Services.Common;

public class ActivationKeyService : BaseService, IActivationKeyService
{
    private readonly IDbContext dbContext;

    /// <summary>
    /// The factory opens a scope and loads the key only when the cache entry is missing or has
    /// expired.
    /// </summary>
    private Mimerex.ActivationKey.ActivationKey ActivationKey => CacheUtil.GetOrCreateCachedItem(
        key: nameof(ActivationKey),
        factory: () => 
        {
            using var scope = dbContext.GetScope();
            var aKey = new Mimerex.ActivationKey.ActivationKey();
            aKey.LoadKey(scope.LegacyConnection);
            return aKey;
        }, 
        relativeExpiration: TimeSpan.FromMinutes(10),
        specialFlags: CacheUtil.SpecialCacheFlags.Default);

    public ActivationKeyService(IDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public bool IsModuleActivated(int moduleNumber)
    {
        return ActivationKey.CheckModuleValidity(moduleNumber);
    }
    public Mimerex.ActivationKey.ActivationKey GetActivationKey()
    {
        return ActivationKey;
    }
}
