/*
 * Logs an exception at info, warning or error level, chosen by the caller.
 */
using System;


namespace Mimerex.Apps.Utils
{
    public interface ILogger
    {
        public void LogInfoMessage(Exception ex);
        public void LogWarningMessage(Exception ex);
        public void LogErrorMessage(Exception ex);
    }
}
