using System.Globalization;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Service;

/// <summary>
/// Writes property values through spUpdatePropertyValue (tblProperty, history, NodeCust) and
/// keeps the object caches and required-property alerts in step.
/// </summary>
public partial class ObjectPropertyService : ServiceBase, IObjectPropertyService
{
    private readonly IObjectPropertyRepository objectPropertyRepository;
    private readonly IObjectPropertyKindRepository objectPropertyKindRepository;
    private readonly IObjectRepository objectRepository;
    private readonly ICurrentPersonService currentPersonService;
    private readonly IDbRepository dbRepository;
    private readonly IObjectPropertyRightRepository objectPropertyRightRepository;

    public ObjectPropertyService(IObjectPropertyRepository objectPropertyRepository,
        IObjectPropertyKindRepository objectPropertyKindRepository,
        IObjectRepository objectRepository,
        ICurrentPersonService currentPersonService,
        IDbRepository dbRepository,
        IObjectPropertyRightRepository objectPropertyRightRepository)
    {
        this.objectPropertyRepository = objectPropertyRepository;
        this.objectPropertyKindRepository = objectPropertyKindRepository;
        this.objectRepository = objectRepository;
        this.currentPersonService = currentPersonService;
        this.dbRepository = dbRepository;
        this.objectPropertyRightRepository = objectPropertyRightRepository;
    }

    public tblKind GetDefinition(tblKind.KindCode kindCode)
    {
        Log.Trace("{KindCode}", kindCode);
        return objectPropertyKindRepository.GetByCode(kindCode);
    }

    /// <summary>
    /// Creates the kind, its NodeCust column and the default kind rights; returns the kind id.
    /// </summary>
    public int Create(tblKind kind)
    {
        Log.Trace("{TxtName}", kind.txtName);
        int kindId = objectPropertyKindRepository.Create(kind);
        objectPropertyKindRepository.CreateSparseColumnNodeCust(kindId);
        objectPropertyKindRepository.InsertDefaultValuesForNewKind(kindId);
        return kindId;
    }

    /// <summary>
    /// The property of the object, or null when neither its class nor an inheritance has it.
    /// </summary>
    public Property LoadByName(tblKind kind, int objectId)
    {
        Log.Trace("{KindId} {ObjectId}", kind.intKindId, objectId);
        string propertiesTable = SqlHelpers.GetObjectPropertiesSelect(
            objectPropertyRepository.GetTemplatePropertiesKindsFromObject(objectId), dbRepository.GetCultureInfo().LCID, true, false);
        return objectPropertyRepository.LoadByName(kind, objectId, propertiesTable);
    }

    /// <summary>
    /// <paramref name="saveHistory"/> records the change in the object's history (through
    /// spUpdatePropertyValue); <paramref name="saveAuditTrail"/> also writes the property-edit
    /// entry (old and new value) to the change log.
    /// </summary>
    public void UpdateValue(int objectId, tblKind.KindCode kindCode, object? value, bool saveHistory = true, bool saveAuditTrail = false)
    {
        Log.Trace("{ObjectId} {KindCode} {SaveHistory} {SaveAuditTrail}", objectId, kindCode, saveHistory, saveAuditTrail);
        tblKind kind = objectPropertyKindRepository.GetByCode(kindCode);
        int? personId = currentPersonService.Get()?.iPersonId;
        if (saveAuditTrail)
        {
            objectPropertyRepository.LogChange(new Property
            {
                ObjectId = objectId,
                KindId = kind.intKindId,
                Name = kind.txtName,
                ColumnName = kind.ColumnName,
                KindDataType = (Kind.DataType)kind.KindDataTypeId,
                Value = value
            }, personId ?? 0);
        }
        if (Write(personId, objectId, kind, value, saveHistory))
        {
            objectPropertyRepository.UpdateCacheAfterValChanged(objectId, kind.intKindId);
        }
    }

    /// <summary>
    /// The custom-app actions named by <paramref name="autoActionTypes"/> are not run from here:
    /// every caller passes None.
    /// </summary>
    public void UpdateValueAutoAction(int objectId, int kindId, int? personId, object? value, AssetAutoAction.AutoActionTypes autoActionTypes, bool updateCache = true, bool calculateRequiredPropAlert = false)
    {
        Log.Trace("{ObjectId} {KindId} {PersonId} {AutoActionTypes}", objectId, kindId, personId, autoActionTypes);
        tblKind kind = objectPropertyKindRepository.GetByKindId(kindId);
        bool changed = Write(personId, objectId, kind, value, true);
        if (changed && updateCache)
        {
            objectPropertyRepository.UpdateCacheAfterValChanged(objectId, kindId);
        }
        if (calculateRequiredPropAlert)
        {
            objectPropertyRepository.CalculateRequiredPropertyAlert(objectId.ToString(), false);
        }
    }

