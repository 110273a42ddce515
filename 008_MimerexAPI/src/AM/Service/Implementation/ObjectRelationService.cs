/*
 * Creates, edits, removes and copies relations between objects, enforcing role checks and relation
 * rules before the repository writes. Create is the shared entry point. Edit re-creates a relation
 * through it with the old id, which makes Create remove the old row in the same transaction.
 * Remove soft-deletes a relation by stamping removal fields. Each write ends by asking the
 * repository to recalculate required relation fields for the affected relation. Copy repeats
 * Create for every relation of a source object against each target object. It then writes paired
 * history entries, and every step shares one database scope.
 */
using System;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Constants;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Resources;
using Mimerex.Context.DB;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Exceptions;

namespace Mimerex.API.AM.Service.Implementation
{
    class ObjectRelationService : ServiceBase, IObjectRelationService
    {
        private readonly IDbContext dbContext;
        private readonly IObjectRelationRepository objectRelationRepository;
        private readonly IPersonRepository personRepository;
        private readonly IPersonRightsService personRightsService;
        private readonly IProfileValueService profileValueService;
        private readonly IObjectRiskManagementService objectRiskManagementService;
        private readonly IObjectRepository objectRepository;
        private readonly IColumnRepository columnRepository;

        public ObjectRelationService(
            IDbContext dbContext,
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
        /// Returns the id of the new relation. A nonzero relationId marks an existing relation that
        /// this call replaces: it is passed to the duplicate, one-to-many and cycle checks and is
        /// removed inside the transaction before the insert. A null personId means the system
        /// person acts, and the role check is skipped.
        /// </summary>
        public int Create(int beginObjectId, int endObjectId, int relationTypeId, int? personId, int relationId = 0)
        {
            Log.Trace("{BeginObjectId} {EndObjectId} {RelationTypeId} {PersonId} {RelationId}", beginObjectId, endObjectId, relationTypeId, personId, relationId);

            // A relation from an object to itself is rejected before any other work.
            if (beginObjectId == endObjectId)
            {
                throw new System.ArgumentException(Localization.BeginAndEndObjectShouldBeDifferent);
            }

            // Only an explicit person is checked for the AssetAdministrators or
            // AssetRelationsManagers role. The system person is substituted without a check.
            if (!personId.HasValue)
            {
                personId = personRepository.GetSystem().iPersonId;
            }
            else if (!personRightsService.HaveGlobalRole(personId.Value, RoleBehavior.BehaviorId.AssetAdministrators) &&
                     !personRightsService.HaveGlobalRole(personId.Value, RoleBehavior.BehaviorId.AssetRelationsManagers))
            {
                throw new System.UnauthorizedAccessException(Localization.DontHavePermissionToManageRelations);
            }

            // A negative type id means the relation is given in the reverse direction. For
            // example, Create(5, 9, -3) stores BeginNodeId 9, EndNodeId 5 and type 3.
            bool reverse = relationTypeId < 0;
            var entity = new NodeRelation
            {
                BeginNodeId = reverse ? endObjectId : beginObjectId,
                EndNodeId = reverse ? beginObjectId : endObjectId,
                CreatedByPersonId = personId.Value,
                CreatedDate = System.DateTime.UtcNow,
                NodeRelationTypeId = reverse ? -relationTypeId : relationTypeId,
            };

            int duplicateId;
            // A positive result is the id of a matching relation; it is carried in the exception
            // so callers can find the existing row.
            if ((duplicateId = objectRelationRepository.GetDuplicateRelation(entity.BeginNodeId, entity.EndNodeId, relationId, entity.NodeRelationTypeId)) > 0)
                throw new ObjectRelationAlreadyExistsException(Localization.ThisRelationAlreadyExists, duplicateId);

            // The three rule checks all use the normalized begin/end/type, so reversed input is
            // validated in stored direction.
            if (objectRelationRepository.IsOneToManyViolated(entity.EndNodeId, relationId, entity.NodeRelationTypeId))
            {
                var relationModel = objectRelationRepository.GetRelationNames(entity.BeginNodeId, entity.EndNodeId, entity.NodeRelationTypeId);
                throw new ObjectRelationConditionViolatedException(string.Format(Localization.RelationCannotBeCreatedDueToOneToManyCondition, relationModel.EndObjectName, relationModel.EndRelationName, relationModel.RelationFullName));
            }

            if (objectRelationRepository.IsCycleConditionViolated(entity.BeginNodeId, entity.EndNodeId, relationId, entity.NodeRelationTypeId))
            {
                var relationModel = objectRelationRepository.GetRelationNames(entity.BeginNodeId, entity.EndNodeId, entity.NodeRelationTypeId);
                throw new ObjectRelationConditionViolatedException(string.Format(Localization.RelationCannotBeCreatedDueToCyclicCondition, relationModel.RelationFullName, relationModel.BeginObjectName, relationModel.EndRelationName, relationModel.EndObjectName, relationModel.BeginRelationName));
            }

            // The removal of a replaced relation, the insert, the recalculation and the profile
            // update commit together. An exception before CommitTransaction leaves none of them
            // committed.
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // Remove runs its own role check with the same personId, which is the system
                // person when none was given.
                if (relationId > 0)
                    Remove(relationId, personId.Value);

                int result = objectRelationRepository.Create(entity);
                // Recalculation is keyed by the new relation id only. RecalcRequiredRelationFields
                // requires exactly one of its two arguments.
                RecalcRequiredRelationFields(null, result);
                // The caller's original relationTypeId is stored, so a reversed type is remembered
                // with its sign.
                profileValueService.InsertOrUpdate(personId.Value, "LastRelationTypeUsed", null, relationTypeId, false);
                scope.CommitTransaction();

                return result;
            }
        }

