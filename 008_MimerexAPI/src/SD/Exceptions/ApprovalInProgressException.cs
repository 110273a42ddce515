/*
 * An Exception subclass that adds no data; each constructor passes its message and inner exception
 * straight to the base class.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class ApprovalInProgressException : Exception
{
    public ApprovalInProgressException() { }
    public ApprovalInProgressException(string message) : base(message) { }
    public ApprovalInProgressException(string message, Exception inner) : base(message, inner) { }
}
