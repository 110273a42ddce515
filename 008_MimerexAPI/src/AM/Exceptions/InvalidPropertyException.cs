using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A property value that can not be stored (unknown, too long, nothing to update).
/// </summary>
public class InvalidPropertyException : Exception
{
    public InvalidPropertyException() { }

    public InvalidPropertyException(string message) : base(message) { }

    public InvalidPropertyException(string message, Exception innerException) : base(message, innerException) { }
}
