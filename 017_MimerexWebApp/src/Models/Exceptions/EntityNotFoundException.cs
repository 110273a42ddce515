using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Exceptions;

/// <summary>
/// The record with the given id does not exist (or was removed); the message is the localized
/// "entity was not found" text.
/// </summary>
public class EntityNotFoundException : Exception
{
    public int EntityId { get; }

    public EntityNotFoundException(int entityId) : base(Localization.EntityNotFoundException)
    {
        EntityId = entityId;
    }
}
