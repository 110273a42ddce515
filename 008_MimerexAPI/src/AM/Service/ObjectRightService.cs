/*
 * Answers whether a person may read, write, move, delete or create a given object, and writes each
 * addition, edit or removal of a per-object right row with its author to the rights change log.
 * The permission check first looks at global role behaviours through the person rights service.
 * Only when node rights are switched on, a repository flag cached for ten minutes, does it also
 * require a matching per-object grant from the right repository. The node-read checks and the
 * multi-object check call HasUserObjectRight, so they follow the same role precedence.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service;

// the static facade Mimerex.API.AM.ObjectRight stands nearer than the usings above
using ObjectRight = Mimerex.API.AM.Model.ObjectRight;

internal class ObjectRightService : ServiceBase, IObjectRightService
{
    private readonly IDbContext dbContext;
    private readonly IRightsChangeLoggerService logService;
    private readonly IPersonRepository personRepository;
    private readonly IRoleRepository roleRepository;
    private readonly IObjectRightRepository objectRightRepository;
    private readonly IPersonRightsService personRightsService;

    public ObjectRightService(IDbContext dbContext, IRightsChangeLoggerService logService,
        IPersonRepository personRepository, IRoleRepository roleRepository,
        IObjectRightRepository objectRightRepository, IPersonRightsService personRightsService)
    {
        this.dbContext = dbContext;
        this.logService = logService;
        this.personRepository = personRepository;
        this.roleRepository = roleRepository;
        this.objectRightRepository = objectRightRepository;
        this.personRightsService = personRightsService;
    }

    public void Add(tblUserNodeRight model, int authorId)
    {
        Log.Trace("{AuthorId}", authorId);

        if (model == null) throw new ArgumentNullException(nameof(model));
        // Comparing the two existence results throws both when neither id exists and when both do,
        // so an accepted row targets exactly one person or exactly one role.
        if (personRepository.Exists(model.liPersonId) == roleRepository.Exists(model.liRoleId))
        {
            throw new ArgumentException($"Exactly one of ({nameof(tblUserNodeRight.liPersonId)}, {nameof(tblUserNodeRight.liRoleId)}) must exists.");
        }

        objectRightRepository.Add(model);

        // The insert is logged after the repository call, with no previous id, so an insert that
        // throws leaves no log entry.
        logService.UserSecurityRight(LogOperation.Operation.Insert, model, null, authorId);
    }

    public void Update(tblUserNodeRight model, int authorId)
    {
        Log.Trace("{AuthorId}", authorId);

        if (model == null) throw new ArgumentNullException(nameof(model));
        if (personRepository.Exists(model.liPersonId) == roleRepository.Exists(model.liRoleId))
            throw new ArgumentException($"Exactly one of ({nameof(tblUserNodeRight.liPersonId)}, {nameof(tblUserNodeRight.liRoleId)}) must exists.");

        
        // Unlike Add, the edit is logged before the row is written, so if the repository update
        // throws, the log entry has already been recorded.
        logService.UserSecurityRight(LogOperation.Operation.Edit, model, model.intUserNodeRightId, authorId);

        objectRightRepository.Update(model);
    }

    public void Delete(int id, int authorId)
    {
        Log.Trace("{Id} {AuthorId}", id, authorId);

        // No existence check is made; the removal is logged by id alone, before the row is
        // deleted.
        logService.UserSecurityRight(LogOperation.Operation.Remove, null, id, authorId);
            
        objectRightRepository.Delete(id);
    }

    public bool HasUserObjectRight(int personId, int objectId, ObjectRight.Right right)
    {
        Log.Trace("{PersonId} {ObjectId} {Right}", personId, objectId, right);

        // Asset administrators get every right at once, before node rights or the right value are
        // looked at, so even an unsupported right returns true for them.
        if (personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators))
        {
            return true;
        }

        // Null means no behaviour below has decided yet. In the else-if chain only the first
        // matching behaviour counts, so a person who is both an asset manager and an accountant is
        // allowed everything.
        bool? hasGlobalRole = null;

        if (personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetManagers))
        {
            hasGlobalRole = true;
        }
        else if (personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.HwAndSwDetectionsManagers))
        {
            // Once set, even to false, this value is not replaced by the read fallback below: a
            // detections manager asking for CanObjectRead gets false, although that role is among
            // the combined flags.
            hasGlobalRole = right == ObjectRight.Right.CanObjectCreate;
        }
        else if (personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.Accountants))
        {
            hasGlobalRole = right == ObjectRight.Right.CanObjectRead ||
                            right == ObjectRight.Right.CanObjectWrite;
        }

        // A single combined flags value is passed. Its result is only used when none of the three
        // behaviours above matched.
        bool roleAssignedToAnyRiskLevel =
            personRightsService.HaveGlobalRole(personId,
                Common.PersonRights.GlobalRoles.SoftwareLicenseManagers |
                Common.PersonRights.GlobalRoles.AssetReaders |
                Common.PersonRights.GlobalRoles.HWAndSWDetectionsManagers |
                Common.PersonRights.GlobalRoles.Accountants |
                Common.PersonRights.GlobalRoles.AssetRelationsManagers |
                Common.PersonRights.GlobalRoles.AssetRelationsReaders);

        // The fallback grants read only: an asset reader asking for CanObjectWrite ends with
        // false.
        hasGlobalRole ??= roleAssignedToAnyRiskLevel && right == ObjectRight.Right.CanObjectRead;

        // With node rights off, the global answer is final, and the switch below, with its
        // exception for unsupported rights, is never reached.
        if (!UsingNodeRights())
            return hasGlobalRole.Value;

        //proverit pod kakoe pole ispol'zovat' prava iz spiska
        string usingField;
        // Maps the right to the column name the repository checks on the per-object grant. The
        // result needs both the global answer and that grant, and when the global answer is false,
        // short-circuiting skips the repository query.
        switch (right)
        {
            case ObjectRight.Right.CanObjectRead:
                usingField = "bRead";
                break;
            case ObjectRight.Right.CanObjectWrite:
                usingField = "bWrite";
                break;
            case ObjectRight.Right.CanObjectMove:
                usingField = "bMove";
                break;
            case ObjectRight.Right.CanObjectDelete:
                usingField = "bDelete";

                // Delete also needs the right on every child object; without it, false is returned
                // before the global answer is consulted.
                if (!objectRightRepository.HasRightToDeleteAllChildObjects(personId, objectId))
                {
                    return false;
                }
                break;
            case ObjectRight.Right.CanObjectCreate:
                usingField = "CreateObj";
                break;
            default:
                throw new ArgumentException("Unsupported right " + right);
        }

        //proverit prava po NOD'am
        return hasGlobalRole.Value && objectRightRepository.HasUserObjectRight(personId, objectId, usingField);
    }

    public bool UsingNodeRights()
    {
        Log.Debug("UsingNodeRights");

        // The flag is cached for ten minutes, so a change to the node rights setting can take that
        // long to reach permission checks.
        return CacheUtil.GetOrCreateCachedItem("UsingNodeRights_cache", objectRightRepository.UsingNodeRights, minutes: 10);
    }

    public bool CanNodePersonRead(int personNodeId, int personId, int nodeId)
    {

        Log.Trace("{PersonNodeId} {PersonId} {NodeId}", personNodeId, personId, nodeId);

        if (HasUserObjectRight(personId, nodeId, ObjectRight.Right.CanObjectRead))
        {
            return true;
        }

        // The node-person fallback runs only for a positive personNodeId; zero or a negative id
        // denies access.
        return personNodeId > 0 && objectRightRepository.CanNodePersonRead(personNodeId, personId, nodeId);
    }

    public async Task<bool> CanNodePersonReadAsync(int personNodeId, int personId, int nodeId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{PersonNodeId} {PersonId} {NodeId}", personNodeId, personId, nodeId);

        // The global and per-object check stays synchronous; only the node-person fallback is
        // awaited.
        if (HasUserObjectRight(personId, nodeId, ObjectRight.Right.CanObjectRead))
        {
            return true;
        }

        return personNodeId > 0 && await objectRightRepository.CanNodePersonReadAsync(personNodeId, personId, nodeId, cancellationToken);
    }
    public bool HasUserObjectsRight(int personId, IEnumerable<int> objectIds, ObjectRight.Right right)
    {

        // Stops at the first object that fails; an empty sequence returns true.
        foreach (var item in objectIds)
        {
            if (!HasUserObjectRight(personId, item, right))
            {
                return false;
            }
        }
        
        return true;
    }

}
