/*
 * Writes tenant audit records of a given message type from key-value properties. The system block
 * is either appended according to a flag or passed in as a model from CreateSystemBlock. It also
 * supplies the NLog diagnostics logger and the logger's name.
 */
using Mimerex.API.Common.Model;
using NLog;

namespace Mimerex.API.Common.Service.Interfaces;

public interface ITenantLogService
{
    void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, bool appendSystemBlock = true);
    void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, AuditSystemBlockModel systemBlock);
    AuditSystemBlockModel CreateSystemBlock();
    ILogger GetDiagnosticsLogger();
    public string GetTenantDiagnosticsLoggerName();
}
