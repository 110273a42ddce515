/*
 * Serves asset objects to the current person. A query is gated by the person's global roles, node
 * rights and a cached node-rights setting, and can be narrowed by similarity IDs from the
 * assistant. It then goes to the object repository with flags saying which rights it must enforce.
 * Moves, trashing and creation call the core object API directly. Creation then re-reads the new
 * object through the same rights-checked query, so a person who cannot read it gets null back.
 * Listing installed software needs the object to exist and the person to hold a reader or
 * administrator role.
 */
using Mimerex.API.AI;
using Mimerex.API.AI.Model;
using Mimerex.API.AM;
using static Mimerex.API.AM.Model.Property;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Microsoft.AspNetCore.OData.Deltas;
using Mimerex.RestApi.Services.Common;
using static Mimerex.API.AM.ObjectRight;
using static Mimerex.API.AM.Object;
using Object = Mimerex.RestApi.Models.AM.Object;
using Mimerex.API.Utils;
using IObjectRepository = Mimerex.RestApi.Repositories.AM.Interfaces.IObjectRepository;

namespace Mimerex.RestApi.Services.AM
{
    public class ObjectService : BaseService, IObjectService
    {
        private IObjectRepository objectRepository;
        private IObjectSoftwareRepository objectSoftwareRepository;
        private IObjectRightRepository objectRightRepository;
        
        /// <summary>
        /// Combines the reader category with all asset-management administrator roles into one flag
        /// value, which is passed to HaveGlobalRole for the installed-software check.
        /// </summary>
        private const GlobalRoles InstalledSoftwareReaderRoles = GlobalRoles.assetManagementReaderCategory | GlobalRoles.AllAdministratorsAssetManagement;

        public ObjectService(
            IObjectRepository objectRepository,
            IObjectSoftwareRepository objectSoftwareRepository,
            IObjectRightRepository objectRightRepository)
        {
            this.objectRepository = objectRepository;
            this.objectSoftwareRepository = objectSoftwareRepository;
            this.objectRightRepository = objectRightRepository;
        }

        /// <summary>
        /// Reads the node-rights setting through CacheUtil under a fixed key, so repeated reads
        /// within the cache lifetime are served from the cache rather than the repository.
        /// </summary>
        private bool NodeRightsEnabled => CacheUtil.GetOrCreateCachedItem<bool>("NodeRightsEnabled", () => objectRightRepository.UsingNodeRights(), 5);

        public async Task<IEnumerable<QueryResult<Object>>> GetByParamsAsync(IQueryParams prms)
        {
            bool isAMAdmin = HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.WithRight_AssetManagementAdministrator);
            bool isRestrictedPerson = HaveAnyAssetManagementRole(PersonPrincipal.CurrentPersonId);
            // Root read rights are checked only when the person has a positive node ID and the
            // query targets a positive object ID. Otherwise the flag is false.
            bool readObjectRootRightsGranted = PersonPrincipal.CurrentPersonNodeId > 0 && prms.Id > 0
                ? CanNodePersonRead(PersonPrincipal.CurrentPersonNodeId.Value, PersonPrincipal.CurrentPersonId, prms.Id.Value)
                : false;
            // Read-all holds for administrators, for persons with any asset-management role while
            // node rights are off, or when the node grants read on the requested object. Example:
            // a restricted person with node rights on and no node grant gets false, so the
            // repository checks object rights row by row.
            bool canReadAll = isAMAdmin || (!NodeRightsEnabled && isRestrictedPerson) || readObjectRootRightsGranted;
            // unknown user or unknown rights settings
            if (!isAMAdmin && !isRestrictedPerson && !readObjectRootRightsGranted)
            {
                return [];
            }

            IEnumerable<int> similarityIds = [];
            if (!string.IsNullOrEmpty(prms.SemanticSearch))
            {
                // Passes user ID 0 when the person may read everything, otherwise the person's own
                // ID, and keeps the top 5 matches. Only their entity IDs reach the repository.
                IEnumerable<SimilarEntityResult> results = await Assistant.GetSimilarPersonAssetsAsync(prms.SemanticSearch, userId: canReadAll ? 0 : PersonPrincipal.CurrentPersonId, semanticTopK: 5);
                similarityIds = results.Select(a => a.EntityId);
            }


            // Object rights are checked unless read-all was granted. Property rights are checked
            // for everyone except administrators.
            return await objectRepository.GetByParamsAsync(prms, similarObjectIds: similarityIds, checkObjRights: !canReadAll, checkPropRights: !isAMAdmin);
        }

