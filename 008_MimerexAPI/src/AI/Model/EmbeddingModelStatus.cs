namespace Mimerex.API.AI.Model;

/// <summary>
/// Disabled is 0, so an unset status reads as disabled. Primary (1) is the model that serves
/// queries, the one the repository reads as the active model; Active and Promoting are the two
/// reindexing states the services name, Reindexing and FastReindexing in the settings page.
/// </summary>
public enum EmbeddingModelStatus
{
    Disabled = 0,
    Primary = 1,
    Reindexing = 2,
    FastReindexing = 3,
    Aborted = 4,
    Enabled = Primary,
    Active = Reindexing,
    Promoting = FastReindexing,
}
