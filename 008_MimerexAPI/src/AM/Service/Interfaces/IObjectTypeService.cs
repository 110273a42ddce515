/*
 * Declares object type operations: reading type data, getting, stepping to and setting a nullable
 * default template id, editing a type, resolving a device type id from hostname, model and chassis
 * type, and recalculating names for a template.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service.Interfaces;

public interface IObjectTypeService
{
    GetObjectTypeModel GetTypeData(int id);

    int? GetDefaultTemplateId(int objectTypeId);

    Task<int?> GetDefaultTemplateIdAsync(int objectTypeId, CancellationToken cancellationToken);

    int? GetNextDefaultTemplateIdForClass(int classId);

    void SetDefaultTemplateId(int objectTypeId, int? objectId);

    void Edit(int id, string name, int? iconId, string? objectNameTemplate);

    int GetDeviceTypeId(string hostname, string model, int chassisTypesId);

    void RecalcObjectName_Type(int objectTemplateId);
}
