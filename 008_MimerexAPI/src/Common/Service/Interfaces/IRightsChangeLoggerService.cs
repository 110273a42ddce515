/*
 * Logs rights changes as LogOperation.Operation entries together with the author's id. Changes to
 * section rights, SLA rights and user node security rights carry their new values and an optional
 * right or SLA id. Section-wide section rights, SLA rights and inheritance are logged by section
 * id.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.LogOperation;

namespace Mimerex.API.Common.Service.Interfaces;

internal interface IRightsChangeLoggerService
{
    void SectionRights(Operation operation, tHdSectionRights newValues, int? rightId, int authorId);
    void SectionsRightsForSection(Operation operation, int sectionId, int authorId);
    void SlaRightsForSection(Operation operation, int sectionId, int authorId);
    void SlaRights(Operation operation, tSlaRights newValues, int? slaId, int authorId);
    void UserSecurityRight(Operation operation, tblUserNodeRight newValues, int? rightId, int authorId);
    void InheritanceForSection(Operation operation, int sectionId, int authorId);
}
