using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// The same relation between the objects exists already; DuplicateRelationId is its id.
/// </summary>
public class ObjectRelationAlreadyExistsException : ObjectRelationConditionViolatedException
{
    public ObjectRelationAlreadyExistsException(string message, int duplicateRelationId) : base(message)
    {
        DuplicateRelationId = duplicateRelationId;
    }

    public int DuplicateRelationId { get; }
}
