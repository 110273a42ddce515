/*
 * Reads and assigns software profiles and per-object product exceptions for the software asset
 * management module. Every public method first calls CheckModuleActivated, which throws
 * UnauthorizedAccessException when that module is not activated. Set replaces the profile setting
 * and all exceptions for a group of objects inside one transaction.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.Global;

namespace Mimerex.API.AM.Service.Implementation
{
    internal class SoftwareProfileService : ServiceBase, ISoftwareProfileService
    {
        private readonly IDbContext dbContext;
        private readonly ISoftwareProfileRepository softwareProfileRepository;
        private readonly IActivationKeyService activationKeyService;

        public SoftwareProfileService(IDbContext dbContext, ISoftwareProfileRepository softwareProfileRepository, IActivationKeyService activationKeyService)
        {
            this.dbContext = dbContext;
            this.softwareProfileRepository = softwareProfileRepository;
            this.activationKeyService = activationKeyService;
        }

        public tSwProfile GetById(int id) 
        {
            Log.Trace("{Id}", id);

            CheckModuleActivated();

            return softwareProfileRepository.GetById(id);
        }

        public IEnumerable<AM.Model.ObjectSoftwareProfileException> GetObjectsExceptions(IEnumerable<int> objectIds) 
        {
            Log.Trace();

            CheckModuleActivated();

            return softwareProfileRepository.GetObjectsExceptions(objectIds);
        }

        public void Set(IEnumerable<int> objectIds, bool allowAllSoftware, int? profileId, IEnumerable<AM.Model.SoftwareProfileException> exceptions) 
        {
            Log.Trace("{AllowAllSoftware} {ProfileId}", allowAllSoftware, profileId);

            CheckModuleActivated();

            using (var cs = dbContext.GetScope()) 
            {
                cs.BeginTransaction();


                softwareProfileRepository.SetProfile(objectIds, profileId, allowAllSoftware);

                // Old exceptions are removed before the new ones are added, so the result replaces
                // the earlier exceptions instead of merging with them; objectIds is enumerated
                // again by each of these steps.
                softwareProfileRepository.RemoveExceptions(objectIds);

                // Builds the cross product of objects and exceptions: 2 object ids with 3
                // exceptions give 6 rows, and each object gets every exception; an empty exception
                // list leaves the objects with none after the removal above.
                var nodeProductExceptions = objectIds.SelectMany(objectId => exceptions, (objectId, exception) => new tNodeProduct
                {
                    liNodeId = objectId,
                    liProductId = exception.ProductId,
                    liSwPresenceId = exception.PresenceId,
                }).ToList();

                softwareProfileRepository.AddExceptions(nodeProductExceptions);


                // The profile change, the removal and the additions are committed together.
                cs.CommitTransaction();
            }
        }

        private void CheckModuleActivated() 
        {
            Log.Trace();

            if (!activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.SoftwareAssetManagement))
                throw new UnauthorizedAccessException("SoftwareAssetManagement module is not activated.");
        }
    }
}
