/*
 * Declares operations on object types: creating, checking whether a name exists, deleting,
 * handling the default template, and changing the type of existing nodes, including unifying their
 * properties to a template, logging the change and setting icons. Members are synchronous except
 * GetSpecificClassSuggestionsAsync.
 */
using Mimerex.WebApp.Models.Objects;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IObjectTypeRepository
{
    void UpdateNodeClass(int nodeId, int? iconId, int classId);
    bool ClassNameExists(string className);
    int Insert(string name, bool computer, int typeId);

    void Delete(int? classId);
    /// <summary>
    /// template defaults to true when the caller omits it.
    /// </summary>
    int ObjectTypeOccurence(int id, bool template = true);
    bool IsDefaultTemplate(int id);
    ObjectTypeModel GetById(int typeId);
    void UpdateDefaultTemplate(int typeId, int nodeId, bool isDefaultTeplate);
    int? GetTemplateNodeId(int typeId);

    /// <summary>
    /// Compares one node with a template node; the result rows are dynamic.
    /// </summary>
    IEnumerable<dynamic> MissingPropertiesVsTemplate(int nodeId, int templateNodeId);

    void UnifyNodesPropertiesToTemplate(IEnumerable<int> nodeIds, int templateNodeId, int personId);

    void LogDeletedProperties(IEnumerable<int> nodeIds, int newTypeId, int personId);

    bool IsComputer(int typeId);

    void LogTypeChange(int nodeId, int currentTypeId, int newTypeId, int personId);

    void RemoveLicAndDetForComputers(IEnumerable<int> nodeIds);

    /// <summary>
    /// GetNodesToEdit takes node ids as a string, while the neighbouring members take
    /// IEnumerable&lt;int&gt;.
    /// </summary>
    IEnumerable<dynamic> GetNodesToEdit(string nodeIds);

    bool AnyNonComputerNodes(IEnumerable<int> nodeIds);
    void UpdateProps(int typeId, IEnumerable<int> nodesToEditStr, bool isAMAdmin);
    IEnumerable<dynamic> GetNodesForUnification(IEnumerable<int> nodesToEditStr, bool isAMAdmin);
    void SetNodesIcon(IEnumerable<int> nodeIds, int? templateIcon);
    void LogTypeChangeOnNodes(IEnumerable<int> nodeIds, int newTypeId, int personId);
    void CopyTypeProperties(int typeId, int newTypeId);
    Task<IEnumerable<dynamic>> GetSpecificClassSuggestionsAsync(IEnumerable<int> classIds, CancellationToken cancellationToken = default);
}
