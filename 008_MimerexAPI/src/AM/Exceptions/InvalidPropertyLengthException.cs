using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A property value does not fit the property (too long a text, a number out of form); the message
/// says what is expected.
/// </summary>
public class InvalidPropertyLengthException : Exception
{
    public InvalidPropertyLengthException(string message) : base(message) { }
}
