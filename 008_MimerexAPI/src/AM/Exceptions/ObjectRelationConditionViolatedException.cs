using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// An object relation breaks a condition of its relation type.
/// </summary>
public class ObjectRelationConditionViolatedException : Exception
{
    public ObjectRelationConditionViolatedException() { }

    public ObjectRelationConditionViolatedException(string message) : base(message) { }

    public ObjectRelationConditionViolatedException(string message, Exception innerException) : base(message, innerException) { }
}
