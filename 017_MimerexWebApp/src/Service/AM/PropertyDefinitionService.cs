/*
 * Manages property definitions (kinds): it loads them with a locale fallback, reports where they
 * are used or restricted, and writes their settings, value lists, value checks and access rights
 * through the injected repositories. CreateOrUpdate and Delete open a ConnectionScope and put
 * their writes in one transaction. When an existing kind changes data type, CreateOrUpdate also
 * converts its stored values through the property repository. GetById is the shared loader that
 * the write methods use to fetch the current kind before changing it. Access-right writes are
 * followed by an AuditLog record.
 */
using System.Diagnostics.CodeAnalysis;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.MimerexModule;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using Mimerex.WebApp.Models.AM.Property;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Service.AM
{
  public class PropertyDefinitionService : IPropertyDefinitionService
  {
    /// <summary>
    /// Data type ids are compared with model.DataTypeId and kind.KindDataTypeId to decide which
    /// fields to keep and which conversion procedure to run. Any other id passes through
    /// CreateOrUpdate without a conversion.
    /// </summary>
    private const int StringDataTypeId = 1;
    private const int DateTimeDataTypeId = 2;
    private const int FloatDataTypeId = 3;

    /// <summary>
    /// This key is passed to ProfileValue.Delete whenever CreateOrUpdate changes a kind's category.
    /// </summary>
    private const string PropViewStateRegPath = "Software\\ALC\\MIMEREX Asset Management\\Layout\\Console\\CEpPropView.State";

    private IKindRepository _kindRepository;
    private IKindRightRepository _kindRightRepository;
    private IKindValueRepository _kindValueRepository;
    private ILogRepository _logRepository;
    private IPropertyRepository _propertyRepository;
    private IRequiredClassKindRepository _requiredClassKindRepository;
    private IMimerexModuleService _mimerexModuleService;

    public PropertyDefinitionService(IKindRepository kindRepository, IKindRightRepository kindRightRepository, IKindValueRepository kindValueRepository, ILogRepository logRepository, IPropertyRepository propertyRepository, IRequiredClassKindRepository requiredClassKindRepository, IMimerexModuleService mimerexModuleService)
    {
      _kindRepository = kindRepository;
      _kindRightRepository = kindRightRepository;
      _kindValueRepository = kindValueRepository;
      _logRepository = logRepository;
      _propertyRepository = propertyRepository;
      _requiredClassKindRepository = requiredClassKindRepository;
      _mimerexModuleService = mimerexModuleService;
    }

    /// <summary>
    /// Returns Kind
    /// </summary>
    /// <param name="kindId"></param>
    /// <returns></returns>
    public tblKindLoc GetById(int kindId, int localeId = 0)
    {
      // Ids of zero or below are rejected before any repository call. A localeId of 0 falls back
      // to the default database locale, while any other value, including a negative one, is passed
      // on unchanged.
      if (kindId <= 0)
      {
        throw new ArgumentOutOfRangeException("Parameter kindId must be greater than 0");
      }

      if (localeId == 0)
      {
        localeId = tLocale.GetDefaultDbLocaleId();
      }

      return _kindRepository.GetById(kindId, localeId);
    }

    /// <summary>
    /// Get all things that uses property definition
    /// </summary>
    /// <param name="kindId"></param>
    /// <returns></returns>
    public IEnumerable<ObjectKindListItem> GetKindUsage(int kindId, int localeId)
    {
      return _kindRepository.GetKindUsage(kindId, localeId);
    }

    /// <summary>
    /// Get all things that uses property definition in automation rules
    /// </summary>
    /// <param name="kindId"></param>
    /// <returns></returns>
    public IEnumerable<ObjectKindListItem> GetKindRuleUsage(int kindId)
    {
      // get list of modules that are not in Automation Pilot
      var modules = _mimerexModuleService.GetModulesOutsideAutopilot();
      return _kindRepository.GetKindRuleUsage(kindId, modules);
    }

    /// <summary>
    /// Get all things that specific property definition is restricted of
    /// </summary>
    /// <param name="kindId"></param>
    /// <returns></returns>
    public IEnumerable<ObjectKindSecurityListItem> GetKindSecurity(int kindId)
    {
      return _kindRepository.GetKindSecurity(kindId);
    }

    /// <summary>
    /// List of object classes that has required this property
    /// </summary>
    /// <param name="kindId"></param>
    /// <returns></returns>
    public IEnumerable<ObjectKindListItem> GetKindValueCheckRequiredObjects(int kindId)
    {
      return _requiredClassKindRepository.GetKindValueCheckRequiredObjects(kindId);
    }

    /// <summary>
    /// This ValueCheck settings is set for object class not for particular kind
    /// </summary>
    /// <param name="kindId"></param>
    /// <returns></returns>
    public KindValueCheckType GetKindValueCheckSettings(int kindId)
    {
      return _requiredClassKindRepository.GetKindValueCheckSettings(kindId);
    }

    public IEnumerable<tblKindValue> GetValueListValues(int kindId)
    {
      return _kindValueRepository.GetValueListValues(kindId);
    }

    public IEnumerable<KindDataType> GetKindDataTypes()
    {
      return _kindRepository.GetKindDataTypes();
    }

    /// <summary>
    /// Update or create kind
    /// </summary>
    /// <param name="model"></param>
    public int CreateOrUpdate(PropertyDefinitionEditModel model)
    {
      // The null check runs before the connection scope is opened, so invalid input never acquires
      // a scope.
      if (model == null)
      {
        throw new ArgumentNullException($"Parameter model must not be NULL.");
      }

      var result = 0;
      using (var scope = ConnectionScope.Get())
      {
        tblKind kind;
        // A null or non-positive Id means a new kind. Otherwise the stored kind is loaded with the
        // default locale, and its name is compared before the name is overwritten below.
        if (model.Id != null
            && model.Id > 0)
        {
          // get kind from database
          kind = GetById(model.Id.Value);

          // remove localization for translation in All Languages page if name was changed
          if (kind.txtName != model.Name)
          {
            _kindRepository.MarkLocalizationNeedsUpdate(model.Id.Value);
          }
        }
        else
        {
          kind = new tblKind();
        }

        // A null or empty category is stored as null, so the category comparison below treats
        // empty input the same as having no category.
        var category = String.IsNullOrEmpty(model.Category) ? null : model.Category.UnifyListWhitespaces();

        kind.txtName = model.Name;
        kind.intOrder = model.Order;
        kind.bolGlobalScope = model.Global;
        kind.bolUnique = model.Unique;
        kind.CleanValueByCopying = model.DeleteWhenCopying;
        // Inherit is inverted into the NoInherit flag: turning Inherit off sets the flag and
        // turning it on clears it. A kind left with no flags has intFlags 0, which
        // ReturnNullIfZero turns into null.
        kind.intFlags = AddOrRemoveFlag(kind.intFlags, !model.Inherit, tblKind.KindFlags.NoInherit);
        kind.intFlags = ReturnNullIfZero(kind.intFlags);
        // ColumnName is derived from the name only while intKindId is 0, that is, for new kinds,
        // so renaming an existing kind keeps its column.
        kind.ColumnName = kind.intKindId == 0 ? GetName(model.Name) : kind.ColumnName;        // can't change ColumnName
        
        // Precision is kept only for float kinds, and lintValueKindId only for string kinds. Any
        // other type clears both.
        kind.Precision = model.DataTypeId == FloatDataTypeId ? model.Precision : null;
        kind.lintValueKindId = model.DataTypeId == StringDataTypeId ? kind.lintValueKindId : null;

        // This comparison runs before Category is overwritten. A changed category deletes the
        // profile value under PropViewStateRegPath.
        if (kind.Category != category)
        {
          var key = PropViewStateRegPath;
          ProfileValue.Delete(key, null, null, null, false);
        }

        kind.Category = category;

        // The transaction starts after the in-memory field changes, so only the conversion, the
        // order shift and the create or update calls are inside it.
        scope.BeginTransaction();

        // process datatype change
        if (kind.KindDataTypeId != model.DataTypeId
            && kind.intKindId != 0)
        {
          var backUpName = _kindRepository.GetBackUpName(kind.intKindId);
          if (model.DataTypeId == FloatDataTypeId)
          {
            _propertyRepository.spConvertPropertiesToFloat(kind.intKindId, backUpName);
          }

          if (model.DataTypeId == DateTimeDataTypeId)
          {
            _propertyRepository.spConvertPropertiesToDate(kind.intKindId, backUpName);
          }

          if (model.DataTypeId == StringDataTypeId)
          {
            _propertyRepository.spConvertPropertiesToNvarchar(kind.intKindId, backUpName);
          }

          kind.bSelectOnly = false; // in case of convert to different type then selection has to be removed
        }

        kind.KindDataTypeId = model.DataTypeId;

        //update order of kinds if new item is going to be inserted between existing records
        if (_kindRepository.KindWithThisOrderAlreadyExist(kind.intKindId, kind.intOrder))
        {
          _kindRepository.UpdateOrderFromOrderUp(kind.intOrder);
        }

        if (kind.intKindId == 0)
        {
          // AddNodeCustColumn and InsertDefaultValuesForNewKind read kind.intKindId after Create,
          // so they depend on Create setting the new id on the entity.
          _kindRepository.Create(kind);

          //Insert Column Name in table CustCol
          _kindRepository.AddNodeCustColumn(kind.intKindId);

          _kindRightRepository.InsertDefaultValuesForNewKind(kind.intKindId);
        }
        else
        {
          _kindRepository.Update(kind);
        }

        scope.CommitTransaction();
        result = kind.intKindId;
      }

      return result;
    }

    /// <summary>
    /// Builds a column name ending in "$". With base column X: if X exists, the candidate becomes
    /// X1; then, while the candidate plus "$" exists, the suffix counts up, so if X1$ also exists
    /// the result is X2$. If X is free but X$ exists, the loop moves straight to X2 and returns
    /// X2$.
    /// </summary>
    private string GetName(string name)
    {
      var column = StringExtensions.ToDbColumnName(name);

      var tempName = column;
      int i = 1;
      if (_propertyRepository.ColumnNameExists(tempName))
      {
        tempName = $"{column}{i}";
      }

      // avoid situation in which is exactly same name in kindInherit table as unique index created on it with "$"
      while (_propertyRepository.ColumnNameExists(tempName + "$"))
      {
        i++;
        tempName = $"{column}{i}";
      };

      return tempName + "$";
    }

    /// <summary>
    /// Maps 0 to null and returns every other value, including null, unchanged.
    /// </summary>
    private int? ReturnNullIfZero(int? value)
    {
      if (value == 0)
      {
        return null;
      }
      return value;
    }
    /// <summary>
    /// A null flag set counts as 0. For example, adding a flag to null returns just that flag's
    /// value, and removing a flag from null returns 0.
    /// </summary>
    private int AddOrRemoveFlag(int? flagsToChange, bool add, tblKind.KindFlags flag)
    {
      var flags = (tblKind.KindFlags)(flagsToChange ?? 0);
      if (add)
      {
        flags |= flag;
      }
      else
      {
        flags &= ~flag;
      }
      return (int)flags;
    }

    public KindRight GetKindRight(int kindRightId)
    {
      return _kindRightRepository.GetById(kindRightId);
    }
    public string GetBackUpName(int kindId)
    {
      return _kindRepository.GetBackUpName(kindId);
    }
    public void CreateOrUpdateKindRight(KindRight model)
    {
      // The audit entries are built from the model before the write. CanRead and CanModify show
      // "Yes" only when the value is exactly 1, and any other value shows "No".
      var dictionary = new List<KeyValuePair<string, string>>
      {
        new KeyValuePair<string, string>("Group Id", model.RoleId.ToString()),
        new KeyValuePair<string, string>("Can read", model.CanRead == 1 ? "Yes" : "No"),
        new KeyValuePair<string, string>("Can modify", model.CanModify == 1 ? "Yes" : "No"),
        new KeyValuePair<string, string>("Object type Id", model.ClassId.ToString()),
        new KeyValuePair<string, string>("Property Id", model.KindId.ToString()),
      };

      // An id of 0 marks a new right, and the audit message type follows the same branch.
      if (model.id == 0)
      {
        _kindRightRepository.Create(model);
        // audit; date, width, class, property, group, action
        AuditLog.LogAuditRecord(AuditLog.MessageType.PropertyRightsCreated, dictionary, true);
      }
      else
      {
        _kindRightRepository.Update(model);
        // audit; Changes access rights of properties: date, width, property, prstaff, access actions and new value; just for specific staff
        AuditLog.LogAuditRecord(AuditLog.MessageType.PropertyRightsChanged, dictionary, true);
      }
    }

    public void DeleteKindRights(IEnumerable<int> ids)
    {
      // All ids are joined into a single comma-separated audit entry, so ids 3, 7 and 9 give
      // "3,7,9".
      var dictionary = new List<KeyValuePair<string, string>>
      {
        new KeyValuePair<string, string>("Property rights Ids", string.Join(',', ids)),
      };

      _kindRightRepository.DeleteBulk(ids);
      // audit; deleted rights: date, width, property, prstaff, action rights; just for specific staffs
      AuditLog.LogAuditRecord(AuditLog.MessageType.PropertyRightsDeleted, dictionary, true);
    }

    public void UpdateValueCheck(PropertyDefinitionValueCheckModel model)
    {
      // Required classes are kept only for SomeRequired. For any other check type, the kind's list
      // of mandatory classes is cleared.
      if (model.ValueCheckType != KindValueCheckType.SomeRequired)
      {
        _requiredClassKindRepository.DeleteMandatoryClasses(model.KindId);
      }
      else
      {
        _requiredClassKindRepository.UpdateMandatoryClasses(model.RequiredClassesIds, model.KindId);
      }

      // The required-value flag is true only for AllRequired. The recalculation runs last, so it
      // sees both the updated class list and the updated flag.
      _kindRepository.UpdateRequiredValueType(model.KindId, model.ValueCheckType == KindValueCheckType.AllRequired);
      _requiredClassKindRepository.RecalcRequiredPropertyValueCheck_TemplateProp(model.KindId);
    }

    public IEnumerable<object> SuggestPropertyKinds(string sample, int localeId = 0, int? specificKindDataTypeId = null, bool isValueList = false)
    {
      // Uses the same locale fallback as GetById: 0 becomes the default database locale.
      if (localeId == 0)
      {
        localeId = tLocale.GetDefaultDbLocaleId();
      }
      return _kindRepository.SuggestPropertyKinds(sample, localeId, specificKindDataTypeId, isValueList);
    }

    public void UpdateValueList(PropertyDefinitionValueListModel model)
    {
      var kind = GetById(model.KindId, 0);

      // The ValueList flag is set when the kind has its own list or borrows another property's
      // list, and it is cleared otherwise.
      kind.intFlags = AddOrRemoveFlag(kind.intFlags, (model.UseListOfAnotherProperty || model.ValueList), tblKind.KindFlags.ValueList);
      // The borrowed list id is stored only when UseListOfAnotherProperty is on and
      // AnotherPropertyId is non-zero; otherwise it is null.
      kind.lintValueKindId = model.AnotherPropertyId == 0 || !model.UseListOfAnotherProperty ? null : model.AnotherPropertyId;
      // System kinds keep their current select-only setting. Other kinds become select-only only
      // when OnlySelection is set and some list is in use.
      kind.bSelectOnly = kind.IsSystem ? kind.bSelectOnly : model.OnlySelection && (model.UseListOfAnotherProperty || model.ValueList);
      // remove values - custom option could be changed
      _kindValueRepository.DeleteValues(model.KindId);

      // Values are inserted again only for an own list. With a borrowed list or no list, the kind
      // is left with no values after the delete above.
      if (model.ValueList)
      {
        foreach (var value in model.ValueListValues)
        {
          _kindValueRepository.InsertValue(value);
        }
      }

      // The kind row is saved only after its values have been replaced.
      _kindRepository.Update(kind);
    }

    public bool NameOfPropertyAlreadyExists(int kindId, string name)
    {
      // The name is lowercased before the check, and a null name is passed on as null.
      return _kindRepository.NameAlreadyExist(kindId, name?.ToLower());
    }

    /// <summary>
    /// Returns false without changing anything if the kind is a system kind, is used anywhere for
    /// the current person's locale, or serves as another kind's value list. These checks run before
    /// the transaction begins.
    /// </summary>
    public bool Delete(int kindId)
    {
      using (var scope = ConnectionScope.Get())
      {
        var details = GetById(kindId);
        if (details.IsSystem)
        {
          return false;
        }

        var usages = GetKindUsage(kindId, PersonPrincipal.CurrentPerson.LocaleId());
        if (usages.Any())
        {
          return false;
        }
        else if (_kindRepository.IsUsedAsValueListInAnotherKind(kindId))
        {
          return false;
        }

        // Log entries, values and rights are removed before the kind itself, all in one
        // transaction, and true is returned only after the commit.
        scope.BeginTransaction();
        _logRepository.SetRemovedDateForKind(kindId);
        _logRepository.RemoveReferenceForKind(kindId);
        _kindValueRepository.DeleteValues(kindId);
        _kindRightRepository.DeleteAllRightsForKind(kindId);
        _kindRepository.Delete(kindId);
        scope.CommitTransaction();
        return true;
      }
    }

    public bool IsPropertyCommon(int kindId, string nodeIds)
    {
      return _kindRepository.IsPropertyCommon(kindId, nodeIds);
    }

    public string GetCommonPropertyValue(int kindId, List<int> nodeIds)
    {
      return _kindRepository.GetCommonPropertyValue(kindId, nodeIds);
    }

    public DateTime InitCommonPropertyDateValue(string value)
    {
      DateTime result;
      // Accepts day.month.year with no time, or month/day/year with a 24-hour time, using the
      // invariant culture and allowing inner whitespace. Any other text, including null, yields
      // the current UTC time rather than an exception.
      if (DateTime.TryParseExact(value,
        new[] { "dd.MM.yyyy", "MM/dd/yyyy HH:mm:ss" },
        System.Globalization.CultureInfo.InvariantCulture,
        System.Globalization.DateTimeStyles.AllowInnerWhite,
        out result))
      {
        return result;
      }
      else
      {
        return DateTime.UtcNow;
      }
    }

    public async Task<IEnumerable<string>> GetPropertyCategoriesAsync()
    {
      var categories = await _kindRepository.GetCategoriesAsync();
      return categories;
    }

    public async Task<IEnumerable<tblKind>> GetPropertyNamesFromCategoryAsync(string category)
    {
      var propNames = await _kindRepository.GetPropertiesByCategoryAsync(category);
      return propNames;
    }
    public bool IsPropertyUsedAsValueList(int kindId)
    {
      return _kindRepository.IsPropertyUsedAsValueList(kindId);
    }
    public bool HasValueList(int kindId)
    {
      return _kindRepository.HasValueList(kindId);
    }
  }
}
