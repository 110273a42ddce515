/*
 * Manages per-object access right rows and answers whether a person holds a given right on an
 * object. Add, Update and Delete write tblUserNodeRight rows and pass each operation to the rights
 * change logger. HasUserObjectRight first derives a role-based answer from global roles. When node
 * rights are in use, that answer must also be matched by the row-level flag for the requested
 * right. The per-object read checks and the bulk check build on it.
 */
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Service.Implementation
{
    class ObjectRightService : ServiceBase, IObjectRightService
    {
        private readonly IDbContext dbContext;
        private readonly IRightsChangeLoggerService logService;
        private readonly IPersonRepository personRepository;
        private readonly IRoleRepository roleRepository;
        private readonly IObjectRightRepository objectRightRepository;
        private readonly IPersonRightsService personRightsService;

        public ObjectRightService(IDbContext dbContext, IRightsChangeLoggerService logService, IPersonRepository personRepository, IRoleRepository roleRepository, IObjectRightRepository objectRightRepository, IPersonRightsService personRightsService)
        {
            this.dbContext = dbContext;
            this.logService = logService;
            this.personRepository = personRepository;
            this.roleRepository = roleRepository;
            this.objectRightRepository = objectRightRepository;
            this.personRightsService = personRightsService;
        }

        /// <summary>
        /// The right row must point to exactly one existing person or role. The log entry is
        /// written after the row is added.
        /// </summary>
        public void Add(tblUserNodeRight model, int authorId)
        {
            Log.Trace("{AuthorId}", authorId);

            if (model == null) { throw new ArgumentNullException(nameof(model)); }
            // Equal results mean both exist or neither does, which both throw.
            if (personRepository.Exists(model.liPersonId) == roleRepository.Exists(model.liRoleId)) { throw new ArgumentException($"Exactly one of ({nameof(tblUserNodeRight.liPersonId)}, {nameof(tblUserNodeRight.liRoleId)}) must exists."); }

            this.objectRightRepository.Add(model);
            logService.UserSecurityRight(LogOperation.Operation.Insert, model, null, authorId);
        }

        /// <summary>
        /// Applies the same person-or-role rule as Add, but logs the edit with the row's id before
        /// the repository update runs.
        /// </summary>
        public void Update(tblUserNodeRight model, int authorId)
        {
            Log.Trace("{AuthorId}", authorId);

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (personRepository.Exists(model.liPersonId) == roleRepository.Exists(model.liRoleId))
            {
                throw new ArgumentException($"Exactly one of ({nameof(tblUserNodeRight.liPersonId)}, {nameof(tblUserNodeRight.liRoleId)}) must exists.");
            }

            logService.UserSecurityRight(LogOperation.Operation.Edit, model, model.intUserNodeRightId, authorId);
            this.objectRightRepository.Update(model);
        }

        /// <summary>
        /// Logs and deletes by id without any existence check.
        /// </summary>
        public void Delete(int id, int authorId)
        {
            Log.Trace("{Id} {AuthorId}", id, authorId);

            logService.UserSecurityRight(LogOperation.Operation.Remove, null, id, authorId);

            this.objectRightRepository.Delete(id);
        }

        /// <summary>
        /// Asset administrators pass immediately. Otherwise a role-based answer is formed, and when
        /// node rights are enabled it must also agree with the object's right column.
        /// </summary>
        public bool HasUserObjectRight(int personId, int objectId, API.AM.Model.ObjectRight.Right right)
        {
            Log.Trace("{PersonId} {ObjectId} {Right}", personId, objectId, right);

            if (personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators))
            {
                return true;
            }

            // Roles are tested in order and the first match decides: AssetManagers get any right,
            // HwAndSwDetectionsManagers only create, Accountants read and write. For example, an
            // accountant asking for CanObjectMove gets false here and never reaches the fallback
            // below.
            bool? haveRoleRight = null;
            if (personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetManagers))
            {
                haveRoleRight = true;
            }
            else if (personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.HwAndSwDetectionsManagers))
            {
                haveRoleRight = right == API.AM.Model.ObjectRight.Right.CanObjectCreate;
            }
            else if (personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.Accountants))
            {
                haveRoleRight = right == API.AM.Model.ObjectRight.Right.CanObjectRead || right == API.AM.Model.ObjectRight.Right.CanObjectWrite;
            }

            // Computed on every call but only used when none of the roles above matched.
            bool haveAnyRelevantRole = personRightsService.HaveGlobalRole(personId, GlobalRoles.SoftwareLicenseManagers | GlobalRoles.AssetReaders |
                                                            GlobalRoles.HWAndSWDetectionsManagers | GlobalRoles.Accountants |
                                                            GlobalRoles.AssetRelationsManagers | GlobalRoles.AssetRelationsReaders);
            // With no deciding role, any listed reader-type role grants read only.
            if (!haveRoleRight.HasValue)
            {
                haveRoleRight = haveAnyRelevantRole && right == API.AM.Model.ObjectRight.Right.CanObjectRead;
            }

            // Without node rights the role answer is final, so an unsupported right is not
            // rejected on this path.
            if (!UsingNodeRights())
                return haveRoleRight.Value;

            string col = null;
            // Maps the requested right to the name of the tblUserNodeRight flag the repository
            // checks.
            switch (right)
            {
                case API.AM.Model.ObjectRight.Right.CanObjectRead:
                    col = nameof(tblUserNodeRight.bRead);
                    break;

                case API.AM.Model.ObjectRight.Right.CanObjectWrite:
                    col = nameof(tblUserNodeRight.bWrite);
                    break;

                case API.AM.Model.ObjectRight.Right.CanObjectMove:
                    col = nameof(tblUserNodeRight.bMove);
                    break;

                case API.AM.Model.ObjectRight.Right.CanObjectDelete:
                    col = nameof(tblUserNodeRight.bDelete);

                    // Deletion also requires the delete right on every child object; failing that
                    // returns false regardless of roles.
                    if (!this.objectRightRepository.HasRightToDeleteAllChildObjects(personId, objectId))
                        return false;

                    break;

                case API.AM.Model.ObjectRight.Right.CanObjectCreate:
                    col = nameof(tblUserNodeRight.CreateObj);
                    break;

                default:
                    throw new ArgumentException("Unsupported right " + right.ToString());
            }

            // Both the role answer and the object-level flag must allow the right.
            return haveRoleRight.Value && objectRightRepository.HasUserObjectRight(personId, objectId, col);
        }

        /// <summary>
        /// The repository answer is cached under a fixed key with the argument 10 passed to
        /// CacheUtil, so changes to whether node rights are used may not show until the cache entry
        /// is replaced.
        /// </summary>
        public bool UsingNodeRights()
        {
            Log.Debug("UsingNodeRights");
            return CacheUtil.GetOrCreateCachedItem(
                nameof(UsingNodeRights) + "_cache",
                () => objectRightRepository.UsingNodeRights(),
                10);
        }

        /// <summary>
        /// Read is granted through the ordinary object right first. The node-person check in the
        /// repository runs only for a positive personNodeId.
        /// </summary>
        public bool CanNodePersonRead(int personNodeId, int personId, int nodeId)
        {
            Log.Trace("{PersonNodeId} {PersonId} {NodeId}", personNodeId, personId, nodeId);

            if (HasUserObjectRight(personId, nodeId, API.AM.Model.ObjectRight.Right.CanObjectRead))
                return true;

            return personNodeId > 0 && objectRightRepository.CanNodePersonRead(personNodeId, personId, nodeId);
        }

        /// <summary>
        /// Same order as CanNodePersonRead. Only the repository fallback is awaited; the object
        /// right check runs synchronously.
        /// </summary>
        public async Task<bool> CanNodePersonReadAsync(int personNodeId, int personId, int nodeId, CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonNodeId} {PersonId} {NodeId}", personNodeId, personId, nodeId);

            if (HasUserObjectRight(personId, nodeId, API.AM.Model.ObjectRight.Right.CanObjectRead))
                return true;

            return personNodeId > 0 && await objectRightRepository.CanNodePersonReadAsync(personNodeId, personId, nodeId, cancellationToken);
        }

        /// <summary>
        /// Stops at the first object that fails. An empty objectIds returns true.
        /// </summary>
        public bool HasUserObjectsRight(int personId, IEnumerable<int> objectIds, API.AM.Model.ObjectRight.Right right)
        {
            foreach (var objectId in objectIds)
            {
                if (!this.HasUserObjectRight(personId, objectId, right))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