        /// <summary>
        /// Runs the risk management update in its own committed transaction before the relation is
        /// loaded. That update is not rolled back if the later Create fails. The relation keeps its
        /// begin and end objects; only the type can change, and the new relation's id is returned.
        /// </summary>
        public int Edit(int relationId, int relationTypeId, int personId)
        {
            Log.Trace("{RelationId} {RelationTypeId} {PersonId}", relationId, relationTypeId, personId);

            if (!personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators) &&
                !personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetRelationsManagers))
            {
                throw new System.UnauthorizedAccessException(Localization.DontHavePermissionToManageRelations);
            }

            using (var scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();
                if (objectRiskManagementService.IsRiskManagementRelatedDataUpdated(personId, relationId))
                {
                    objectRiskManagementService.UpdateRiskManagementRelations(personId);
                }
                scope.CommitTransaction();
            }

            // A relation that is already soft-deleted cannot be edited; this check runs after the
            // risk management step.
            var relation = objectRelationRepository.GetById(relationId);
            if (relation.RemovedDate.HasValue)
            {
                throw new System.InvalidOperationException(Localization.RemovedRelationCannotBeEdited);
            }

            return Create(relation.BeginNodeId, relation.EndNodeId, relationTypeId, personId, relationId);
        }

        /// <summary>
        /// Soft delete: the row stays, with RemovedDate and RemovedByPersonId set. A missing
        /// relation and one already removed each throw InvalidOperationException.
        /// </summary>
        public void Remove(int relationId, int personId)
        {
            Log.Trace("{RelationId} {PersonId}", relationId, personId);

            if (!personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetAdministrators) &&
                !personRightsService.HaveGlobalRole(personId, RoleBehavior.BehaviorId.AssetRelationsManagers))
            {
                throw new System.UnauthorizedAccessException(Localization.DontHavePermissionToManageRelations);
            }

            var relation = objectRelationRepository.GetById(relationId);
            if (relation == null)
            {
                throw new System.InvalidOperationException(Localization.RelationDoesNotExist);
            }

            if (relation.RemovedDate.HasValue)
            {
                throw new System.InvalidOperationException(Localization.RelationIsAlreadyRemoved);
            }

            relation.RemovedByPersonId = personId;
            relation.RemovedDate = System.DateTime.UtcNow;
            objectRelationRepository.Remove(relation);
            // Recalculates by the removed relation's id so required fields reflect its removal.
            RecalcRequiredRelationFields(null, relationId);
        }

        public void RecalcRequiredRelationFields(int? nodeRelationType, int? nodeRelationId)
        {
            Log.Trace("{NodeRelationType} {NodeRelationId}", nodeRelationType, nodeRelationId);

            // Throws when both arguments are null or both have values; exactly one selects the
            // recalculation scope.
            if (nodeRelationType.HasValue == nodeRelationId.HasValue)
            {
                throw new System.ArgumentException("Exactly one of nodeRelationType or nodeRelationId must be specified.");
            }

            objectRelationRepository.RecalcRequiredRelationFields(nodeRelationType, nodeRelationId);
        }

        public IEnumerable<NodeRelation> GetRelationsByNodeId(int nodeId)
        {
            return objectRelationRepository.GetRelationsByNodeId(nodeId);
        }

        /// <summary>
        /// Copies every relation of fromId to each object in toIds, or moves them when
        /// moveFromOrigin is set. Failures of individual copies are swallowed and only turn the
        /// result to false; the rest still run and the transaction still commits. Returns true only
        /// if every Create succeeded.
        /// </summary>
        public bool Copy(int fromId, IEnumerable<int> toIds, int? personId, bool moveFromOrigin = false)
        {
            if (toIds == null)
            {
                throw new System.ArgumentNullException(nameof(toIds), "Parameter 'toIds' cannot be null.");
            }

            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();

                // The relations are read inside the scope, before any copy is created.
                var originRelations = GetRelationsByNodeId(fromId);

                bool success = true;
                bool createdRelationLastIteration = false;

                foreach (var relation in originRelations)
                {
                    // Reset per source relation, then set when a copy to any target succeeds. A
                    // move therefore removes the original only if at least one target received it.
                    createdRelationLastIteration = false;

                    foreach (int id in toIds)
                    {
                        try
                        {
                            // Whichever end of the relation is fromId is replaced by the target. A
                            // relation 4→7 copied from 4 to target 10 becomes Create(10, 7, type).
                            // Passing 0 means nothing is replaced.
                            int newRelationId = Create(
                                relation.BeginNodeId == fromId ? id : relation.BeginNodeId,
                                relation.EndNodeId == fromId ? id : relation.EndNodeId,
                                relation.NodeRelationTypeId,
                                personId,
                                0);

                            // The list of custom column names is re-read for every created copy
                            // and used to copy the source relation's custom field values onto the
                            // new one.
                            var customColumns = this.columnRepository.GetAll("NodeRelationCust").Select(v => v.sColumn);
                            objectRelationRepository.CopyRelationFields(relation.id, newRelationId, customColumns);
                            RecalcRequiredRelationFields(null, newRelationId);
                            createdRelationLastIteration = true;
                        }
                        catch (Exception e) when (
                            e is ObjectRelationConditionViolatedException ||
                            e is ObjectRelationAlreadyExistsException ||
                            e is UnauthorizedAccessException ||
                            e is System.ArgumentException)
                        {
                            // These exception types are caught, including subclasses of
                            // ArgumentException such as ArgumentNullException; any other exception
                            // escapes and the scope is not committed.
                            success = false;
                        }
                    }

                    if (moveFromOrigin & createdRelationLastIteration)
                    {
                        Remove(relation.id, personId.Value);
                    }
                }

                // History is written for every target, even those where all copies failed.
                var fromObject = this.objectRepository.GetById(fromId);
                var fromObjectPath = fromObject.txtPath + "/" + fromObject.txtName;
                // Select is lazy, so these lookups run while Zip enumerates below, and again on
                // each further enumeration. Zip pairs each target id with its own path.
                var toObjectPaths = toIds.Select(id =>
                {
                    var obj = objectRepository.GetById(id);
                    return obj.txtPath + "/" + obj.txtName;
                });

                // History falls back to the system person in the same way as Create.
                int? historyPersonId = personId ?? personRepository.GetSystem().iPersonId;
                foreach (var (id, path) in toIds.Zip(toObjectPaths))
                {
                    // Each target gets an entry pointing back to the source and the source gets
                    // one pointing to the target. Move and copy use different flag values.
                    var toHistory = new ObjectHistoryModel
                    {
                        ObjectId = id,
                        PersonId = historyPersonId.Value,
                        Flags = moveFromOrigin ?
                            0xD03 : 0xD01,
                        OpObjectId = fromId,
                        OpObjectName = fromObjectPath,
                    };
                    this.objectRepository.AddHistory(toHistory);

                    var fromHistory = new ObjectHistoryModel
                    {
                        ObjectId = fromId,
                        PersonId = historyPersonId.Value,
                        Flags = moveFromOrigin ?
                            0xD04 : 0xD02,
                        OpObjectId = id,
                        OpObjectName = path,
                    };
                    this.objectRepository.AddHistory(fromHistory);
                }

                scope.CommitTransaction();
                return success;
            }
        }
    }
}
