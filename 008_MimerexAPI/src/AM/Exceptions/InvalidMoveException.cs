using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// An object can not be moved where it was asked to go. FailedObjectIds names the objects that failed, AffectedObjectIds the objects concerned.
/// </summary>
public class InvalidMoveException : Exception
{
    public InvalidMoveException() { }

    public InvalidMoveException(string message) : base(message) { }

    public InvalidMoveException(string message, Exception innerException) : base(message, innerException) { }

    public IEnumerable<int> FailedObjectIds { get; set; }

    public IEnumerable<int> AffectedObjectIds { get; set; }
}
