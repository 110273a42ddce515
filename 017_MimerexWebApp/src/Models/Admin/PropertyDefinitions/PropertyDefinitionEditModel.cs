/*
 * Loads, shows and saves the main settings of a property definition. Get maps a stored kind to
 * this model, or a new blank kind when no id is given. GetViewModel maps the model on and adds the
 * data type choices, the current type as OldDataTypeId, and two value-list checks.
 * GetFromViewModel maps the posted form back, and CreateOrUpdate hands the model to the service
 * and returns its int result.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions;

public class PropertyDefinitionEditModel
{
    public int? Id { get; set; }
    public string? Name { get; set; }
    public int? Order { get; set; }
    public bool IsSystem { get; set; }
    public bool Inherit { get; set; }
    public bool Global { get; set; }
    public bool Unique { get; set; }
    public bool DeleteWhenCopying { get; set; }
    public int DataTypeId { get; set; }
    public string? Category { get; set; }
    public int? Precision { get; set; }
    public bool FromTemplate { get; internal set; }

    public PropertyDefinitionEditViewModel GetViewModel()
    {
        var viewModel = PropertyDefinitionMapper.ToPropertyDefinitionEditViewModel(this);
        viewModel.AllDataTypes = GetDataTypesList();
        // OldDataTypeId keeps the type the form opened with, so GetFromViewModel can restore it
        // when the post carries 0.
        viewModel.OldDataTypeId = viewModel.DataTypeId;

       viewModel.IsUsedForValueList = propertyDefinitionService.IsPropertyUsedAsValueList(Id.GetValueOrDefault());
       // Id.Value is read here, so this call needs an Id; the line above falls back to 0 instead.
       viewModel.HasValueList = propertyDefinitionService.HasValueList(viewModel.Id!.Value);

       return viewModel;
    }

    public static PropertyDefinitionEditModel GetFromViewModel(PropertyDefinitionEditViewModel viewModel)
    {
        var result = PropertyDefinitionMapper.ToPropertyDefinitionEditModel(viewModel);
        // A posted DataTypeId of 0 is replaced: 0 with OldDataTypeId 3 gives 3. Any non-zero
        // value, for example 5, is kept.
        result.DataTypeId = result.DataTypeId == 0 ? viewModel.OldDataTypeId : result.DataTypeId;
        return result;
    }

    private readonly IPropertyDefinitionService propertyDefinitionService =
        DIContainerAccessor.Get<IPropertyDefinitionService>();

    public PropertyDefinitionEditModel Get(int? id)
    {
        var kind = new tblKind();

        if (id.HasValue)
        {
            kind = propertyDefinitionService.GetById(id.Value);
            var res = PropertyDefinitionMapper.ToPropertyDefinitionEditModel(kind);
            // Inherit is the inverse of the NonInherted flag. Null flags become 0, so a kind whose
            // intFlags is null gets Inherit true.
            res.Inherit = !((tblKind.KindFlags?)kind.intFlags).GetValueOrDefault().HasFlag(tblKind.KindFlags.NonInherted);
            return res;
        }

        return PropertyDefinitionMapper.ToPropertyDefinitionEditModel(kind);
    }

    public IEnumerable<SelectListItem> GetDataTypesList()
    {
        // Offers every data type except MultipleObjectClass and marks the one equal to DataTypeId
        // as selected.
        return from x in propertyDefinitionService.GetKindDataTypes()
            where x.KindDataTypeId != (int)KindDataType.KindDataTypeIdEnum.MultipleObjectClass
            select new SelectListItem
            {
                Text = x.DataTypeName, Value = x.KindDataTypeId.ToString(), Selected = x.KindDataTypeId == DataTypeId
            };
    }

    public int CreateOrUpdate() => propertyDefinitionService.CreateOrUpdate(this);
}
