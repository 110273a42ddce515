namespace Mimerex.API.AM.Model;

/// <summary>
/// One record of an object's history: who did what (Flags holds the string id of the operation)
/// and the objects the operation involved.
/// </summary>
public class ObjectHistoryModel
{
    public int ObjectId { get; set; }
    public int PersonId { get; set; }
    public int Flags { get; set; }
    public int? OpObjectId { get; set; }
    public string OpObjectName { get; set; }
    public int? Op2ObjectId { get; set; }
    public string Op2ObjectName { get; set; }
}
