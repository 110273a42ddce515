/*
 * Reads and saves the value-check setting of a property definition. The id constructor loads the
 * kind's name and check type. For SomeRequired only, it also loads the required objects as suggest
 * entries plus their distinct ids. UpdateValueCheck first turns the RequiredClasses text into ids
 * and then passes the model to the service, so RequiredClasses must be set beforehand, for example
 * from the view model.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions;

using API.Utils;

public class PropertyDefinitionValueCheckModel
{
    private readonly IPropertyDefinitionService propertyDefinitionService =
        DIContainerAccessor.Get<IPropertyDefinitionService>();

    public PropertyDefinitionValueCheckModel()
    {
    }

    public PropertyDefinitionValueCheckModel(int id)
    {
        var kind = propertyDefinitionService.GetById(id);

        // kind.txtName is read without a null check, so the id must belong to an existing kind.
        Name = kind.txtName;
        KindId = id;
        ValueCheckType = propertyDefinitionService.GetKindValueCheckSettings(id);

        if (ValueCheckType == KindValueCheckType.SomeRequired)
        {
            RequiredClassesSuggests = PropertyDefinitionMapper.ToSuggestDictModelList(propertyDefinitionService
                .GetKindValueCheckRequiredObjects(id).ToList());
            // Entries without an Id are dropped and repeats are removed: ids 4, 4, null, 7 give 4,
            // 7.
            RequiredClassesIds = RequiredClassesSuggests.Where(x => x.Id.HasValue).Select(x => x.Id!.Value).Distinct().ToList();
        }
    }

    public string? Name { get; set; }
    public int KindId { get; set; }
    public KindValueCheckType ValueCheckType { get; set; }

    public IEnumerable<int> RequiredClassesIds { get; set; }

    public List<SuggestDictModel> RequiredClassesSuggests { get; set; } = [];

    public string RequiredClasses { get; set; }


    public PropertyDefinitionValueCheckViewModel GetViewModel()
    {
        return PropertyDefinitionMapper.ToPropertyDefinitionValueCheckViewModel(this);
    }

    public static PropertyDefinitionValueCheckModel GetFromViewModel(PropertyDefinitionValueCheckViewModel model)
    {
        return PropertyDefinitionMapper.ToPropertyDefinitionValueCheckModel(model);
    }

    public void UpdateValueCheck()
    {
        RequiredClassesIds = RequiredClasses.ToIntList();
        propertyDefinitionService.UpdateValueCheck(this);
    }
}
