/*
 * Each instance writes the daily-token-limit warning at most once per local calendar day.
 */
using Mimerex.API.AI.Exceptions.ExternalServices;
using NLog;

namespace Mimerex.API.AI.Service.Implementation;
internal class AIAssistantLoggerHelperService : IAIAssistantLoggerHelperService
{
    /// <summary>
    /// MinValue never equals today, so the first call always logs.
    /// </summary>
    private DateTime lastDailyLimitExceededLogDate = DateTime.MinValue;

    public void LogDailyTokenLimitExceeded(ILogger logger, TotalTokenLimitExceededException ex, string message)
    {
        if(lastDailyLimitExceededLogDate != DateTime.Today)
        {
            logger.Warn(ex, message);
            lastDailyLimitExceededLogDate = DateTime.Today;
        }
    }

}
