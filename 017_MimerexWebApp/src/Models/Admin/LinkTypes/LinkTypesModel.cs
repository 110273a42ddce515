/*
 * Bridges the link-type edit view model and NodeRelationType, delegating storage to its own
 * ObjectRelationService instance. Saving passes the mapped type and its custom field columns in
 * one call. Loading reads the type and its custom fields in two separate calls.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;

namespace Mimerex.WebApp.Models.Admin.LinkTypes;

public class LinkTypesModel : NodeRelationType
{
    readonly IObjectRelationService objectRelationService = new ObjectRelationService();

    public LinkTypesModel() { }

    public void CreateOrUpdate(EditLinkTypeViewModel model)
    {
        var linkTypeModel = LinkTypeMapper.ToNodeRelationType(model);

        // Select is deferred, so these rows are built, and linkTypeModel.id is read, only when the
        // sequence is enumerated.
        var customFields = model.CustomFields.Select(cf => new NodeRelationTypeColumn()
        {
            ColumnId = cf.ColumnId,
            IsMandatory = cf.IsMandatory,
            NodeRelationTypeId = linkTypeModel.id
        });

        objectRelationService.CreateOrUpdateType(linkTypeModel, customFields);
    }

    public void Delete(int id)
    => objectRelationService.DeleteType(id);

    public EditLinkTypeViewModel ToEditLinkTypeViewModel(int id)
    {
        var model = objectRelationService.GetTypeById(id);
        var result = LinkTypeMapper.ToEditLinkTypeViewModel(model);

        // ToList materializes the custom fields before the view model is returned.
        result.CustomFields = objectRelationService.GetCustomFields(id).ToList();

        return result;
    }
}
