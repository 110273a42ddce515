/*
 * An Exception subclass that adds no data; its three constructors only pass a message and an inner
 * exception to the base class.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class ApprovalException : Exception
{
    public ApprovalException() { }
    public ApprovalException(string message) : base(message) { }
    public ApprovalException(string message, Exception inner) : base(message, inner) { }
}
