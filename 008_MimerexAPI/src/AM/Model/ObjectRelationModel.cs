namespace Mimerex.API.AM.Model;

/// <summary>
/// Names for messages about a relation between two objects: the relation type's begin and end
/// names and the two objects' names (ObjectRelationRepository.GetRelationNames).
/// </summary>
public class ObjectRelationModel
{
    /// <summary>NodeRelationType.BeginName.</summary>
    public string BeginRelationName { get; set; }

    /// <summary>NodeRelationType.EndName.</summary>
    public string EndRelationName { get; set; }

    /// <summary>"BeginName - EndName".</summary>
    public string RelationFullName { get; set; }

    /// <summary>Name of the begin object; null when the object does not exist.</summary>
    public string BeginObjectName { get; set; }

    /// <summary>Name of the end object; null when the object does not exist.</summary>
    public string EndObjectName { get; set; }
}
