/*
 * Contract for audit entries about access-rights changes: section rights, SLA rights, user rights
 * on nodes, and section-level rights and inheritance. Every method takes the Operation and the
 * author's id; the per-row methods also take the new values and a nullable row id, the section
 * methods only a section id.
 */
using static Mimerex.API.Common.Model.LogOperation;
using Mimerex.API;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;
using System;
using System.Collections.Generic;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IRightsChangeAuditLoggerService
{
    void SectionRights(Operation operation, tHdSectionRights newValues, Int32? rightId, Int32 authorId);
    void SectionsRightsForSection(Operation operation, Int32 sectionId, Int32 authorId);
    void SlaRights(Operation operation, tSlaRights newValues, Int32? slaId, Int32 authorId);
    void SlaRightsForSection(Operation operation, Int32 sectionId, Int32 authorId);
    void UserSecurityRight(Operation operation, tblUserNodeRight newValues, Int32? rightId, Int32 authorId);
    void InheritanceForSection(Operation operation, Int32 sectionId, Int32 authorId);
}
