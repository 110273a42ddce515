/*
 * View models for the property definition admin screens: a list page wrapping a grid, a read-only
 * detail view, an edit form, popups for security rights, value checks and value lists, and two
 * suggestion row models. Apart from GetValueCheckString they only carry data. Collections are
 * created empty at construction, so views can enumerate them without null checks.
 * PropertyDefinitionSecurityViewModel.Grid and the edit form's AllDataTypes stay null until a
 * caller assigns them.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.KindDataType;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Resources;

using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.Admin;

public class PropertyDefinitionsViewModels
{
    public PropertyDefinitionsGrid Grid { get; set; }
    
    /// <summary>
    /// Creates the grid eagerly, so the list view receives a non-null Grid even when the model
    /// comes from the parameterless constructor, as with model binding.
    /// </summary>
    public PropertyDefinitionsViewModels()
    {
        Grid = new PropertyDefinitionsGrid();
    }
}

public class PropertyDefinitionDetailViewModel
{
    public int KindId { get; set; }

    public string PropertyName { get; set; }
    
    public string DataType { get; set; }
    
    public string Precision { get; set; }

    public KindDataTypeIdEnum KindDataType { get; set; }

    public bool SelectionOnly { get; set; }

    public string UsingListOfPropertyName { get; set; }
    
    public KindValueCheckType ValueCheckType { get; set; }
    
    public string Category { get; set; }
    
    public bool IsUnique { get; set; }
    
    /// <summary>
    /// Maps the three known check types to localized labels. Any other value, such as an integer
    /// cast to KindValueCheckType outside those three, yields an empty string instead of throwing.
    /// </summary>
    public string GetValueCheckString()
    {
        return ValueCheckType switch
        {
            KindValueCheckType.Optional => Localization.OptionalFeminine,
            KindValueCheckType.AllRequired => Localization.MandatoryInAllObjectsKinds,
            KindValueCheckType.SomeRequired => Localization.MandatoryInObjectsOfSomeKinds,
            _ => string.Empty
        };
    }

    public List<ObjectKindListItem> UsedInObjectKinds { get; set; } = new();

    public List<ObjectKindSecurityListItem> KindSecurity { get; set; } = new();

    public List<ObjectKindListItem> UsedInObjectRules { get; set; } = new();

    public List<ObjectKindListItem> ValueCheckRequiredObjects { get; set; } = new();
    
    public List<string> ValueList { get; set; } = new();
}

public class PropertyDefinitionEditViewModel
{
    public bool Popup { get; set; }
    public int? Id { get; set; }
    
    public string Name { get; set; }
    
    public int? Order { get; set; }
    public bool Inherit { get; set; }
    public bool Global { get; set; }
    public bool Unique { get; set; }
    
    public bool DeleteWhenCopying { get; set; }
    
    public bool IsSystem { get; set; }
    
    public int DataTypeId { get; set; }
    
    public int OldDataTypeId { get; set; }
    
    public string Category { get; set; }

    public int? Precision { get; set; }
    
    public bool IsUsedForValueList { get; set; }

    /// <summary>
    /// These are the options for the data type dropdown. They are not initialized here, so a caller
    /// fills them before rendering.
    /// </summary>
    public IEnumerable<SelectListItem> AllDataTypes { get; set; }
    
    public bool FromTemplate { get; set; }
    
    public bool HasValueList { get; set; }
}

public class PropertyDefinitionSecurityViewModel
{
    public bool Popup { get; set; } = false;
    public string Name { get; set; }
    public int KindId { get; set; }

    public PropertyDefinitionSecurityGrid Grid { get; set; }
}

public class EditPropertyDefinitionSecurityViewModel
{
    public int KindId { get; set; }
    public bool CanRead { get; set; }
    public bool CanModify { get; set; }
    public int? RoleId { get; set; }
    public int KindRightId { get; set; }
    public int? ClassId { get; set; }
}

public class PropertyDefinitionValueCheckViewModel
{
    public bool Popup { get; set; }
    public string Name { get; set; }
    public int KindId { get; set; }
    
    public string RequiredClasses { get; set; }
    public KindValueCheckType ValueCheckType { get; set; }

    public List<SuggestDictModel> RequiredClassesSuggests { get; set; } = new List<SuggestDictModel>();
}

public class PropertyDefinitionValueListViewModel
{
    public bool Popup { get; set; }
    public string Name { get; set; }
    public int KindId { get; set; }
    public int AnotherPropertyId { get; set; }
    public bool OnlySelection { get; set; }
    public bool UseListOfAnotherProperty { get; set; }
    public bool ValueList { get; set; }
    public bool IsSystem { get; set; }
    /// <summary>
    /// ValueListValues starts as an empty list and ValueListValuesJson as null. This class never
    /// derives one from the other.
    /// </summary>
    public List<tblKindValue> ValueListValues { get; set; } = new List<tblKindValue>();
    public string ValueListValuesJson { get; set; }
}

/// <summary>
/// Inherits BaseTileModel. Its Id is nullable, unlike the template suggestion model below, whose Id
/// is a plain int.
/// </summary>
public class SuggestPropertyKindModel : BaseTileModel
{
    public int? Id { get; set; }
    public string Name { get; set; }
}

public class SuggestPropertyKindTemplateModel
{
    public int Id { get; set; }
    public int DataTypeId { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Each new template suggestion is visible and has row type Result until a caller sets
    /// otherwise.
    /// </summary>
    public bool Visible { get; set; } = true;

    public Models.SuggestionRowType RowType { get; set; } = Models.SuggestionRowType.Result;

}
