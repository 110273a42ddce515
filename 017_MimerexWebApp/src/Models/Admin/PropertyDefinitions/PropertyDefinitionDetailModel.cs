/*
 * Builds the read-only detail of a property definition from several service calls. Get loads the
 * kind and maps it. It then fills the security entries, using object kinds, using rules and
 * value-list texts, adds required objects for the SomeRequired check type only, and copies data
 * type, category, precision and uniqueness from the loaded row. If the kind is missing, Get
 * returns an otherwise empty model whose PropertyName holds the localized not-found message. Get
 * returns a new model and leaves the instance it is called on unchanged.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions;

public class ObjectKindListItem
{
    public int Id { get; set; }
    public int IconId { get; set; }
    public string? Name { get; set; }
}

public class ObjectKindSecurityListItem
{
    public bool CanModify { get; set; }
    public bool CanRead { get; set; }
    public string? RoleName { get; set; }
}

public class PropertyDefinitionDetailModel
{
    public int KindId { get; set; }
    public string? DataType { get; set; }
    public KindDataType.KindDataTypeIdEnum KindDataType { get; set; }
    public int? Precision { get; set; }
    public string? PropertyName { get; set; }

    public bool IsSystem { get; set; }

    /// <summary>
    /// These lists start empty so that Get can append to them without null checks.
    /// </summary>
    public List<ObjectKindListItem> UsedInObjectKinds { get; set; } = new();

    public List<ObjectKindListItem> UsedInObjectRules { get; set; } = new();

    public bool SelectionOnly { get; set; }
    public string? UsingListOfPropertyName { get; set; }
    public int? ValueListOfAnotherKindId { get; set; }

    public List<ObjectKindListItem> ValueCheckRequiredObjects { get; set; } = new();

    public KindValueCheckType ValueCheckType { get; set; }

    public List<ObjectKindSecurityListItem> KindSecurity { get; set; } = new();

    public List<string> ValueList { get; set; } = new();
    public string? Category { get; set; }
    public bool IsUnique { get; set; }

    public PropertyDefinitionDetailViewModel GetViewModel()
    {
        return PropertyDefinitionMapper.ToPropertyDefinitionDetailViewModel(this);
    }

    private readonly IPropertyDefinitionService propertyDefinitionService =
        DIContainerAccessor.Get<IPropertyDefinitionService>();

    public PropertyDefinitionDetailModel Get(int id)
    {
        var kind = propertyDefinitionService.GetById(id);
        if (kind == null) return new PropertyDefinitionDetailModel { PropertyName = Localization.RecordDoesNotExist };

        var result = PropertyDefinitionMapper.ToPropertyDefinitionDetailModel(kind);

        result.KindSecurity.AddRange(propertyDefinitionService.GetKindSecurity(id));
        result.UsedInObjectKinds.AddRange(propertyDefinitionService.GetKindUsage(id,
            PersonPrincipal.CurrentPerson.LocaleId()));
        result.UsedInObjectRules.AddRange(propertyDefinitionService.GetKindRuleUsage(id));
        result.ValueCheckType = propertyDefinitionService.GetKindValueCheckSettings(id);
        result.ValueList.AddRange(propertyDefinitionService.GetValueListValues(id)?.Select(x => x.txtValue)!);
        // The stored data type id is cast straight to the enum. An id with no matching member
        // still casts, giving an unnamed enum value.
        result.KindDataType = (KindDataType.KindDataTypeIdEnum)kind.KindDataTypeId;
        result.Category = kind.Category;
        result.Precision = kind.Precision;
        result.IsUnique = kind.bolUnique;

        // ValueListOfAnotherKindId comes from the mapper. When it is set, the other kind is loaded
        // only for its name, which stays null if that kind is not found.
        if (result.ValueListOfAnotherKindId.HasValue)
            result.UsingListOfPropertyName = propertyDefinitionService.GetById(result.ValueListOfAnotherKindId.Value)?.txtName;


        // Required objects apply only to the SomeRequired check type, so every other type leaves
        // ValueCheckRequiredObjects empty.
        if (result.ValueCheckType == KindValueCheckType.SomeRequired)
            result.ValueCheckRequiredObjects.AddRange(propertyDefinitionService.GetKindValueCheckRequiredObjects(id));

        return result;
    }
}
