/*
 * Exception type the agent service throws for its own runtime errors, for example a missing REST
 * API URL.
 */
using System;

namespace Mimerex.AgentService.Exceptions;

class AgentServiceException : Exception
{
    public AgentServiceException()
    { }

    public AgentServiceException(string message) : base(message)
    { }

    public AgentServiceException(string message, Exception innerException) : base(message, innerException)
    { }
}
