using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A property the cybersecurity checks need is missing on the object; the message names it.
/// </summary>
public class MissingCybersecurityPropertyException : Exception
{
    public MissingCybersecurityPropertyException(string message) : base(message) { }
}
