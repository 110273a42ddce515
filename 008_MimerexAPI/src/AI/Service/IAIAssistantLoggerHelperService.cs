/*
 * Logs a token-limit overrun through the caller's NLog logger, with the exception and a message.
 */
using Mimerex.API.AI.Exceptions.ExternalServices;
using NLog;

namespace Mimerex.API.AI.Service
{
    internal interface IAIAssistantLoggerHelperService
    {
        void LogDailyTokenLimitExceeded(ILogger logger, TotalTokenLimitExceededException ex, string message);
    }
}
