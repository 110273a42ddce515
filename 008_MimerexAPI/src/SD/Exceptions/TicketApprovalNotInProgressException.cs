/*
 * An Exception subclass that adds no data; its three constructors pass an optional message and
 * inner exception to the base Exception.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class TicketApprovalNotInProgressException : Exception
{
    public TicketApprovalNotInProgressException() { }
    public TicketApprovalNotInProgressException(string message) : base(message) { }
    public TicketApprovalNotInProgressException(string message, Exception inner) : base(message, inner) { }
}
