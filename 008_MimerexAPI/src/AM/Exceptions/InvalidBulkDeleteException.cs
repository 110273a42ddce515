using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// Some of the objects removed together could not be removed. FailedObjectIds names the objects that failed, AffectedObjectIds the objects concerned.
/// </summary>
public class InvalidBulkDeleteException : Exception
{
    public InvalidBulkDeleteException() { }

    public InvalidBulkDeleteException(string message) : base(message) { }

    public InvalidBulkDeleteException(string message, Exception innerException) : base(message, innerException) { }

    public IEnumerable<int> FailedObjectIds { get; set; }

    public IEnumerable<int> AffectedObjectIds { get; set; }
}
