/*
 * Edits one access-right entry of a property definition through the property definition service.
 * When kindRightId is not 0, the two-argument constructor loads that entry and copies it onto the
 * model through the mapper; otherwise it records only KindId. CreateOrUpdate maps the model back,
 * sets the entry id and writes it. Delete removes entries by id, and the view-model methods map in
 * both directions.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions;

public class EditPropertyDefinitionSecurityModel
{
    /// <summary>
    /// The service is resolved when the object is built. Field initializers run before constructor
    /// bodies, so the lookup in the two-argument constructor can already use it.
    /// </summary>
    private readonly IPropertyDefinitionService propertyDefinitionService =
        DIContainerAccessor.Get<IPropertyDefinitionService>();

    public EditPropertyDefinitionSecurityModel()
    {
    }

    public EditPropertyDefinitionSecurityModel(int kindId, int kindRightId)
    {
        if (kindRightId != 0)
        {
            var kindRight = propertyDefinitionService.GetKindRight(kindRightId);
            PropertyDefinitionMapper.ApplyKindRight(kindRight, this);
            KindRightId = kindRightId;
        }
        else
        {
            KindId = kindId;
        }
    }

    public int KindId { get; set; }
    public bool CanRead { get; set; }
    public bool CanModify { get; set; }
    public int RoleId { get; set; }
    public int KindRightId { get; set; }
    public int ClassId { get; set; }
    public PropertyDefinitionSecurityGrid? Grid { get; set; }

    public void CreateOrUpdate()
    {
        var kr = PropertyDefinitionMapper.ToKindRight(this);
        kr.id = KindRightId;
        // A ClassId of 0 is stored as null, so a model with ClassId 0 is written without a class.
        // Any other value, for example 12, is kept.
        kr.ClassId = (kr.ClassId == 0 ? null : kr.ClassId);
        propertyDefinitionService.CreateOrUpdateKindRight(kr);
    }

    public void Delete(IEnumerable<int> ids)
    {
        propertyDefinitionService.DeleteKindRights(ids);
    }

    public EditPropertyDefinitionSecurityViewModel GetViewModel()
    {
        return PropertyDefinitionMapper.ToEditPropertyDefinitionSecurityViewModel(this);
    }

    public static EditPropertyDefinitionSecurityModel? GetFromViewModel(
        EditPropertyDefinitionSecurityViewModel? model)
    {
        return PropertyDefinitionMapper.ToEditPropertyDefinitionSecurityModel(model);
    }
}
