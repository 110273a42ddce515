/*
 * Manages the properties (kinds) on a template object: reading one value, adding, editing and
 * removing a property, and keeping each kind's required-classes value check in step with the
 * mandatory flag. Reads go through GetPropertiesTable, which fetches the kinds on the given
 * objects and turns them into an SQL fragment that the repository puts into its query. Add, Edit
 * and Remove open a connection scope and do their writes in one transaction. Edit and Remove
 * handle the responsible-user kind in two steps: they capture the old responsible users of the
 * template's objects before the transaction and check them against the new state after the commit.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure.Exceptions;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Repository.AM;
using ObjectProperty = Mimerex.WebApp.Models.AM.Property.ObjectProperty;

namespace Mimerex.WebApp.Service.AM.Implementation;

public class PropertyService : IPropertyService
{
    /// <summary>
    /// Compared with the definition's intKindCode. A match turns on capturing responsible users
    /// before a write and checking them after the commit.
    /// </summary>
    private const int ResponsibleUserKindCode = 145;

    private IPropertyRepository _PropertyRepository;
    private IPropertyDefinitionService _PropertyDefinitionService;
    private IObjectService _ObjectService;
    private IKindRepository _KindRepository;
    private IObjectTypeRepository _ObjectTypeRepository;
    private IObjectRepository _ObjectRepository;

    public PropertyService(
        IPropertyRepository propertyRepository,
        IPropertyDefinitionService propertyDefinitionService,
        IObjectService objectService,
        IKindRepository kindRepository,
        IObjectTypeRepository objectTypeRepository,
        IObjectRepository objectRepository)
    {
        _PropertyRepository = propertyRepository;
        _PropertyDefinitionService = propertyDefinitionService;
        _ObjectService = objectService;
        _KindRepository = kindRepository;
        _ObjectTypeRepository = objectTypeRepository;
        _ObjectRepository = objectRepository;
    }

    #region CRUD (Functions for Controller, contain logic)

    /// <summary>
    /// Validates both ids and builds the property select fragment for this one object with a where
    /// condition. The caller supplies the column name, unlike the two-argument overload.
    /// </summary>
    public ObjectProperty Get(int objectId, int kindId, string propertyColumnName)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(objectId, nameof(objectId));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(kindId, nameof(kindId));

        string objectTableConditionSql = GetPropertiesTable(objectId, true);
        return _PropertyRepository.Get(objectId, kindId, propertyColumnName, objectTableConditionSql);
    }
    /// <summary>
    /// Looks up the kind definition only to learn its ColumnName, then reads as the other overload
    /// does.
    /// </summary>
    public ObjectProperty Get(int objectId, int kindId)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(objectId, nameof(objectId));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(kindId, nameof(kindId));

        var tblkind = _PropertyDefinitionService.GetById(kindId);
        string objectTableConditionSql = GetPropertiesTable(objectId, true);
        return _PropertyRepository.Get(objectId, kindId, tblkind.ColumnName, objectTableConditionSql);
    }

    /// <summary>
    /// Requires the object to have a class id, because the removal dereferences lintClassId with
    /// the null-forgiving operator.
    /// </summary>
    public void Remove(int objectId, int kindId, bool forceRemove)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(objectId, nameof(objectId));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(kindId, nameof(kindId));

        Node templateNode = _ObjectService.GetById(objectId);
        tblKindLoc kind = _PropertyDefinitionService.GetById(kindId);
        // Without forceRemove, a value filled on any object of the template's class blocks the
        // removal before anything is written.
        if (!forceRemove && _PropertyRepository.IsPropertyFilledOnAnyObject(kindId, templateNode.lintClassId))
        {
            throw new PropertyInUseException(string.Empty);
        }

        //Vlastník aktiva nebo vlastník rezervace se mění na základě vlastnosti Zodpovědný uživatel.
        List<ResponsibleUserModel> assetOldResUsers = new List<ResponsibleUserModel>();
        // Captured before the transaction, so the list holds the owners from before the removal.
        if (kind.intKindCode == ResponsibleUserKindCode)
        {
            IEnumerable<int> objectIdsOfTemplate = _ObjectRepository.GetObjectIdsOfTemplate(templateNode.lintClassId);
            assetOldResUsers = Mimerex.API.AM.ObjectProperty.GetOldResponsibleUsers(objectIdsOfTemplate).ToList();
        }

        // Every write up to CommitTransaction shares one transaction. An exception before that
        // line skips the commit.
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();

            _PropertyRepository.LogRemove(objectId, kindId, kind.KindDataTypeId, PersonPrincipal.CurrentPersonId);
            // Called with nulls for all value arguments, after LogRemove has recorded the removal
            // under the current person.
            _PropertyRepository.Update(PersonPrincipal.CurrentPersonId, objectId, kindId, null, null, null, null);
            _PropertyRepository.RemoveUnify(objectId, kindId);
            //remove the property from the object name template if it is used there
            var objectType = _ObjectTypeRepository.GetById(templateNode.lintClassId!.Value);
            // Replaces every occurrence of the kind's full variable string with an empty string
            // and leaves the surrounding template text as it was. The type is saved again with its
            // name and icon unchanged.
            if (!string.IsNullOrEmpty(objectType.ObjectNameTemplate) && objectType.ObjectNameTemplate.Contains(ObjectTemplateNameVariable.FullString(kind.ColumnName)))
            {
                string template = objectType.ObjectNameTemplate.Replace(ObjectTemplateNameVariable.FullString(kind.ColumnName), string.Empty);
                ObjectType.Edit(objectType.TypeId, objectType.Name, objectType.IconId, template);
            }

            // Refreshes the stored template properties for the kind and the search data under the
            // template's class. These run after the value is cleared.
            _PropertyRepository.spUpdateNodeCust_TemplateProp(kindId);
            _PropertyRepository.UpdateNodeSearch(null, templateNode.lintClassId);

            //update property definitions
            var valueCheckData = new PropertyDefinitionValueCheckModel(kindId);
            // Only a SomeRequired check loses the template's class; for example, ids [3, 7] with
            // class 7 become [3]. Unlike EditCommon, an emptied list does not switch the type to
            // Optional here. Any other check is written back unchanged.
            if (valueCheckData.RequiredClasses != null && valueCheckData.ValueCheckType == KindValueCheckType.SomeRequired)
            {
                if (valueCheckData.RequiredClassesIds.Contains(templateNode.lintClassId!.Value))
                {
                    var requiredIds = valueCheckData.RequiredClassesIds.ToList();
                    requiredIds.Remove(templateNode.lintClassId!.Value);
                    valueCheckData.RequiredClassesIds = requiredIds;
                }
            }
            _PropertyDefinitionService.UpdateValueCheck(valueCheckData);
            scope.CommitTransaction();
        }

        // Runs after the commit, so the check compares the users captured earlier with the state
        // after the removal.
        if (kind.intKindCode == ResponsibleUserKindCode)
        {
            Mimerex.API.AM.ObjectProperty.CheckForAssignedAndReturnedAsset(assetOldResUsers, PersonPrincipal.CurrentPersonId);
        }
    }

    public void Edit(int objectId, int kindId, object value, bool inheritable, bool mandatory)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(objectId, nameof(objectId));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(kindId, nameof(kindId));

        Node templateNode = _ObjectService.GetById(objectId);
        tblKindLoc kind = _PropertyDefinitionService.GetById(kindId);

        string objectTableConditionSql = GetPropertiesTable(objectId, true);
        ObjectProperty originObjectProperty = _PropertyRepository.Get(objectId, kindId, kind.ColumnName, objectTableConditionSql);
        // Both flags are computed before the read copy is modified. They decide whether
        // ChangeInheritable, the name order recalculation and the template-property refresh run.
        bool inheritableChanged = originObjectProperty.Inheritable != inheritable;
        bool valueChanged = originObjectProperty.Value != value;
        originObjectProperty.Inheritable = inheritable;

        //Vlastník aktiva nebo vlastník rezervace se mění na základě vlastnosti Zodpovědný uživatel.
        List<ResponsibleUserModel> assetOldResUsers = new List<ResponsibleUserModel>();
        if (kind.intKindCode == ResponsibleUserKindCode)
        {
            IEnumerable<int> objectIdsOfTemplate = _ObjectRepository.GetObjectIdsOfTemplate(templateNode.lintClassId);
            assetOldResUsers = Mimerex.API.AM.ObjectProperty.GetOldResponsibleUsers(objectIdsOfTemplate).ToList();
        }

        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();
            if (inheritableChanged)
            {
                _PropertyRepository.ChangeInheritable(originObjectProperty, inheritable);
            }

            // The value is written on every edit, keyed by the kind's txtName, whether or not
            // valueChanged is true.
            Mimerex.API.AM.ObjectProperty.Update(PersonPrincipal.CurrentPersonId, originObjectProperty.ObjectId, new Dictionary<string, object> { { kind.txtName!, value } }, inheritableRemove: false);
            //update name template only if kind is in name template and if kind has been changed
            var templateNodeNew = _ObjectService.GetById(objectId);
            var templateObjectType = _ObjectTypeRepository.GetById(templateNodeNew.lintClassId!.Value);

            // Name order is recalculated only when the kind's variable appears in the type's name
            // template and the value changed. A change to the inheritable flag alone skips it.
            if (((!string.IsNullOrEmpty(templateObjectType.ObjectNameTemplate) && templateObjectType.ObjectNameTemplate.Contains(ObjectTemplateNameVariable.FullString(kind.ColumnName))) && valueChanged))
            {
                _PropertyRepository.RecalcNameOrder_Type(originObjectProperty.ObjectId);
            }

            //recalculate Template properties only when necessary
            if (inheritableChanged || valueChanged)
                _PropertyRepository.spUpdateNodeCust_TemplateProp(originObjectProperty.KindId);

            // Runs inside the same transaction, so the mandatory change commits together with the
            // value write.
            EditCommon(originObjectProperty.ObjectId, originObjectProperty.KindId, mandatory);
            scope.CommitTransaction();
        }

        if (kind.intKindCode == ResponsibleUserKindCode)
        {
            Mimerex.API.AM.ObjectProperty.CheckForAssignedAndReturnedAsset(assetOldResUsers, PersonPrincipal.CurrentPersonId);
        }
    }

    /// <summary>
    /// Adds the property and applies the mandatory flag in one transaction. Unlike Edit and Remove,
    /// it validates no ids and has no responsible-user step.
    /// </summary>
    public void Add(int objectId, int kindId, object value, bool inheritable, bool mandatory)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            scope.BeginTransaction();
            Mimerex.API.AM.ObjectProperty.Add(objectId, kindId, value, inheritable);
            EditCommon(objectId, kindId, mandatory);
            scope.CommitTransaction();
        }
    }

    /// <summary>
    /// update ValueCheck (mandatory)
    /// </summary>
    private void EditCommon(int objectId, int kindId, bool mandatory)
    {
        // An AllRequired check is never changed here, whatever mandatory says.
        var valueCheckData = new PropertyDefinitionValueCheckModel(kindId);

        bool valueCheckChanged = false;
        if (valueCheckData.ValueCheckType != KindValueCheckType.AllRequired)
        {
            Node templateObject = _ObjectService.GetById(objectId);
            // Setting mandatory forces SomeRequired and adds the template's class once. For
            // example, ids [3] with class 7 give [3, 7], while class 3 leaves the list unchanged.
            if (mandatory)
            {
                valueCheckData.ValueCheckType = KindValueCheckType.SomeRequired;
                if (valueCheckData.RequiredClassesIds == null)
                {
                    valueCheckData.RequiredClassesIds = new List<int> { templateObject.lintClassId!.Value };
                    valueCheckChanged = true;
                }
                else if (!valueCheckData.RequiredClassesIds.Contains(templateObject.lintClassId!.Value))
                {
                    var requiredClasses = valueCheckData.RequiredClassesIds.ToList();
                    requiredClasses.Add(templateObject.lintClassId!.Value);
                    valueCheckData.RequiredClassesIds = requiredClasses;
                    valueCheckChanged = true;
                }
            }
            else
            {
                // Clearing mandatory affects only a SomeRequired check that lists the class.
                // Removing the last id, as [7] with class 7, leaves an empty list, and the type
                // drops to Optional.
                if (valueCheckData.ValueCheckType == KindValueCheckType.SomeRequired)
                {
                    if (valueCheckData.RequiredClassesIds.Contains(templateObject.lintClassId!.Value))
                    {
                        // Where yields a deferred sequence over the previous list, and Any on the
                        // next line enumerates it.
                        valueCheckData.RequiredClassesIds = valueCheckData.RequiredClassesIds.Where(x => x != templateObject.lintClassId!.Value);
                        if (!valueCheckData.RequiredClassesIds.Any())
                            valueCheckData.ValueCheckType = KindValueCheckType.Optional;
                        valueCheckChanged = true;
                    }
                }
            }

        }
        // The definition is saved only when the required list changed, so calls that change
        // nothing write nothing.
        if (valueCheckChanged)
        {
            _PropertyDefinitionService.UpdateValueCheck(valueCheckData);
        }
    }

    /// <summary>
    /// Rejects non-positive ids before asking the kind repository whether the kind is mandatory on
    /// that object.
    /// </summary>
    public bool IsMandatoryOnObject(int kindId, int objectId)
    {
        if (kindId <= 0)
        {
            throw new ArgumentOutOfRangeException("Parameter kindId must be greater than 0");
        }
        if (objectId <= 0)
        {
            throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");
        }

        return _KindRepository.IsMandatoryOnObject(kindId, objectId);
    }
    #endregion

    #region Kinds
    /// <summary>
    /// Rejects null, empty or whitespace input. The ids travel as one string, in whatever format
    /// GetForObjects expects.
    /// </summary>
    public IEnumerable<tblKind> GetObjectProperties(string objectIds)
    {
        if (string.IsNullOrWhiteSpace(objectIds))
        {
            throw new ArgumentException($"Parameter {nameof(objectIds)} cannot be null or empty.", nameof(objectIds));
        }
        return _PropertyRepository.GetForObjects(objectIds);
    }

    public IEnumerable<NodeProperty> GetAssetPropertiesList(int id, int personId, int localeId, bool isAmAdmin)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(id, nameof(id));

        return _PropertyRepository.GetAssetPropertiesList(id, personId, localeId, isAmAdmin);
    }
    /// <summary>
    /// A localeId of 0 is replaced by the database default locale. The property fragment is built
    /// with a join condition rather than a where condition.
    /// </summary>
    public IEnumerable<object> GetCommonProperties(string objectIds, string query, int localeId = 0)
    {
        if (localeId == 0)
            localeId = tLocale.GetDefaultDbLocaleId();

        string objectTableConditionSql = GetPropertiesTable(objectIds, false, true);
        return _KindRepository.GetCommonProperties(objectIds, query, localeId, objectTableConditionSql);
    }
    public IEnumerable<object> GetDistinctProperties(string objectIds, string query, IEnumerable<int> excludeKindIds, int localeId = 0)
    {
        if (localeId == 0)
            localeId = tLocale.GetDefaultDbLocaleId();

        string objectTableConditionSql = GetPropertiesTable(objectIds, false, true);
        return _KindRepository.GetDistinctProperties(objectIds, query, excludeKindIds, localeId, objectTableConditionSql);
    }

    /// <summary>
    /// Formats the id as a string, so a single object and a list of ids follow the same path.
    /// </summary>
    public string GetPropertiesTable(int objectId, bool useWhereCondition, bool useJoinCondition = false) => GetPropertiesTable(objectId.ToString(), useWhereCondition, useJoinCondition);
    /// <summary>
    /// Fetches the kinds on the objects and has SqlHelpers render them as a select for the current
    /// person's locale, with the requested where or join conditions. Blank ids throw through
    /// GetObjectProperties.
    /// </summary>
    public string GetPropertiesTable(string objectIds, bool useWhereCondition, bool useJoinCondition = false)
    {
        IEnumerable<tblKind> kinds = GetObjectProperties(objectIds);
        return SqlHelpers.GetObjectPropertiesSelect(kinds, PersonPrincipal.CurrentPerson.LocaleId(), useWhereCondition, useJoinCondition);
    }
    #endregion
}
