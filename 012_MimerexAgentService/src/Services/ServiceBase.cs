/*
 * Gives every derived service one shared logger, typed for ServiceBase, which the protected
 * constructor stores once.
 */
using System.Security.Cryptography;
using static Mimerex.AgentService.Utils.CmdLine;

namespace Mimerex.AgentService.Services;

public abstract class ServiceBase
{
    protected readonly ILogger<ServiceBase> logger;

    protected ServiceBase(ILogger<ServiceBase> logger)
    {
        this.logger = logger;
    }
}
