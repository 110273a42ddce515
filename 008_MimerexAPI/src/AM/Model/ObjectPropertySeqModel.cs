namespace Mimerex.API.AM.Model;

/// <summary>
/// A property of an object in a subtree whose value comes from an id sequence.
/// </summary>
public class ObjectPropertySeqModel
{
    public int SeqId { get; set; }
    public int KindId { get; set; }
    public int NodeId { get; set; }
}
