/*
 * Reads and saves the value list of a property definition. The id constructor copies several
 * values from the kind: the select-only setting, whether values come from another property, that
 * property's id, the stored values and the system flag. GetFromViewModel first parses the posted
 * JSON into the view model's value list and then maps it. UpdateValueList sends the model to the
 * service.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Newtonsoft.Json;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions;

public class PropertyDefinitionValueListModel
{
    public string? Name { get; set; }
    public int KindId { get; set; }
    public int AnotherPropertyId { get; set; }
    public bool OnlySelection { get; set; }
    public bool UseListOfAnotherProperty { get; set; }
    public List<tblKindValue> ValueListValues { get; set; } = new();
    public bool ValueList { get; set; }
    public bool IsSystem { get; set; }

    private readonly IPropertyDefinitionService propertyDefinitionService =
        DIContainerAccessor.Get<IPropertyDefinitionService>();

    public PropertyDefinitionValueListModel()
    {
    }

    public PropertyDefinitionValueListModel(int id)
    {
        var kind = propertyDefinitionService.GetById(id);
        Name = kind.txtName;
        OnlySelection = kind.bSelectOnly;
        // Null flags count as 0, so UseListOfAnotherProperty is false unless the ValueFromKind bit
        // is set. A missing other-property id becomes 0.
        UseListOfAnotherProperty = ((tblKind.KindFlags?)kind.intFlags).GetValueOrDefault().HasFlag(tblKind.KindFlags.ValueFromKind);
        AnotherPropertyId = kind.lintValueKindId.GetValueOrDefault();
        ValueListValues.AddRange(propertyDefinitionService.GetValueListValues(kind.intKindId));
        // ValueList is true only when at least one stored value was loaded; an empty list gives
        // false.
        ValueList = ValueListValues.Any();
        IsSystem = kind.IsSystem;

        KindId = id;
    }

    public void UpdateValueList()
    {
        propertyDefinitionService.UpdateValueList(this);
    }

    public PropertyDefinitionValueListViewModel GetViewModel()
    {
        return PropertyDefinitionMapper.ToPropertyDefinitionValueListViewModel(this);
    }

    public static PropertyDefinitionValueListModel GetFromViewModel(PropertyDefinitionValueListViewModel model)
    {
        model.ValueListValues = JsonConvert.DeserializeObject<List<tblKindValue>>(model.ValueListValuesJson);
        return PropertyDefinitionMapper.ToPropertyDefinitionValueListModel(model);
    }
}