    /// <summary>
    /// A value written while the object is being created is not logged as a change;
    /// <paramref name="withOtherActions"/> adds the cache update and the required-property check.
    /// </summary>
    public async Task UpdateValueAutoActionAsync(int objectId, int kindId, int? personId, object? value, AssetAutoAction.AutoActionTypes autoActionTypes, bool withOtherActions = true, bool isFromCreationProcess = false, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ObjectId} {KindId} {PersonId} {AutoActionTypes}", objectId, kindId, personId, autoActionTypes);
        tblKind kind = await objectPropertyKindRepository.GetByKindIdAsync(kindId, cancellationToken);
        TypedValue typed = ToTyped(kind, value);
        bool changed = await objectPropertyRepository.UpdateAsync(personId, objectId, kindId, typed.Text, typed.Date, typed.Double, typed.Int,
            !isFromCreationProcess, cancellationToken);
        if (withOtherActions)
        {
            if (changed)
            {
                objectPropertyRepository.UpdateCacheAfterValChanged(objectId, kindId);
            }
            await objectPropertyRepository.CalculateRequiredPropertyAlertAsync(objectId.ToString(), false, cancellationToken);
        }
    }

    /// <summary>
    /// With <paramref name="updateOnlyIfExists"/> only the objects whose class or inheritance has
    /// the property are changed. No custom-app action runs here, so <paramref name="raiseError"/>
    /// has no error to raise.
    /// </summary>
    public void BulkUpdateProperty(int personId, IEnumerable<int> objectIds, int kindId, object? value, bool raiseError = false, bool updateOnlyIfExists = false)
    {
        Log.Trace("{PersonId} {KindId} {RaiseError} {UpdateOnlyIfExists}", personId, kindId, raiseError, updateOnlyIfExists);
        tblKind kind = objectPropertyKindRepository.GetByKindId(kindId);
        if (updateOnlyIfExists)
        {
            string allIds = string.Join(",", objectIds);
            string propertiesTable = SqlHelpers.GetObjectPropertiesSelect([kind], dbRepository.GetCultureInfo().LCID, false, true);
            objectIds = objectPropertyRepository.LoadByNameForObjects(kind, allIds, propertiesTable).Select(p => p.ObjectId).Distinct().ToList();
        }
        Property templateProp = new()
        {
            KindId = kind.intKindId,
            Name = kind.txtName,
            ColumnName = kind.ColumnName,
            KindDataType = (Kind.DataType)kind.KindDataTypeId,
            Value = value
        };
        string ids = string.Join(",", objectIds);
        objectPropertyRepository.BulkUpdateProperty(templateProp, ids, personId, true);
        foreach (int objectId in objectIds)
        {
            objectPropertyRepository.UpdateCacheAfterValChanged(objectId, kindId);
        }
    }

    /// <summary>
    /// Writes the imported values except the user-type ones, which wait until every row is in
    /// (<see cref="GetDefferedUserTypeProperties"/>).
    /// </summary>
    public void UpdateForImportCsv(int objectId, int personId, IEnumerable<Property> properties)
    {
        Log.Trace("{ObjectId} {PersonId}", objectId, personId);
        foreach (Property property in properties.Where(p => p.KindDataType != Kind.DataType.KindUser))
        {
            tblKind kind = objectPropertyKindRepository.GetByKindId(property.KindId);
            Write(personId, objectId, kind, property.Value, true);
        }
        objectPropertyRepository.UpdateCacheAfterObjectCreated(objectId);
    }

    public IEnumerable<Property> GetDefferedUserTypeProperties(int objectId, int personId, IEnumerable<Property> properties)
    {
        Log.Trace("{ObjectId} {PersonId}", objectId, personId);
        return properties.Where(p => p.KindDataType == Kind.DataType.KindUser)
            .Select(p => { p.ObjectId = objectId; return p; })
            .ToList();
    }

    /// <summary>
    /// A user-type value is the name of a user object; the person responsible for the asset is set
    /// to that user (null when no active user has the name).
    /// </summary>
    public void ImportDeferredUserProperties(IEnumerable<Property> properties, int personId)
    {
        Log.Trace("{PersonId}", personId);
        foreach (Property property in properties)
        {
            objectPropertyRepository.ImportUpdatePersonResponsibleForAsset(property.ObjectId, property.Value?.ToString());
            objectPropertyRepository.UpdateCacheAfterValChanged(property.ObjectId, property.KindId);
        }
    }

    /// <summary>
    /// The values of the kind, or of the kind with <paramref name="kindCode"/> when no kind id is given.
    /// </summary>
    public IEnumerable<tblKindValue> GetValueList(int kindId, int kindCode)
    {
        Log.Trace("{KindId} {KindCode}", kindId, kindCode);
        return kindId > 0
            ? objectPropertyRepository.GetValueList(kindId)
            : objectPropertyRepository.GetValueListByKindCode(kindCode);
    }

    public bool TemplateContains(int classId, tblKind.KindCode kindCode)
    {
        Log.Trace("{ClassId} {KindCode}", classId, kindCode);
        return objectPropertyRepository.GetTemplatePropertiesKinds(classId).Any(k => k.intKindCode == (int)kindCode);
    }

    public IDictionary<tblKind.KindCode, string> GetValuesByKindCodes(int objectId, IEnumerable<tblKind.KindCode> kindCodes)
    {
        Log.Trace("{ObjectId}", objectId);
        return objectPropertyRepository.GetValuesByKindCodes(objectId, kindCodes);
    }

    public IEnumerable<ResponsibleUserModel> GetResponsibleUsers(IEnumerable<int> objectIds)
    {
        Log.Trace("");
        return objectRepository.GetResponsibleUsers(objectIds).ToList();
    }

    /// <summary>
    /// Compares the responsible persons read before a move with the ones now. An object with an
    /// asset-assignment status whose person changed gets the first value of the status list when
    /// it now has a person outside a warehouse (assigned), and loses the status otherwise (returned,
    /// recorded for the person who had it).
    /// </summary>
    public void CheckForAssignedAndReturnedAsset(IEnumerable<ResponsibleUserModel> previousUsers, int personId)
    {
        Log.Trace("{PersonId}", personId);
        var previous = previousUsers.Where(u => u.HasAssetAssignmentStatus).ToDictionary(u => u.ObjectId);
        if (previous.Count == 0)
        {
            return;
        }

        tblKind statusKind = objectPropertyKindRepository.GetByCode(tblKind.KindCode.StatusAssetAssignment);
        string? assignedValue = objectPropertyRepository.GetValueList(statusKind.intKindId).FirstOrDefault()?.txtValue;
        foreach (ResponsibleUserModel current in objectRepository.GetResponsibleUsers(previous.Keys))
        {
            if (current.PersonId == previous[current.ObjectId].PersonId)
            {
                continue;
            }

            bool assigned = current.PersonId != null && !current.IsInWarehouse;
            if (Write(personId, current.ObjectId, statusKind, assigned ? assignedValue : null, true))
            {
                objectPropertyRepository.UpdateCacheAfterValChanged(current.ObjectId, statusKind.intKindId);
            }

            // The return is recorded for the person who had the object (the service's returned-asset notification).
            if (!assigned && previous[current.ObjectId].PersonId is int fromPersonId)
            {
                objectRepository.AddReturnedAsset(current.ObjectId, fromPersonId, personId);
            }
        }
    }

    public void CalculateRequiredPropertyAlert(string objectIds)
    {
        Log.Trace("{ObjectIds}", objectIds);
        objectPropertyRepository.CalculateRequiredPropertyAlert(objectIds, false);
    }

    public IEnumerable<tblKind> GetAllTemplateProperties()
    {
        Log.Trace("");
        return objectPropertyRepository.GetAllTemplatePropertiesKinds();
    }

    public IEnumerable<tblKind> GetTemplateProperties(int classId)
    {
        Log.Trace("{ClassId}", classId);
        return objectPropertyRepository.GetTemplatePropertiesKinds(classId);
    }

    public IEnumerable<tblKind> GetTemplateProperties(IEnumerable<int> classIds)
    {
        Log.Trace("");
        return objectPropertyRepository.GetTemplatePropertiesKinds(classIds);
    }

    /// <summary>
    /// Writes the value in the column of the kind's data type; true when it changed.
    /// </summary>
    private bool Write(int? personId, int objectId, tblKind kind, object? value, bool shouldLog)
    {
        TypedValue typed = ToTyped(kind, value);
        return objectPropertyRepository.Update(personId, objectId, kind.intKindId, typed.Text, typed.Date, typed.Double, typed.Int, shouldLog);
    }

    private static TypedValue ToTyped(tblKind kind, object? value)
    {
        if (value == null)
        {
            return new TypedValue(null, null, null, null);
        }

        return (Kind.DataType)kind.KindDataTypeId switch
        {
            Kind.DataType.KindDate => new TypedValue(null, Convert.ToDateTime(value, CultureInfo.InvariantCulture), null, null),
            Kind.DataType.KindFloat => new TypedValue(null, null, Convert.ToDouble(value, CultureInfo.InvariantCulture), null),
            Kind.DataType.KindUser => new TypedValue(null, null, null, Convert.ToInt32(value, CultureInfo.InvariantCulture)),
            _ => new TypedValue(Convert.ToString(value, CultureInfo.InvariantCulture), null, null, null)
        };
    }

    private record TypedValue(string? Text, DateTime? Date, double? Double, int? Int);
}
