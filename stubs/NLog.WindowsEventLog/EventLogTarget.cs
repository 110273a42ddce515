// Stand-in for NLog's EventLogTarget (package NLog.WindowsEventLog, not served here), written from
// its callers in 012_MimerexAgentService: an NLog target of type "EventLog" that writes each
// message to the Windows event log through System.Diagnostics.EventLog (Windows only; elsewhere
// the write fails and NLog reports it in its internal log).
using System.Diagnostics;
using NLog.Layouts;

namespace NLog.Targets;

[Target("EventLog")]
public class EventLogTarget : TargetWithLayout
{
    public Layout Source { get; set; } = AppDomain.CurrentDomain.FriendlyName;

    public string Log { get; set; } = "Application";

    public EventLogTarget()
    {
    }

    public EventLogTarget(string name) : this()
    {
        Name = name;
    }

    protected override void Write(LogEventInfo logEvent)
    {
        var type = logEvent.Level >= LogLevel.Error ? EventLogEntryType.Error
            : logEvent.Level == LogLevel.Warn ? EventLogEntryType.Warning
            : EventLogEntryType.Information;

        using var eventLog = new EventLog(Log) { Source = RenderLogEvent(Source, logEvent) };
        eventLog.WriteEntry(RenderLogEvent(Layout, logEvent), type);
    }
}
