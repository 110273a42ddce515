using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A property named in a request (by name, id or value id) does not exist; the message names it.
/// </summary>
public class MissingPropertyException : Exception
{
    public MissingPropertyException(string message) : base(message) { }
}
