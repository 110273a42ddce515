/*
 * An Exception subclass that adds no members of its own; its three constructors pass an optional
 * message and inner exception unchanged to the base Exception.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class CantResolveTicketInsufficientRightsException : Exception
{
    public CantResolveTicketInsufficientRightsException() { }
    public CantResolveTicketInsufficientRightsException(string message) : base(message) { }
    public CantResolveTicketInsufficientRightsException(string message, Exception inner) : base(message, inner) { }
}
