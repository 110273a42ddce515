using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// The objects are used in object rules. FailedObjectIds names the objects that failed, AffectedObjectIds the objects concerned.
/// </summary>
public class ObjectsUsedInRulesException : Exception
{
    public ObjectsUsedInRulesException() { }

    public ObjectsUsedInRulesException(string message) : base(message) { }

    public ObjectsUsedInRulesException(string message, Exception innerException) : base(message, innerException) { }

    public IEnumerable<int> FailedObjectIds { get; set; }

    public IEnumerable<int> AffectedObjectIds { get; set; }
}
