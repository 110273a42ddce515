/*
 * Logs an exceeded daily token limit through the caller's NLog logger, together with the exception
 * and a message.
 */
using Mimerex.API.AI.Exceptions.ExternalServices;
using NLog;

namespace Mimerex.API.AI.Service.Interfaces;

internal interface IAIAssistantLoggerHelperService
{
    void LogDailyTokenLimitExceeded(ILogger logger, TotalTokenLimitExceededException ex, string message);

}
