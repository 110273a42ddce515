// A replacement for the Rebex libraries, written for this project: the logging types of the
// Rebex namespace that the Mimerex mail clients take (LogLevel, ILogWriter, LogWriterBase).
using System;

namespace Rebex
{
    /// <summary>How much a client writes to its log writer.</summary>
    public enum LogLevel
    {
        Verbose = 0,
        Debug = 10000,
        Info = 20000,
        Error = 30000,
        Off = 40000,
    }

    /// <summary>Receives a client's log entries.</summary>
    public interface ILogWriter
    {
        LogLevel Level { get; set; }
        void Write(LogLevel level, Type objectType, int objectId, string area, string message);
        void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length);
    }

    /// <summary>A log writer that filters by <see cref="Level"/> and hands each entry to <see cref="WriteMessage"/>.</summary>
    public abstract class LogWriterBase : ILogWriter
    {
        protected LogWriterBase()
        {
            Level = LogLevel.Info;
        }

        public LogLevel Level { get; set; }

        public virtual void Write(LogLevel level, Type objectType, int objectId, string area, string message)
        {
            if (level < Level)
                return;
            WriteMessage($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {objectType?.Name}({objectId}) {area}: {message}");
        }

        public virtual void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
        {
            if (level < Level)
                return;
            Write(level, objectType, objectId, area, message + " (" + length + " bytes)");
        }

        protected virtual void WriteMessage(string message)
        {
        }
    }
}
