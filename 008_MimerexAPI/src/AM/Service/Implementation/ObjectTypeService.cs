/*
 * Handles reading and editing object types (classes) by passing each call to the object-class,
 * object and dictionary repositories, the localization service and the automatic device-type
 * service, logging its arguments at trace level first. Edit is the only method that combines them:
 * it reads the type's current data, opens a database scope with a transaction, applies only the
 * fields whose values differ, and commits at the end.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.Context.DB;
using NLog;

namespace Mimerex.API.AM.Service.Implementation;

internal class ObjectTypeService : ServiceBase, IObjectTypeService
{
    private readonly IDbContext dbContext;
    private readonly IObjectClassRepository objectClassRepository;
    private readonly IObjectRepository objectRepository;
    private readonly IDictRepository dictRepository;
    private readonly ILocalizationService localizationService;
    private readonly IAutomaticObjectTypeService automaticObjectTypeService;

    public ObjectTypeService(IDbContext dbContext, IObjectClassRepository objectClassRepository, IObjectRepository objectRepository,
        IDictRepository dictRepository, ILocalizationService localizationService, IAutomaticObjectTypeService automaticObjectTypeService)
    {
        this.dbContext = dbContext;
        this.objectClassRepository = objectClassRepository;
        this.objectRepository = objectRepository;
        this.dictRepository = dictRepository;
        this.localizationService = localizationService;
        this.automaticObjectTypeService = automaticObjectTypeService;
    }

    public GetObjectTypeModel GetTypeData(int id)
    {
        Log.Trace("{Id}", id);
        return objectClassRepository.GetTypeData(id);
    }

    public int? GetDefaultTemplateId(int objectTypeId)
    {
        Log.Trace("{ObjectTypeId}", objectTypeId);
        return objectClassRepository.GetDefaultTemplateId(objectTypeId);
    }

    public int? GetNextDefaultTemplateIdForClass(int classId)
    {
        Log.Trace("{ClassId}", classId);
        return objectClassRepository.GetNextDefaultTemplateIdForClass(classId);
    }

    public void SetDefaultTemplateId(int objectTypeId, int? objectId)
    {
        Log.Trace("{ObjectTypeId} {ObjectId}", objectTypeId, objectId);
        objectClassRepository.SetDefaultTemplateId(objectTypeId, objectId);
    }

    public void Edit(int id, string name, int? iconId, string? objectNameTemplate)
    {
        Log.Trace("{Id} {Name} {IconId} {ObjectNameTemplate}", id, name, iconId, objectNameTemplate);

        // The original data is read before the scope opens, so each comparison below checks the
        // new values against the stored ones and not against partly applied updates.
        var originalObjectType = objectClassRepository.GetTypeData(id);
        using(var scope = dbContext.GetScope())
        {
            // The name, icon and template updates run in one transaction, and the commit is
            // reached only if none of them throws.
            scope.BeginTransaction();

            // The name is compared to the stored one, so an id of 5000 or below never changes its
            // name, even when a different name is passed.
            if (id > 5000 && originalObjectType.Name != name) //only for user types
            {
                dictRepository.UpdateTypeName(id, name);
                // After a rename, the ClassName column of tblClass for this class id is marked so
                // its localized text is refreshed.
                localizationService.MarkNeedUpdate("tblClass", "ClassName", classId: id);
            }
            if (originalObjectType.IconId != iconId)
            {
                // The new icon is passed to the object repository by type id, so objects of this
                // type are updated along with the type.
                objectRepository.UpdateIconByType(id, iconId);
            }
            // The new name template is stored only when the type has a default template, because
            // the recalculation that follows is keyed by that template's id.
            if(originalObjectType.ObjectNameTemplate != objectNameTemplate && originalObjectType.DefaultTemplateId != null)
            {
                objectClassRepository.UpdateObjectNameTemplate(id, objectNameTemplate);
                objectClassRepository.RecalcObjectName_Type(originalObjectType.DefaultTemplateId.Value);
            }

            scope.CommitTransaction();
        }
    }

    public int GetDeviceTypeId(string hostname, string model, int chassisTypesId)
    {
        Log.Trace("{Hostname} {Model} {ChassisTypesId}", hostname, model, chassisTypesId);
        return automaticObjectTypeService.GetAutomaticDeviceTypeId(hostname, model, chassisTypesId);
    }

    /// <summary>
    /// This is the same recalculation Edit runs after a template change, offered here for a
    /// template id given by the caller.
    /// </summary>
    public void RecalcObjectName_Type(int objectTemplateId)
    {
        objectClassRepository.RecalcObjectName_Type(objectTemplateId);
    }
}
