using Microsoft.Extensions.Logging;

namespace Mimerex.Asset.Lib.Repository
{
    /// <summary>
    /// Base of the asset library's repositories: they log through the logger they are given and
    /// take their connections from MimerexContext.
    /// </summary>
    internal abstract class RepositoryBase
    {
        protected readonly ILogger logger;

        protected RepositoryBase(ILogger logger)
        {
            this.logger = logger;
        }
    }
}
