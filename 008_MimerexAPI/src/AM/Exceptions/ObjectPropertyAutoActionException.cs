using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// An automatic action run on a property change refused the change; the message is its error.
/// </summary>
public class ObjectPropertyAutoActionException : Exception
{
    public ObjectPropertyAutoActionException(string message) : base(message) { }
}
