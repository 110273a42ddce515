/*
 * An Exception subclass that adds no data; its constructors forward an optional message and inner
 * exception to the base.
 */
using System;

namespace Mimerex.API.SD.Exceptions;

public class TeamsNotificationException : Exception
{
    public TeamsNotificationException()
    {
    }

    public TeamsNotificationException(string message) : base(message)
    {
    }

    public TeamsNotificationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
