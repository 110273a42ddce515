/*
 * Carries one object rule for the admin pages: its flags, name, description, condition text, and
 * its sources, objects to move and destination. Nothing here reads or fills these properties;
 * other code sets them.
 */
using Mimerex.API.Common.Model.Database;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Admin.ObjectRules;

public class ObjectDetail
{
    public int Id { get; set; }
    public int? TemplateNodeId { get; set; }
    public bool IsType { get; set; }
    public int IconId { get; set; }
    public string? Name { get; set; }
    
}

public class ObjectRuleModel
{
    public int Id { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsCertified { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Source, ObjectsToMove and Destination hold full ObjectDetail entries, while SourceIds,
    /// ObjectsToMoveIds and DestinationId hold bare ids, and this class does not keep the two forms
    /// in step.
    /// </summary>
    public List<ObjectDetail>? Source { get; set; }
    public List<ObjectDetail>? ObjectsToMove { get; set; }
    public ObjectDetail? Destination { get; set; }
    public string? Condition { get; set; }
    public bool AnySource { get; set; }
    public bool MoveAnyObject { get; set; }
    public int? DestinationId { get; set; }
    public List<int>? SourceIds { get; set; }
    public List<int>? ObjectsToMoveIds { get; set; }
    public List<int>? TypeIdsAccToClassOrigin { get; set; }
    public List<int>? TypeIdsAccToClassDest { get; set; }
}
