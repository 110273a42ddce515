/*
 * Holds the logger that derived services receive through this constructor.
 */
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Interfaces;

public abstract class ServiceBase
{
    protected readonly ILogger<ServiceBase> logger;

    protected ServiceBase(ILogger<ServiceBase> logger)
    {
        this.logger = logger;
    }
}
