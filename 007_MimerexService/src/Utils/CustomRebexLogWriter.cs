using Microsoft.Extensions.Logging;
using NLog;

namespace Mimerex.Service.Utils
{
    /// <summary>
    /// Hands the mail clients' log entries to NLog (logger "Rebex").
    /// </summary>
    public class CustomRebexLogWriter : Rebex.LogWriterBase
    {
        private static readonly Logger RebexLogger = LogManager.GetLogger("Rebex");

        public CustomRebexLogWriter(Rebex.LogLevel level)
        {
            Level = level;
        }

        /// <summary>
        /// Everything when TraceRebex is set, the debug entries when the caller logs at debug,
        /// otherwise the informational ones.
        /// </summary>
        public static Rebex.LogLevel GetRebexLogLevel(bool traceRebex, Microsoft.Extensions.Logging.ILogger logger)
        {
            if (traceRebex)
                return Rebex.LogLevel.Verbose;

            return logger != null && logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug)
                ? Rebex.LogLevel.Debug
                : Rebex.LogLevel.Info;
        }

        protected override void WriteMessage(string message)
        {
            RebexLogger.Info(message);
        }
    }
}
