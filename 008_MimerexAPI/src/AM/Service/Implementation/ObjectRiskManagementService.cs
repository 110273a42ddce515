/*
 * Keeps the relations between threats and assets in step with the risk-management data, then
 * refreshes each affected asset's RiskLevel property. UpdateRiskManagementRelations makes three
 * passes over repository queries. The first creates direct relations from threat to asset, each
 * with a RiskLevel custom column. The second rewrites the RiskLevel column of existing relations,
 * and the third removes relations that the repository reports as invalid. Each pass adds the
 * touched asset id to one shared set, and only after all three does a last loop write each asset's
 * RiskLevel. IsRiskManagementRelatedDataUpdated reports whether a caller's change to a property or
 * relation falls under risk-management calculation.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using static Mimerex.Global.ModuleInfo;
using ModuleID = Mimerex.Global.ModuleInfo.ModuleId;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.Global;
using Mimerex.API.Common.Model;
using static Mimerex.API.AM.Model.Kind;
using static Mimerex.API.Common.Database;

namespace Mimerex.API.AM.Service.Implementation
{
    internal class ObjectRiskManagementService : ServiceBase, IObjectRiskManagementService
    {
        private readonly IDbContext dbContext;
        private readonly IObjectRelationRepository objectRelationRepository;
        private readonly IPersonRepository personRepository;
        private readonly ICustomColumnsService customColumnsService;
        private readonly IObjectRiskManagementRepository objectRiskManagementRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IObjectPropertyRepository objectPropertyRepository;
        /// <summary>
        /// Checked first in IsRiskManagementRelatedDataUpdated: unless the AssetManagement module
        /// is activated, no change counts as risk-management related.
        /// </summary>
        private readonly IActivationKeyService activationKeyService;
        private readonly ILocalizationService localizationService;

        public ObjectRiskManagementService(IDbContext dbContext, IObjectRelationRepository objectRelationRepository, IPersonRepository personRepository,
            ICustomColumnsService customColumnsService, IObjectRiskManagementRepository objectRiskManagementRepository, IPropertyRepository propertyRepository,
            IObjectPropertyRepository objectPropertyRepository, IActivationKeyService activationKeyService, ILocalizationService localizationService)
        {
            this.dbContext = dbContext;
            this.objectRelationRepository = objectRelationRepository;
            this.personRepository = personRepository;
            this.customColumnsService = customColumnsService;
            this.objectRiskManagementRepository = objectRiskManagementRepository;
            this.propertyRepository = propertyRepository;
            this.objectPropertyRepository = objectPropertyRepository;
            this.activationKeyService = activationKeyService;
            this.localizationService = localizationService;
        }

        public void UpdateRiskManagementRelations(int personId)
        {
            Log.Trace(personId);
            // Risk levels are stored as text, so they are formatted with the culture of the
            // database locale id rather than the thread culture.
            var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(localizationService.GetDbLocaleId());
            // A set, so an asset touched by several relations or by several passes is recalculated
            // only once in the last loop.
            var assetIdsToUpdate = new HashSet<int>();
            // The system person, not personId, is recorded as creator and remover of the relations
            // written here; personId is only traced.
            var systemPersonId = personRepository.GetSystem().iPersonId;
            var newDirectRelations = objectRiskManagementRepository.GetNewRiskManagementRelations();
            foreach (var newRelation in newDirectRelations)
            {
                // The threat is the begin node and the asset the end node; the second pass relies
                // on this when it reads EndNodeId to find the asset.
                var newNodeRelation = new NodeRelation
                {
                    BeginNodeId = newRelation.ThreatId,
                    EndNodeId = newRelation.AssetId,
                    NodeRelationTypeId = objectRiskManagementRepository.GetDirectRiskManagementRelationId(),
                    CreatedByPersonId = systemPersonId,
                    CreatedDate = DateTime.UtcNow,
                    RemovedByPersonId = null,
                    RemovedDate = null,
                    RequiredRelationFieldAlert = false,
                };
                // The id of the created relation becomes the EntityId, which attaches the
                // RiskLevel custom column to this relation.
                var newRelationId = objectRelationRepository.Create(newNodeRelation);
                var columnValue = new ColumnValue()
                {
                    ColumnName = nameof(NodeRelationCust.RiskLevel),
                    Value = newRelation.NewRelationRiskLevel.ToLocalizedString(cultureInfo),
                    DataType = ValueDataType.Text
                };
                var customColumns = new CustomColumnsModel
                {
                    CustomTableName = Table.NodeRelationCust.ToString(),
                    EntityId = newRelationId,
                    ColumnValues = new List<ColumnValue>() { columnValue }
                };
                customColumnsService.UpdateValues(customColumns: customColumns, addLogRecord: false);
                assetIdsToUpdate.Add(newRelation.AssetId);
            }


            // Entries are keyed by relation id, with the new risk level as the value; they carry
            // no asset id, so the asset is read back from the stored relation below.
            var existingRiskManagementRelationsToUpdate = objectRiskManagementRepository.GetExistingRiskManagementRelationsToUpdate();
            foreach (var recordRiskLevel in existingRiskManagementRelationsToUpdate)
            {
                var columnValue = new ColumnValue()
                {
                    ColumnName = nameof(NodeRelationCust.RiskLevel),
                    Value = recordRiskLevel.Value.ToLocalizedString(cultureInfo),
                    DataType = ValueDataType.Text
                };
                var customColumns = new CustomColumnsModel
                {
                    CustomTableName = Table.NodeRelationCust.ToString(),
                    EntityId = recordRiskLevel.Key,
                    ColumnValues = new List<ColumnValue>() { columnValue }
                };
                customColumnsService.UpdateValues(customColumns: customColumns, addLogRecord: false);
                int assetId = objectRelationRepository.GetById(recordRiskLevel.Key).EndNodeId;
                assetIdsToUpdate.Add(assetId);
            }


            var invalidRiskManagementRelations = objectRiskManagementRepository.GetInvalidRiskManagementRelations();
            foreach (var invalidRelationInfo in invalidRiskManagementRelations)
            {
                // The stored relation is loaded so that the removing person and time are set on it
                // before it is handed to Remove.
                var invalidRelation = objectRelationRepository.GetById(invalidRelationInfo.ObjectRelationId);
                invalidRelation.RemovedByPersonId = systemPersonId;
                invalidRelation.RemovedDate = DateTime.UtcNow;

                objectRelationRepository.Remove(invalidRelation);
                assetIdsToUpdate.Add(invalidRelationInfo.AssetId);
            }

            // Runs after all three passes, so the value written reflects the created, changed and
            // removed relations together; GetHighestRiskRelationValue supplies the value, which is
            // stored as text in the same culture.
            foreach (var assetId in assetIdsToUpdate)
            {
                var maxRiskRelationvalue = objectRelationRepository.GetHighestRiskRelationValue(assetId);

                var prop = new Property()
                {
                    ObjectId = assetId,
                    KindCode = Kind.KindCode.RiskLevel,
                    ColumnName = Kind.KindCode.RiskLevel.ToString(),
                    Value = maxRiskRelationvalue.ToLocalizedString(cultureInfo)
                };
                objectPropertyRepository.Update(prop);
            }
        }

        public static readonly int[] AllowedCybersecurityParameterValues = { 1, 2, 3, 4 };

        /// <summary>
        /// Returns false when AssetManagement is not activated. If a property is given, relationId
        /// is ignored, and the result needs calculation enabled, a caller other than the system
        /// person, and prop.IsRiskManagementValue(). Otherwise it needs a relationId that the
        /// repository reports as a risk-management relation. For example, a personId equal to the
        /// system person's id yields false, and a null relationId with no prop yields false without
        /// reading the setting or querying the repository.
        /// </summary>
        public bool IsRiskManagementRelatedDataUpdated(int personId, int? relationId, Property prop = null)
        {
            Log.Trace(personId, relationId);
            if (!activationKeyService.IsModuleActivated(ModuleID.AssetManagement))
            {
                return false;
            }
            if (prop != null)
            {
                return (propertyRepository.AM_RiskManagement_Calculation_Enabled.Value
                    && personId != personRepository.GetSystem().iPersonId)
                    && prop.IsRiskManagementValue();
            }

            // HasValue is tested first, so relationId.Value is read only when it is set.
            return relationId.HasValue && (propertyRepository.AM_RiskManagement_Calculation_Enabled.Value
                && personId != personRepository.GetSystem().iPersonId
                && objectRiskManagementRepository.IsRiskManagementRelation(relationId.Value));
        }

        /// <summary>
        /// A direct pass-through, with none of the module, setting or caller checks applied above.
        /// </summary>
        public bool IsRiskManagementRelation(int relationId)
        {
            return objectRiskManagementRepository.IsRiskManagementRelation(relationId);
        }
    }
}
