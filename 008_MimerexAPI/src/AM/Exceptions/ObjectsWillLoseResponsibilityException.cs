using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// The operation would make objects lose their responsible persons. FailedObjectIds names the objects that failed, AffectedObjectIds the objects concerned.
/// </summary>
public class ObjectsWillLoseResponsibilityException : Exception
{
    public ObjectsWillLoseResponsibilityException() { }

    public ObjectsWillLoseResponsibilityException(string message) : base(message) { }

    public ObjectsWillLoseResponsibilityException(string message, Exception innerException) : base(message, innerException) { }

    public IEnumerable<int> FailedObjectIds { get; set; }

    public IEnumerable<int> AffectedObjectIds { get; set; }
}
