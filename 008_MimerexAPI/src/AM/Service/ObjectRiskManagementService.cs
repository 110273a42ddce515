/*
 * Keeps the risk-management relations between threats and assets, and the risk level stored on
 * each asset, in line with what the risk repository reports as new, changed or invalid.
 * UpdateRiskManagementRelations makes three passes under the system person: it creates relations
 * carrying a RiskLevel custom value, rewrites that value on existing ones and removes invalid
 * ones, collecting the asset id each pass touches. A last pass sets each collected asset's
 * RiskLevel property to its highest remaining relation value, as text localized to the database
 * locale. IsRiskManagementRelatedDataUpdated tells callers whether a person's change touches
 * risk-management data.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.ObjectSorting;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using static Mimerex.API.Common.Database;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global;
using System.Globalization;

namespace Mimerex.API.AM.Service;

internal class ObjectRiskManagementService : ServiceBase, IObjectRiskManagementService
{
    private readonly IDbContext dbContext;
    private readonly IObjectRelationRepository objectRelationRepository;
    private readonly IPersonRepository personRepository;
    private readonly ICustomColumnsService customColumnsService;
    private readonly IObjectRiskManagementRepository objectRiskManagementRepository;
    private readonly IPropertyRepository propertyRepository;
    private readonly IObjectPropertyRepository objectPropertyRepository;
    private readonly IActivationKeyService activationKeyService;
    private readonly ILocalizationService localizationService;

    public ObjectRiskManagementService(IDbContext dbContext, IObjectRelationRepository objectRelationRepository, IPersonRepository personRepository, ICustomColumnsService customColumnsService, IObjectRiskManagementRepository objectRiskManagementRepository, IPropertyRepository propertyRepository, IObjectPropertyRepository objectPropertyRepository, IActivationKeyService activationKeyService, ILocalizationService localizationService)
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
        Log.Trace("{PersonId}", personId);

        // Risk levels are stored as text localized to the database locale, not the caller's, so
        // every value written below uses this single culture.
        var cultureInfo = CultureInfo.GetCultureInfo(localizationService.GetDbLocaleId());

        var relatedObjectIds = new HashSet<int>();

        // The system person is recorded as creator and remover; personId is only logged.
        var systemPersonId = personRepository.GetSystem().iPersonId;

        foreach (var newRelation in objectRiskManagementRepository.GetNewRiskManagementRelations())
        {
            // A new relation runs from the threat to the asset, so the asset is the end node,
            // which the update pass below reads back to find the affected asset.
            var relation = new NodeRelation
            {
                BeginNodeId = newRelation.ThreatId,
                EndNodeId = newRelation.AssetId,
                NodeRelationTypeId = objectRiskManagementRepository.GetDirectRiskManagementRelationId(),
                CreatedByPersonId = systemPersonId,
                CreatedDate = DateTime.UtcNow,
                RemovedByPersonId = null,
                RemovedDate = null,
                RequiredRelationFieldAlert = false
            };

            var nodeRelationId = objectRelationRepository.Create(relation);

            var customProperty = new ColumnValue
            {
                ColumnName = "RiskLevel",
                Value = Enum.ToLocalizedString(newRelation.NewRelationRiskLevel, cultureInfo),
                DataType = ValueDataType.Text
            };

            var updateCustomProperties = new CustomColumnsModel
            {
                CustomTableName = "NodeRelationCust",
                EntityId = nodeRelationId,
                ColumnValues = new List<ColumnValue>
                {
                    customProperty
                }
            };

            // Each column write passes recalculateParam false; the asset-level risk property is
            // set separately in the last pass.
            customColumnsService.UpdateValues(updateCustomProperties, recalculateParam: false);
            relatedObjectIds.Add(newRelation.AssetId);
        }

        // Each entry pairs a relation id (Key) with its new risk level (Value); the relation is
        // loaded only to find its asset.
        foreach (var existingRelationToUpdate in objectRiskManagementRepository.GetExistingRiskManagementRelationsToUpdate())
        {
            var customProperty = new ColumnValue
            {
                ColumnName = "RiskLevel",
                Value = Enum.ToLocalizedString(existingRelationToUpdate.Value, cultureInfo),
                DataType = ValueDataType.Text
            };

            var updateCustomProperties = new CustomColumnsModel
            {
                CustomTableName = "NodeRelationCust",
                EntityId = existingRelationToUpdate.Key,
                ColumnValues = new List<ColumnValue>
                {
                    customProperty
                }
            };

            customColumnsService.UpdateValues(updateCustomProperties, recalculateParam: false);

            var relation = objectRelationRepository.GetById(existingRelationToUpdate.Key);
            relatedObjectIds.Add(relation.EndNodeId);
        }

        foreach (var invalidRelation in objectRiskManagementRepository.GetInvalidRiskManagementRelations())
        {
            var (assetId, relationId) = invalidRelation;

            // The relation is stamped with the system person and the current UTC time before it is
            // passed to Remove.
            var relation = objectRelationRepository.GetById(relationId);
            relation.RemovedByPersonId = systemPersonId;
            relation.RemovedDate = DateTime.UtcNow;

            objectRelationRepository.Remove(relation);

            relatedObjectIds.Add(assetId);
        }

        // The set holds each asset once, so an asset touched by several relations is recomputed
        // once: two new threats on asset 7 give one update of asset 7.
        foreach (var objectId in relatedObjectIds)
        {
            var highestRelationValue = objectRelationRepository.GetHighestRiskRelationValue(objectId);

            var property = new Property
            {
                ObjectId = objectId,
                KindCode = Kind.KindCode.RiskLevel,
                ColumnName = Kind.KindCode.RiskLevel.ToString(),
                Value = Enum.ToLocalizedString(highestRelationValue, cultureInfo)
            };

            objectPropertyRepository.Update(property);
        }
    }

    public bool IsRiskManagementRelatedDataUpdated(int personId, int? relationId, Property prop = null)
    {
        Log.Trace("{PersonId} {RelationId}", personId, relationId);

        // While the risk-management module is inactive, nothing counts as risk data, whatever the
        // other arguments are.
        if (!activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.RiskManagement))
            return false;

        // When a property is supplied, relationId is ignored and the property decides. Edits by
        // the system person, the identity UpdateRiskManagementRelations records, return false on
        // both paths.
        if (prop != null)
        {
            return propertyRepository.AM_RiskManagement_Calculation_Enabled.Value &&
                   personId != personRepository.GetSystem().iPersonId &&
                   prop.IsRiskManagementValue();
        }

        // Without a property, a relation id is required; null returns false before any repository
        // call.
        return relationId.HasValue &&
               propertyRepository.AM_RiskManagement_Calculation_Enabled.Value &&
               personId != personRepository.GetSystem().iPersonId &&
               objectRiskManagementRepository.IsRiskManagementRelation(relationId.Value);
    }

    public bool IsRiskManagementRelation(int relationId)
    {
        return objectRiskManagementRepository.IsRiskManagementRelation(relationId);
    }
    /// <summary>
    /// Values 1 to 4 inclusive, held in one static array shared by every caller.
    /// </summary>
    public static readonly int[] AllowedCybersecurityParameterValues =
    {
        1,
        2,
        3,
        4,
    };
}
