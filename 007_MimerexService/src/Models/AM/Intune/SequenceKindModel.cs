using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Models.AM.Intune;

/// <summary>
/// A generated property of an object: the id sequence (tblIdSeq) that fills it and its kind.
/// </summary>
public class SequenceKindModel(int sequenceId, tblKind kind)
{
    public int sequenceId { get; } = sequenceId;

    public tblKind kind { get; } = kind;
}