        /// <summary>
        /// Unlike the general query, no role checks run here, and any similarity search is scoped
        /// to the current person's ID.
        /// </summary>
        public async Task<IEnumerable<QueryResult<MyAsset>>> GetMyAssetByParamsAsync(IQueryParams prms, CancellationToken cancellationToken = default)
        {
            IEnumerable<int> similarityIds = [];
            if (!string.IsNullOrEmpty(prms.SemanticSearch))
            {
                IEnumerable<SimilarEntityResult> results = await Assistant.GetSimilarPersonAssetsAsync(prms.SemanticSearch, PersonPrincipal.CurrentPersonId, semanticTopK: 5, cancellationToken: cancellationToken);
                similarityIds = results.Select(a => a.EntityId);
            }

            return await objectRepository.GetMyAssetByParamsAsync(prms, similarAssetIds: similarityIds);
        }

        /// <summary>
        /// A null delta moves the object under parent ID 0. Otherwise the delta must change
        /// ParentObjectId and nothing else, and a null value for it also becomes 0.
        /// </summary>
        public void Move(int objectId, Delta<Object> change)
        {
            int parentObjectId = 0;
            if (change != null)
            {
                if (change.GetChangedPropertyNames().Count() != 1 || change.GetChangedPropertyNames().First() != "ParentObjectId")
                {
                    throw new BadRequestException("Only parentObjectId can be specified.");
                }

                object ret;
                if (!change.TryGetPropertyValue("ParentObjectId", out ret))
                {
                    throw new BadRequestException("parentObjectId is not specified.");
                }

                parentObjectId = (int?)ret ?? 0;
            }

            Mimerex.API.AM.Object.Move(objectId, parentObjectId);
        }

        public void MoveToTrash(int objectId)
        {
            // Trashing is an ordinary move, with the node of the special trash object as the new
            // parent.
            int trashNodeId = Mimerex.API.AM.Object.GetSpecialObject(API.AM.Model.ObjectClass.Code.SpecObjTrash).intNodeId;
            Mimerex.API.AM.Object.Move(objectId, trashNodeId);
        }

        public async Task<Object> GetById(IQueryParams queryParams)
        {
            // Returns the first result of the rights-checked query, or null when nothing is
            // visible to the person.
            return (await GetByParamsAsync(queryParams)).Select(r => r.Result).FirstOrDefault();
        }

        public async Task<Object> CreateObject(CreateObject createObject)
        {
            // Exactly one of TemplateObjectId or DuplicatedObjectId must be set, and it becomes
            // the source object for Create. Excluded property kinds with a null ID are passed as
            // 0.
            createObject = createObject ?? throw new ArgumentException("Malformed request");
            if (createObject.TemplateObjectId.HasValue && createObject.DuplicatedObjectId.HasValue)
            {
                throw new BadRequestException("Cannot specify both TemplateObjectId and DuplicatedObjectId.");
            }
            if (!createObject.TemplateObjectId.HasValue && !createObject.DuplicatedObjectId.HasValue)
            {
                throw new BadRequestException("Either TemplateObjectId or DuplicatedObjectId must be specified.");
            }
            int objectForCreate = createObject.TemplateObjectId ?? createObject.DuplicatedObjectId ?? 0;
            int newObjectId = Mimerex.API.AM.Object.Create(
                PersonPrincipal.CurrentPersonId,
                objectForCreate,
                createObject.ParentObjectId,
                createObject.ExcludeGeneratingPropertyKindIds?.Select(pk => pk.Id ?? 0));

            // Reads the new object back by ID through the rights-checked query, so the caller
            // receives the same shape as a normal read.
            Object asset = await GetById(new ODataQueryParams(newObjectId));
            return asset;
        }

        public bool AreNodeRightsEnabled()
        {
            return NodeRightsEnabled;
        }

        public async Task<IEnumerable<QueryResult<InstalledSoftware>>> GetInstalledSoftwareByObjectIdAsync(int objectId, IQueryParams prms)
        {
            // Existence is checked before permission, so a missing object yields not-found even
            // for persons without the reader roles.
            bool objectExists = await objectRepository.ObjectExists(objectId);
            if (!objectExists)
            {
                throw new NotFoundException("Object not found");
            }
            if (!HaveGlobalRole(PersonPrincipal.CurrentPersonId, InstalledSoftwareReaderRoles))
            {
                throw new ForbiddenException("User does not have permission to read installed software.");
            }

            return await this.objectSoftwareRepository.GetByParamsAsync(objectId, prms);
        }
    }
}
