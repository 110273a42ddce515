namespace Mimerex.API.AI.Model;

/// <summary>
/// Disabled is 0, so an unset status reads as disabled.
/// </summary>
public enum EmbeddingModelStatus
{
    Disabled = 0,
    Active = 1,
    Reindexing = 2,
    FastReindexing = 3,
    Aborted = 4,
}
