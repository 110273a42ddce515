using Microsoft.Extensions.Logging;

namespace Mimerex.Asset.Lib.Services
{
    /// <summary>
    /// Base of the asset library's services: they log through the logger they are given.
    /// </summary>
    public abstract class ServiceBase
    {
        protected readonly ILogger logger;

        protected ServiceBase(ILogger logger)
        {
            this.logger = logger;
        }
    }
}
