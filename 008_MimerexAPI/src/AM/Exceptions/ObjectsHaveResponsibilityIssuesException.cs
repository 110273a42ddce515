using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// The operation would leave objects with responsibility issues. FailedObjectIds names the objects that failed, AffectedObjectIds the objects concerned.
/// </summary>
public class ObjectsHaveResponsibilityIssuesException : Exception
{
    public ObjectsHaveResponsibilityIssuesException() { }

    public ObjectsHaveResponsibilityIssuesException(string message) : base(message) { }

    public ObjectsHaveResponsibilityIssuesException(string message, Exception innerException) : base(message, innerException) { }

    public IEnumerable<int> FailedObjectIds { get; set; }

    public IEnumerable<int> AffectedObjectIds { get; set; }
}
