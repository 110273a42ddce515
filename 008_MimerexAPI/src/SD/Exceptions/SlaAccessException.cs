/*
 * An Exception subclass that adds no data; its constructors only forward a message and an inner
 * exception to the base.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class SlaAccessException : Exception
{
    public SlaAccessException() { }
    public SlaAccessException(string message) : base(message) { }
    public SlaAccessException(string message, Exception inner) : base(message, inner) { }
}
