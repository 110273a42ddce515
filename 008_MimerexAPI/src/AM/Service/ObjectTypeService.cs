/*
 * Serves object-type (class) data: most methods log their arguments and pass straight through to
 * the object-class repository, while device-type detection is handed to the automatic object-type
 * service. Edit is the only method with its own logic. It reads the stored type data first. Then,
 * in one transaction, it applies only the changes that differ from that snapshot: the type name
 * with its localization flag, the icon on objects of the type, and the object name template.
 * Finally it recalculates object names from the default template when their result can change.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service;

internal class ObjectTypeService : ServiceBase, IObjectTypeService
{
    private readonly IDbContext dbContext;
    private readonly IObjectClassRepository objectClassRepository;
    private readonly IObjectRepository objectRepository;
    private readonly IDictRepository dictRepository;
    private readonly ILocalizationService localizationService;
    private readonly IAutomaticObjectTypeService automaticObjectTypeService;

    public ObjectTypeService(
        IDbContext dbContext,
        IObjectClassRepository objectClassRepository,
        IObjectRepository objectRepository,
        IDictRepository dictRepository,
        ILocalizationService localizationService,
        IAutomaticObjectTypeService automaticObjectTypeService
    )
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
        Log.Trace(id);
        return objectClassRepository.GetTypeData(id);
    }

    public int? GetDefaultTemplateId(int objectTypeId)
    {
        Log.Trace(objectTypeId);
        return objectClassRepository.GetDefaultTemplateId(objectTypeId);
    }

    public async Task<int?> GetDefaultTemplateIdAsync(int objectTypeId, CancellationToken cancellationToken)
    {
        Log.Trace(objectTypeId);
        return await objectClassRepository.GetDefaultTemplateIdAsync(objectTypeId, cancellationToken);
    }

    public int? GetNextDefaultTemplateIdForClass(int classId)
    {
        Log.Trace(classId);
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

        // The snapshot is read before the scope opens, and every update below runs only when the
        // new value differs from it.
        GetObjectTypeModel data = objectClassRepository.GetTypeData(id);

        using IConnectionScope scope = dbContext.GetScope();

        // The rename, icon and template updates share this transaction, which is committed only
        // after all of them have run without throwing.
        scope.BeginTransaction();

        // A rename is applied only to types with an id above 5000; for example, id 5001 with a new
        // name is renamed, but id 12 keeps its stored name whatever name is passed.
        bool nameChanged = id > 5000 && data.Name != name;

        if (nameChanged)
        {
            dictRepository.UpdateTypeName(id, name);

            // Marks the ClassName column of this tblClass row as needing its localization
            // refreshed after the rename.
            localizationService.MarkNeedUpdate("tblClass", "ClassName", id);
        }

        if (data.IconId != iconId)
        {
            objectRepository.UpdateIconByType(id, iconId);
        }

        bool templateChanged = data.ObjectNameTemplate != objectNameTemplate;

        // A changed template is stored only when the type has a default template; for a type
        // without one, the new template is not written.
        if (templateChanged && data.DefaultTemplateId.HasValue)
        {
            objectClassRepository.UpdateObjectNameTemplate(id, objectNameTemplate);
        }

        // Check if ObjectName contains any rule based on the object type
        bool templateContainsObjectTypeRule = nameChanged && !templateChanged
            && objectNameTemplate != null && objectNameTemplate.Contains(TemplateExtensions.Wrap("ObjectType"));

        // Names are recalculated in two cases: the template itself changed, or the type was
        // renamed and the unchanged template contains the wrapped ObjectType rule, so names built
        // from the type name pick up the new name.
        if ((templateChanged || templateContainsObjectTypeRule) && data.DefaultTemplateId.HasValue)
        {
            objectClassRepository.RecalcObjectName_Type(data.DefaultTemplateId.Value);
        }

        scope.CommitTransaction();
    }

    public int GetDeviceTypeId(string hostname, string model, int chassisTypesId)
    {
        Log.Trace(hostname, model, chassisTypesId);
        return automaticObjectTypeService.GetAutomaticDeviceTypeId(hostname, model, chassisTypesId);
    }

    public void RecalcObjectName_Type(int objectTemplateId)
    {
        objectClassRepository.RecalcObjectName_Type(objectTemplateId);
    }
}
