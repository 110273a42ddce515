/*
 * Manages sections, which some member names call services. It adds, updates, deletes and replaces
 * rights and SLA rights, copies and moves sections in a tree, and resolves language and time zone.
 * It also answers solver and section email checks, recounts solvers and requesters, maintains
 * inheritance, creates sections and handles message tag prefixes and suffixes. The async members
 * take a CancellationToken.
 */
using Mimerex.API.Common.Model.Database;
using System.Globalization;

namespace Mimerex.API.SD.Service.Interfaces;

public interface ISectionService
{
    public void AddRight(tHdSectionRights model, int authorId);
    /// <summary>
    /// There are three AddRights overloads: one applies a right model to many section ids, and the
    /// next applies it to role ids and person ids.
    /// </summary>
    public void AddRights(tHdSectionRights model, IEnumerable<int> sectionIds, int authorId);
    public void AddRights(tHdSectionRights model, IEnumerable<int> rolesIds, IEnumerable<int> personsIds, int authorId);
    public void AddSlaRight(tSlaRights model, int authorId);
    public void AddSlaRights(tSlaRights model, IEnumerable<int> roles, IEnumerable<int> persons, int authorId);
    /// <summary>
    /// destinationSectionId is nullable, and copyWithSubtree chooses whether child sections are
    /// included.
    /// </summary>
    public void Copy(int sourceSectionId, int? destinationSectionId, bool copyWithSubtree, int authorId);
    public void DeleteRight(int rightId, int authorId);
    public void DeleteRights(int[] rightIds, int authorId);
    public void DeleteSlaRights(int[] slaRightIds, int authorId);
    public CultureInfo GetLanguage(tHdSection section);
    public CultureInfo GetTicketSectionLanguage(int ticketId);
    public string GetTimeZoneWithFallback(tHdSection section);
    public void Move(int sectionId, int? newParentSectionId);
    /// <summary>
    /// Copies from one source section id to an array of destination section ids. ReplaceSlaRights
    /// has the same shape.
    /// </summary>
    public void ReplaceRights(int sourceSectionsIds, int[] destinationsSectionsId, int authorId);
    public void DeleteAllRights(int[] sectionsId, int authorId);
    public void ReplaceSlaRights(int sourceSectionsIds, int[] destinationsSectionsId, int authorId);
    public void DeleteAllSlaRights(int[] sectionsId, int authorId);
    public void UpdateRight(tHdSectionRights model, int authorId);
    public void UpdateSlaRight(tSlaRights model, int authorId);
    /// <summary>
    /// Returns an int for a ticket within a section, and needs both ids.
    /// </summary>
    public int GetOnlySolverId(int ticketId, int sectionId);
    public tHdSection GetById(int sectionId);
    public Task<tHdSection> GetByIdAsync(int sectionId, CancellationToken cancellationToken);
    public tHdSection GetByTicketId(int ticketId);
    public bool IsSolverGroup(int sectionId, int roleId);
    public bool IsSectionEmail(string email);
    public void RecountSolversAndRequesters();
    /// <summary>
    /// Async counterpart of RecountSolversAndRequesters, which takes a CancellationToken.
    /// </summary>
    public Task RecountSolversAndRequestersAsyncJob(CancellationToken cancellationToken);
    public bool IsInheritanceEnabled(int sectionId);
    /// <summary>
    /// auditLogChanges defaults to false here but to true in UpdateInheritance and
    /// DisableInheritance, so a caller that omits it gets different audit behavior.
    /// </summary>
    public void RecalculateInheritance(int sectionId, bool auditLogChanges = false);
    /// <summary>
    /// recursionCount defaults to -1, and skipRootService defaults to false.
    /// </summary>
    public void UpdateInheritance(int sectionId, bool auditLogChanges = true, bool skipRootService = false, int recursionCount = -1);
    public void DisableInheritance(int sectionId, bool auditLogChanges = true, int recursionCount = -1);
    public int Create(tHdSection model);
    public bool ValidatePrefixSuffix(string input);
    public void AddMessageTags(string prefix, string suffix);
    public Task<IEnumerable<int>> GetServicesConnectedToExternalApplicationAsync(string name, CancellationToken cancellationToken);
    public Task<tHdSection> GetByTicketIdAsync(int ticketId, CancellationToken cancellationToken);
}
