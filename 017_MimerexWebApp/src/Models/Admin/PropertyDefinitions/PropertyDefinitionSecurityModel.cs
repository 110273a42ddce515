/*
 * Gathers what the security page of one property definition needs: a security grid for the kind
 * id, the kind's name and the id itself. GetViewModel then maps them to the view model.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions;

public class PropertyDefinitionSecurityModel
{
    public string? Name { get; set; }
    public int KindId { get; set; }
    public PropertyDefinitionSecurityGrid Grid { get; set; }
    
    private readonly IPropertyDefinitionService propertyDefinitionService = DIContainerAccessor.Get<IPropertyDefinitionService>();

    public PropertyDefinitionSecurityModel(int id)
    {
        Grid = new PropertyDefinitionSecurityGrid(id);
        // Name stays null when no kind has this id; the grid and KindId are still set.
        Name = propertyDefinitionService.GetById(id)?.txtName;
        KindId = id;
    }

    public PropertyDefinitionSecurityViewModel GetViewModel()
    {
        return PropertyDefinitionMapper.ToPropertyDefinitionSecurityViewModel(this);
    }
}
