using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model;

/// <summary>
/// A property kind whose values a class generates from an id sequence.
/// </summary>
public class SequenceKindModel
{
    public SequenceKindModel(int seqId, tblKind kind)
    {
        this.seqId = seqId;
        this.kind = kind;
    }

    public int seqId { get; }

    public tblKind kind { get; }
}
