using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A property value is not of the property's data type (a date or number that does not parse).
/// </summary>
public class InvalidPropertyValueTypeException : Exception
{
    public InvalidPropertyValueTypeException(string message) : base(message) { }
}
