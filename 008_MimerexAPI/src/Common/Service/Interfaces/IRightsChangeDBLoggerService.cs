/*
 * Declares the calls that record changes to section, SLA and user security rights, each with an
 * operation kind from LogOperation and the author's person id. The section-wide calls take only
 * ids, while the others also take the row carrying the new values.
 */
using System;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.LogOperation;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IRightsChangeDBLoggerService
{
    void SectionsRightsForSection(Operation operation, int sectionId, int authorId);

    void SlaRightsForSection(Operation operation, int sectionId, int authorId);

    /// <summary>
    /// These three take the new row values plus an id that may be null, unlike the section-wide
    /// calls above, which take a section id only.
    /// </summary>
    void SectionRights(Operation operation, tHdSectionRights newValues, int? rightId, int authorId);

    void SlaRights(Operation operation, tSlaRights newValues, int? slaId, int authorId);

    void UserSecurityRight(Operation operation, tblUserNodeRight newValues, int? rightId, int authorId);

    void InheritanceForSection(Operation operation, int sectionId, int authorId);
}
