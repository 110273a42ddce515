/*
 * Reads and writes software profile assignments for objects. GetById, GetObjectsExceptions and Set
 * first require the SoftwareAssetManagement module to be activated and throw
 * UnauthorizedAccessException otherwise. Set replaces each object's profile and exception list
 * inside one transaction. IsSwProfileUsedOnAnyComputer caches the repository's answer and skips
 * the activation check.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.API.AM.Service;

class SoftwareProfileService
    (IDbContext dbContext
    , ISoftwareProfileRepository softwareProfileRepository
    , IActivationKeyService activationKeyService) : Common.Service.ServiceBase, ISoftwareProfileService
{
    public tSwProfile GetById(int id)
    {
        Log.Trace("{Id}", id);

        CheckModuleActivated();

        return softwareProfileRepository.GetById(id);
    }

    public IEnumerable<ObjectSoftwareProfileException> GetObjectsExceptions(IEnumerable<int> objectIds)
    {
        Log.Trace("");

        CheckModuleActivated();

        return softwareProfileRepository.GetObjectsExceptions(objectIds);
    }

    public void Set(IEnumerable<int> objectIds, bool allowAllSoftware, int? profileId, IEnumerable<SoftwareProfileException> exceptions)
    {
        Log.Trace("{AllowAllSoftware} {ProfileId}", allowAllSoftware, profileId);

        CheckModuleActivated();

        using (IConnectionScope scope = dbContext.GetScope())
        {
            // Profile update, exception removal and re-adding share one transaction, so if any
            // step throws, the commit is not reached.
            scope.BeginTransaction();

            softwareProfileRepository.SetProfile(objectIds, profileId, allowAllSoftware);
            // Old exceptions are dropped before new ones are added, so the given list replaces
            // rather than merges; an empty list leaves the objects with no exceptions.
            softwareProfileRepository.RemoveExceptions(objectIds);

            // Cross product: every exception is copied to every object, so 3 objects with 2
            // exceptions give 6 rows.
            var exceptionList = objectIds
                .SelectMany(objectId => exceptions, (objectId, exception) => new tNodeProduct
                {
                    liNodeId = objectId,
                    liProductId = exception.ProductId,
                    liSwPresenceId = exception.PresenceId
                })
                .ToList();

            softwareProfileRepository.AddExceptions(exceptionList);

            scope.CommitTransaction();
        }
    }

    private void CheckModuleActivated()
    {
        Log.Trace("");

        if (!activationKeyService.IsModuleActivated(ModuleId.SoftwareAssetManagement))
            throw new UnauthorizedAccessException($"{nameof(ModuleId.SoftwareAssetManagement)} module is not activated.");
    }

    public bool IsSwProfileUsedOnAnyComputer()
    {
        // The result is cached under the method's name, with 5 passed as the cache argument; no
        // module activation check runs here.
        return CacheUtil.GetOrCreateCachedItem(nameof(IsSwProfileUsedOnAnyComputer), softwareProfileRepository.IsSwProfileUsedOnAnyComputer, 5);
    }
}
