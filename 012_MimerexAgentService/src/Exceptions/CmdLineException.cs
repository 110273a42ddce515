/*
 * Exception type for command-line errors, with the standard message and inner-exception
 * constructors.
 */
using System;

namespace Mimerex.AgentService.Exceptions;

public class CmdLineException : Exception
{
    public CmdLineException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public CmdLineException(string message) : base(message)
    {
    }

    public CmdLineException()
    {
    }
}
