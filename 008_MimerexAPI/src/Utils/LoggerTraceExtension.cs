using NLog;

namespace Mimerex.API
{
    /// <summary>
    /// The argument-free Log.Trace() the services and repositories write on entering a method: it
    /// logs an empty trace message, as their Log.Trace("") calls do.
    /// </summary>
    internal static class LoggerTraceExtension
    {
        public static void Trace(this ILogger logger) => logger.Trace(string.Empty);
    }
}
