/*
 * Base for repositories that holds their shared logger and traces each repository's construction.
 */
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository.Interfaces;

public abstract class RepositoryBase
{
    protected readonly ILogger<RepositoryBase> logger;

    protected RepositoryBase(ILogger<RepositoryBase> logger)
    {
        this.logger = logger;
        logger.LogTrace("Repository created");
    }
}
