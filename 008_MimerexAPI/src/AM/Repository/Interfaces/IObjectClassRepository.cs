/*
 * Reads object classes and their templates, both as vClass views and as tblClass rows, and manages
 * the default template per object type, object name templates and adding missing properties to the
 * AM template. Lookups go by name, id, set of ids or object id; several return int? where a class
 * may have no default template or lowest object.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using Mimerex.API.AM.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectClassRepository
{
    IEnumerable<vClass> GetByNames(IEnumerable<string> classNames);
    vClass GetById(int classId);
    IEnumerable<vClass> GetByIds(IEnumerable<int> classIds);
    GetObjectTypeModel GetTypeData(int id);
    IEnumerable<tblClass> GetAll();
    int? GetLowestClassObjectId(int classId);
    int GetByObjectId(int objectId);
    int? GetDefaultTemplateId(int objectTypeId);
    void SetDefaultTemplateId(int objectTypeId, int? objectId);
    void UpdateObjectNameTemplate(int id, string objectNameTemplate);
    void RecalcObjectName_Type(int objectTemplateId);
    int? GetNextDefaultTemplateIdForClass(int classId);
    /// <summary>
    /// kindCodes is a single string, and a sync twin with the same arguments follows.
    /// </summary>
    Task AddMissingPropsToAmTemplateAndUnifyAsync(int classId, string kindCodes, CancellationToken cancellationToken);
    void AddMissingPropsToAmTemplateAndUnify(int classId, string kindCodes);
    IEnumerable<ObjectClass> GetTypes();
    /// <summary>
    /// Takes the ClassCode enum from tblClass rather than an int class id.
    /// </summary>
    int GetDefaultTemplateNodeId(Mimerex.API.Common.Model.Database.tblClass.ClassCode classId);
    int Create(string name, tblClass cls);
    tblClass GetByName(string className);
    Task<int?> GetDefaultTemplateIdAsync(int objectTypeId, CancellationToken cancellationToken);
}
