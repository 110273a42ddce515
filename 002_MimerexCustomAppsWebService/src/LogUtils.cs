/*
 * Writes messages to a Windows event log, filtered by the GeneralTraceLevel TraceSwitch, which
 * reads its level from configuration.
 */
using System.Diagnostics;

namespace Mimerex.Custom.Apps.WebService
{
  public static class LogUtils
    {
        private static TraceSwitch GeneralTraceLevelSwitch = new TraceSwitch("GeneralTraceLevel", "Entire application");

        /// Global event log for our components.
        private static EventLog GeneralEventLog = new EventLog("MimerexCustomAppsWebService", ".", "MimerexCustomAppsWebService");

        /// <summary>
        /// A message is written when the switch level is at least the mapped level: with the switch
        /// at Warning, an Error entry (mapped to Error) is written, but an Information entry
        /// (mapped to Info) is not.
        /// </summary>
        public static void LogMessage(string message, EventLogEntryType type)
        {
            /// Try to write all messages even if we are unable to map message type ...
            try
            {
                /// .. write message only when trace level allows
                if (GeneralTraceLevelSwitch.Level.CompareTo(EntryTypeToTraceLevel(type)) >= 0)
                    GeneralEventLog.WriteEntry(message, type);
            }
            catch (System.InvalidOperationException)
            {
                // Writing failed with InvalidOperationException, so the switch is turned Off;
                // because Off ranks below every mapped level, all later messages are skipped
                // rather than retried.
                GeneralTraceLevelSwitch.Level = TraceLevel.Off;
            }
        }
        public static void LogDebugMessage(string message) => LogMessage(message, EventLogEntryType.Information);
        public static void LogWarningMessage(string message) => LogMessage(message, EventLogEntryType.Warning);
        public static void LogErrorMessage(string message) => LogMessage(message, EventLogEntryType.Error);

        private static TraceLevel EntryTypeToTraceLevel(EventLogEntryType EntryType)
        {
            // FailureAudit shares Info with Information, while SuccessAudit and any other type
            // need Verbose.
            if (EntryType == EventLogEntryType.Error)
                return TraceLevel.Error;
            else if (EntryType == EventLogEntryType.Warning)
                return TraceLevel.Warning;
            else if (EntryType == EventLogEntryType.Information)
                return TraceLevel.Info;
            else if (EntryType == EventLogEntryType.FailureAudit)
                return TraceLevel.Info;
            else
                return TraceLevel.Verbose;
        }
    }
}
