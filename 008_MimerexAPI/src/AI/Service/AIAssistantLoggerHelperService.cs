/*
 * Logs a daily token limit exception as a warning at most once per local calendar day, keeping the
 * last logged date in instance state and dropping repeats.
 */
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Service.Interfaces;
using NLog;

namespace Mimerex.API.AI.Service;

internal class AIAssistantLoggerHelperService : IAIAssistantLoggerHelperService
{
    private DateTime lastDailyLimitExceededLogDate = DateTime.MinValue;

    public void LogDailyTokenLimitExceeded(ILogger logger, TotalTokenLimitExceededException ex, string message)
    {
        if (lastDailyLimitExceededLogDate != DateTime.Today)
        {
            logger.Warn(ex, message);
            lastDailyLimitExceededLogDate = DateTime.Today;
        }
    }
}
