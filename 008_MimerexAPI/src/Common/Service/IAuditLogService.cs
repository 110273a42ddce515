/*
 * Contract for writing audit records of a given message type with key/value properties, optionally
 * with a system block, which it can also create separately.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model;

namespace Mimerex.API.Common.Service
{
    internal interface IAuditLogService
    {
        void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, bool appendSystemBlock = true);

        void LogAuditRecord(AuditLog.MessageType messageType, IEnumerable<KeyValuePair<string, string>> properties, AuditSystemBlockModel systemBlock);

        AuditSystemBlockModel CreateSystemBlock();
    }
}
