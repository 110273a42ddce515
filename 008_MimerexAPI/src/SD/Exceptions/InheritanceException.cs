/*
 * An Exception subclass that adds no data; its constructors forward an optional message and inner
 * exception to the base.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class InheritanceException : Exception
{
    public InheritanceException() { }
    public InheritanceException(string message) : base(message) { }
    public InheritanceException(string message, Exception inner) : base(message, inner) { }
}
