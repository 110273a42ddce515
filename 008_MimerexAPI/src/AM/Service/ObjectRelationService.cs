/*
 * Manages relations between objects: creating, editing, soft-removing and copying or moving them,
 * and recalculating required relation fields. Create does the checks (distinct ends, permission,
 * duplicate, one-to-many, cycle) before it opens a transaction. Inside that transaction it removes
 * the relation being replaced, inserts the new one, recalculates it and stores the last used
 * relation type in the person's profile. Edit and Copy both go through Create, and Remove marks a
 * relation removed and then recalculates it. Copy runs all of its Create calls in its own scope
 * and then writes paired history rows for the source and each target.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using System.Data;

namespace Mimerex.API.AM.Service;

internal class ObjectRelationService : ServiceBase, IObjectRelationService
{
    /// <summary>
    /// Flag values that Copy writes into object history. There is a separate value for target and
    /// source, each for copy and for move.
    /// </summary>
    private const int HistoryFlagCopyTarget = 3329;
    private const int HistoryFlagMoveTarget = 3331;
    private const int HistoryFlagCopySource = 3330;
    private const int HistoryFlagMoveSource = 3332;

    private readonly IDbContext dbContext;
    private readonly IObjectRelationRepository objectRelationRepository;
    private readonly IPersonRepository personRepository;
    private readonly IPersonRightsService personRightsService;
    private readonly IProfileValueService profileValueService;
    private readonly IObjectRiskManagementService objectRiskManagementService;
    private readonly IObjectRepository objectRepository;
    private readonly IColumnRepository columnRepository;

    public ObjectRelationService(IDbContext dbContext,
        IObjectRelationRepository objectRelationRepository,
        IPersonRightsService personRightsService,
        IProfileValueService profileValueService,
        IPersonRepository personRepository,
        ICustomColumnsService customColumnsService,
        IObjectRiskManagementService objectRiskManagementService,
        IObjectRepository objectRepository,
        IColumnRepository columnRepository)
    {
        this.dbContext = dbContext;
        this.objectRelationRepository = objectRelationRepository;
        this.personRepository = personRepository;
        this.personRightsService = personRightsService;
        this.profileValueService = profileValueService;
        this.objectRiskManagementService = objectRiskManagementService;
        this.objectRepository = objectRepository;
        this.columnRepository = columnRepository;
    }

    /// <summary>
    /// relationId 0 creates a new relation. A positive relationId names the relation being
    /// replaced: it is passed to the repository checks and removed inside the transaction.
    /// </summary>
    public int Create
        (int beginObjectId,
        int endObjectId,
        int relationTypeId,
        int? personId,
         int relationId = 0)
    {
        Log.Trace("{BeginObjectId} {EndObjectId} {RelationTypeId} {PersonId} {RelationId}",
            beginObjectId, endObjectId, relationTypeId, personId, relationId);

        if (beginObjectId == endObjectId)
        {
            throw new ArgumentException(Resources.Localization.BeginAndEndObjectShouldBeDifferent);
        }

        // With no person given, the system person is used and no role check is made. A given
        // person needs one of the two global roles.
        if (!personId.HasValue)
        {
            personId = personRepository.GetSystem().iPersonId;
        }
        else if (!personRightsService.HaveGlobalRole(personId.Value, Common.Model.Database.RoleBehavior.BehaviorId.AssetAdministrators)
                 && !personRightsService.HaveGlobalRole(personId.Value, Common.Model.Database.RoleBehavior.BehaviorId.AssetRelationsManagers))
        {
            throw new UnauthorizedAccessException(Resources.Localization.DontHavePermissionToManageRelations);
        }

        // A negative type reverses the direction. For example, begin 5, end 9, type -4 is stored
        // as begin 9, end 5, type 4. The profile at the end still receives the original -4.
        bool isReverseRelationCreation = relationTypeId < 0;
        var nodeRelation = new NodeRelation()
        {
            BeginNodeId = isReverseRelationCreation ? endObjectId : beginObjectId,
            EndNodeId = isReverseRelationCreation ? beginObjectId : endObjectId,
            CreatedByPersonId = personId.Value,
            CreatedDate = DateTime.UtcNow,
            NodeRelationTypeId = isReverseRelationCreation ? -relationTypeId : relationTypeId,
        };
        int duplicateId;
        // Any positive id returned means a matching relation already exists, and that id travels
        // with the exception.
        if ((duplicateId = objectRelationRepository.GetDuplicateRelation(nodeRelation.BeginNodeId, nodeRelation.EndNodeId, relationId, nodeRelation.NodeRelationTypeId)) > 0)
        {
            throw new ObjectRelationAlreadyExistsException(Resources.Localization.ThisRelationAlreadyExists, duplicateId);
        }

        // The one-to-many check is given only the end node, the replaced relation id and the type.
        if(objectRelationRepository.IsOneToManyViolated(nodeRelation.EndNodeId, relationId, nodeRelation.NodeRelationTypeId))
        {
            var relationNames = objectRelationRepository.GetRelationNames(
                nodeRelation.BeginNodeId, nodeRelation.EndNodeId, nodeRelation.NodeRelationTypeId);
            throw new ObjectRelationConditionViolatedException(
                string.Format(Resources.Localization.RelationCannotBeCreatedDueToOneToManyCondition,
                relationNames.EndObjectName, relationNames.EndRelationName, relationNames.RelationFullName));
        }

        if (objectRelationRepository.IsCycleConditionViolated(nodeRelation.BeginNodeId, nodeRelation.EndNodeId, relationId, nodeRelation.NodeRelationTypeId))
        {
            var relationNames = objectRelationRepository.GetRelationNames(
                nodeRelation.BeginNodeId, nodeRelation.EndNodeId, nodeRelation.NodeRelationTypeId);

            throw new ObjectRelationConditionViolatedException(
                string.Format(
                    Resources.Localization.RelationCannotBeCreatedDueToCyclicCondition,
                    new object[] {
                        relationNames.RelationFullName,
                        relationNames.BeginObjectName,
                        relationNames.EndRelationName,
                        relationNames.EndObjectName,
                        relationNames.BeginRelationName
                    }
                )
            );
        }

        // The transaction covers only the writes. Every validation above has already run, so a
        // rejected request changes nothing.
        using (var scope = dbContext.GetScope())
        {
            scope.BeginTransaction();

            //when editing -> remove original relation
            if (relationId > 0)
            {
                // Remove repeats its own role check for the same person id and recalculates the
                // old relation before the new one is inserted.
                Remove(relationId, personId.Value);
            }

            int newRelationId = objectRelationRepository.Create(nodeRelation);

            RecalcRequiredRelationFields(null, newRelationId);

            // The value stored is relationTypeId as passed, so it keeps its sign for reversed
            // relations.
            profileValueService.InsertOrUpdate(personId.Value, "LastRelationTypeUsed", null, relationTypeId);

            scope.CommitTransaction();

            return newRelationId;
        }
    }

    /// <summary>
    /// Edit keeps the begin and end objects and re-creates the relation with the new type. It
    /// returns the id of the new relation, and the old one ends up marked removed.
    /// </summary>
    public int Edit(int relationId, int relationTypeId, int personId)
    {
        Log.Trace("{RelationId} {RelationTypeId} {PersonId}", relationId, relationTypeId, personId);

        if (!personRightsService.HaveGlobalRole(personId, Common.Model.Database.RoleBehavior.BehaviorId.AssetAdministrators)
            && !personRightsService.HaveGlobalRole(personId, Common.Model.Database.RoleBehavior.BehaviorId.AssetRelationsManagers))
        {
            throw new UnauthorizedAccessException(Resources.Localization.DontHavePermissionToManageRelations);
        }

        // The risk-management update is committed in its own transaction before the relation is
        // loaded and re-created.
        using (var scope = dbContext.GetScope())
        {
            scope.BeginTransaction();

            if (objectRiskManagementService.IsRiskManagementRelatedDataUpdated(personId, nodeRelationId: relationId))
            {
                objectRiskManagementService.UpdateRiskManagementRelations(personId);
            }

            scope.CommitTransaction();
        }

        var originalRelation = objectRelationRepository.GetById(relationId);

        // A relation that is already soft-removed cannot be edited and raises
        // InvalidOperationException.
        if (originalRelation.RemovedDate.HasValue)
        {
            throw new InvalidOperationException(Resources.Localization.RemovedRelationCannotBeEdited);
        }

        return Create(originalRelation.BeginNodeId, originalRelation.EndNodeId, relationTypeId, personId, relationId);
    }

    /// <summary>
    /// Removal is soft: it stamps who removed the relation and when, in UTC, hands the relation to
    /// the repository, and then recalculates required fields for that relation id.
    /// </summary>
    public void Remove(int relationId, int personId)
    {
        Log.Trace("{RelationId} {PersonId}", relationId, personId);

        if (!personRightsService.HaveGlobalRole(personId, Common.Model.Database.RoleBehavior.BehaviorId.AssetAdministrators)
            && !personRightsService.HaveGlobalRole(personId, Common.Model.Database.RoleBehavior.BehaviorId.AssetRelationsManagers))
        {
            throw new UnauthorizedAccessException(Resources.Localization.DontHavePermissionToManageRelations);
        }

        var relation = objectRelationRepository.GetById(relationId);

        // A missing relation and an already removed one both raise InvalidOperationException, each
        // with its own message.
        if (relation == null)
        {
            throw new InvalidOperationException(Resources.Localization.RelationDoesNotExist);
        }

        if (relation.RemovedDate != null)
        {
            throw new InvalidOperationException(Resources.Localization.RelationIsAlreadyRemoved);
        }

        relation.RemovedByPersonId = personId;
        relation.RemovedDate = DateTime.UtcNow;

        objectRelationRepository.Remove(relation);
        RecalcRequiredRelationFields(null, relationId);
    }

    public void RecalcRequiredRelationFields(int? nodeRelationType, int? nodeRelationId)
    {
        Log.Trace("{NodeRelationType} {NodeRelationId}", nodeRelationType, nodeRelationId);

        // Exactly one argument must be set. For example, (null, 12) passes, while (3, 12) and
        // (null, null) both throw.
        if (nodeRelationType.HasValue == nodeRelationId.HasValue)
        {
            throw new ArgumentException("Exactly one of nodeRelationType or nodeRelationId must be specified.");
        }

        objectRelationRepository.RecalcRequiredRelationFields(nodeRelationType, nodeRelationId);
    }

    public IEnumerable<NodeRelation> GetRelationsByNodeId(int nodeId)
    {
        return objectRelationRepository.GetRelationsByNodeId(nodeId);
    }

    /// <summary>
    /// For each relation touching fromId, Copy re-creates it once per target, with the fromId end
    /// replaced by the target. For example, relation 1–7 with targets {2,3} gives 2–7 and 3–7. The
    /// result is false if any attempt failed with one of the caught exception types.
    /// </summary>
    public bool Copy(int fromId, IEnumerable<int> toIds, int? personId, bool moveFromOrigin = false)
    {
        if (toIds == null)
        {
            throw new ArgumentNullException(nameof(toIds), "Parameter 'toIds' cannot be null.");
        }

        using (var scope = dbContext.GetScope())
        {
            scope.BeginTransaction();

            var relations = GetRelationsByNodeId(fromId);

            bool allSucceeded = true;
            bool relationSuccessfullyRecreated;
            foreach (var relation in relations)
            {
                relationSuccessfullyRecreated = false;
                foreach (int toId in toIds)
                {
                    try
                    {
                        // personId may be null here, in which case Create uses the system person.
                        // relationId is left at 0, so each call inserts a new relation.
                        var newRelationId = this.Create
                        (relation.BeginNodeId == fromId ? toId : relation.BeginNodeId,
                        relation.EndNodeId == fromId ? toId : relation.EndNodeId,
                        relation.NodeRelationTypeId,
                        personId);

                        // Copy Custom Attributes
                        var columns = columnRepository.GetAll("NodeRelationCust").Select(v => v.sColumn);
                        objectRelationRepository.CopyRelationFields(relation.id, newRelationId, columns);

                        // Runs again because Create's own recalculation happened before the custom
                        // values were copied.
                        RecalcRequiredRelationFields(null, newRelationId);
                        relationSuccessfullyRecreated = true;
                    }
                    catch (Exception ex) when (ex is ObjectRelationConditionViolatedException
                        || ex is ObjectRelationAlreadyExistsException
                        || ex is UnauthorizedAccessException
                        || ex is ArgumentException)
                    {
                        allSucceeded = false;
                        continue;
                    }
                }

                // When moving, the original is removed if at least one target succeeded. In the
                // 1–7 example, a duplicate at 3–7 makes the result false, but the original is
                // still removed.
                if (moveFromOrigin && relationSuccessfullyRecreated)
                {
                    Remove(relation.id, personId.Value);
                }
            }

            var fromObject = objectRepository.GetById(fromId);
            // A path is txtPath, "/" and txtName, so txtPath "/A" with txtName "B" gives "/A/B".
            string fromObjectPath = fromObject.txtPath + "/" + fromObject.txtName;

            // This Select is deferred, so each target is loaded through GetById only when Zip
            // enumerates it below.
            var toObjectPaths = toIds.Select(id =>
            {
                var obj = objectRepository.GetById(id);
                return obj.txtPath + "/" + obj.txtName;
            });

            int historyPersonId = personId ?? personRepository.GetSystem().iPersonId;
            // Two history rows are written for every target, one on the target and one on the
            // source. This happens whether or not any relation was copied to that target.
            foreach (var (toId, toObjectPath) in toIds.Zip(toObjectPaths))
            {
                // Pridej zaznam o presunu do nove cilove zpravy
                var toHistoryModel = new AM.Model.ObjectHistoryModel
                {
                    ObjectId = toId,
                    PersonId = historyPersonId,
                    Flags = moveFromOrigin ? HistoryFlagMoveTarget : HistoryFlagCopyTarget,
                    OpObjectId = fromId,
                    OpObjectName = fromObjectPath
                };
                objectRepository.AddHistory(toHistoryModel);

                // Pridej zaznam o kopirovani do puvodni zpravy
                var fromHistoryModel = new AM.Model.ObjectHistoryModel
                {
                    ObjectId = fromId,
                    PersonId = historyPersonId,
                    Flags = moveFromOrigin ? HistoryFlagMoveSource : HistoryFlagCopySource,
                    OpObjectId = toId,
                    OpObjectName = toObjectPath
                };
                objectRepository.AddHistory(fromHistoryModel);
            }
            scope.CommitTransaction();

            return allSucceeded;
        }
    }
}
