using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// The value of a unique property is already held by another object.
/// </summary>
public class PropertyValueViolatesUniquenessException : Exception
{
    public PropertyValueViolatesUniquenessException(string message) : base(message) { }
}
