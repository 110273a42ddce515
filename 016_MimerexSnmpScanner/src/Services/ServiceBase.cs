namespace Mimerex.Snmp.Scanner.Services
{
    /// <summary>
    /// Base class for API services.
    /// </summary>
    public abstract class ServiceBase
    {
        /// <summary>
        /// A logger instance.
        /// </summary>
        protected readonly ILogger<ServiceBase> logger;

        /// <summary>
        /// Initializes typed <see cref="ServiceBase"/> class instance.
        /// </summary>
        /// <param name="logger"></param>
        protected ServiceBase(ILogger<ServiceBase> logger)
        {
            // ILogger<T> is covariant, so a derived service can pass its own typed logger and keep
            // its own category.
            this.logger = logger;
        }
    }
}
