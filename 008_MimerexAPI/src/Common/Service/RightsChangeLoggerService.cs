/*
 * Records each rights change twice, first through the database logger and then through the audit
 * logger, with the same arguments each time. Every public method is a two-line fan-out that holds
 * no state of its own. If the database logger throws, the audit logger call for that change is
 * never reached.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.LogOperation;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Combines the two injected loggers behind one interface, so callers report a rights change
    /// once instead of calling each logger themselves.
    /// </summary>
    internal class RightsChangeLoggerService : ServiceBase, IRightsChangeLoggerService
    {
        private readonly IRightsChangeDBLoggerService dbLogger;
        private readonly IRightsChangeAuditLoggerService auditLogger;

        public RightsChangeLoggerService(IRightsChangeDBLoggerService dbLoggerService, IRightsChangeAuditLoggerService auditLoggerService)
        {
            this.dbLogger = dbLoggerService;
            this.auditLogger = auditLoggerService;
        }

        /// <summary>
        /// newValues carries the rights row being logged, and rightId is nullable, so the row's ID
        /// may be absent; both loggers get the values exactly as passed.
        /// </summary>
        public void SectionRights(Operation operation, tHdSectionRights newValues, int? rightId, int authorId)
        {
            dbLogger.SectionRights(operation, newValues, rightId, authorId);
            auditLogger.SectionRights(operation, newValues, rightId, authorId);
        }

        /// <summary>
        /// Logs a change that covers a whole section's rights, so only the section ID is passed,
        /// with no row values.
        /// </summary>
        public void SectionsRightsForSection(Operation operation, int sectionId, int authorId)
        {
            dbLogger.SectionsRightsForSection(operation, sectionId, authorId);
            auditLogger.SectionsRightsForSection(operation, sectionId, authorId);
        }

        public void SlaRights(Operation operation, tSlaRights newValues, int? slaId, int authorId)
        {
            dbLogger.SlaRights(operation, newValues, slaId, authorId);
            auditLogger.SlaRights(operation, newValues, slaId, authorId);
        }

        public void SlaRightsForSection(Operation operation, int sectionId, int authorId)
        {
            dbLogger.SlaRightsForSection(operation, sectionId, authorId);
            auditLogger.SlaRightsForSection(operation, sectionId, authorId);
        }

        /// <summary>
        /// Follows the same order as the other methods: the database log entry is written first,
        /// then the audit entry.
        /// </summary>
        public void UserSecurityRight(Operation operation, tblUserNodeRight newValues, int? rightId, int authorId)
        {
            dbLogger.UserSecurityRight(operation, newValues, rightId, authorId);
            auditLogger.UserSecurityRight(operation, newValues, rightId, authorId);
        }

        public void InheritanceForSection(Operation operation, int sectionId, int authorId)
        {
            dbLogger.InheritanceForSection(operation, sectionId, authorId);
            auditLogger.InheritanceForSection(operation, sectionId, authorId);
        }

    }
}
