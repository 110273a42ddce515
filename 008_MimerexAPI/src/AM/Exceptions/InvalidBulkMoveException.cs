using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// Some of the objects moved together could not be moved. FailedObjectIds names the objects that failed, AffectedObjectIds the objects concerned.
/// </summary>
public class InvalidBulkMoveException : Exception
{
    public InvalidBulkMoveException() { }

    public InvalidBulkMoveException(string message) : base(message) { }

    public InvalidBulkMoveException(string message, Exception innerException) : base(message, innerException) { }

    public IEnumerable<int> FailedObjectIds { get; set; }

    public IEnumerable<int> AffectedObjectIds { get; set; }
}
