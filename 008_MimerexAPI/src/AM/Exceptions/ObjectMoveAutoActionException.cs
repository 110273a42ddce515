using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A custom app vetoed moving the objects. FailedObjectIds names the objects that failed, AffectedObjectIds the objects concerned.
/// </summary>
public class ObjectMoveAutoActionException : Exception
{
    public ObjectMoveAutoActionException() { }

    public ObjectMoveAutoActionException(string message) : base(message) { }

    public ObjectMoveAutoActionException(string message, Exception innerException) : base(message, innerException) { }

    public IEnumerable<int> FailedObjectIds { get; set; }

    public IEnumerable<int> AffectedObjectIds { get; set; }
}
