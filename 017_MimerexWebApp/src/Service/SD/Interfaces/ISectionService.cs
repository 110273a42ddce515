using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Portal;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Interfaces;

/// <summary>
/// Service catalog sections: visibility, localization, catalog levels and breadcrumbs.
/// </summary>
public interface ISectionService
{
    /// <summary>
    /// Get sections by object class
    /// </summary>
    /// <param name="classId">Unique identifier of class, if null get all sections</param>
    /// <param name="personId">Unique identifier of person</param>
    /// <param name="localeId">Unique identifier of locale</param>
    /// <returns>Collection of sections</returns>
    IEnumerable<tHdSection> GetSectionsForObjectClass(int? classId, int personId, int localeId);

    /// <summary>
    /// Get a section's restricted class ids
    /// </summary>
    /// <param name="sectionId">Unique identifier of section</param>
    /// <returns>Section's restricted class ids in string</returns>
    string GetObjectRestrictedClassIds(int sectionId);

    /// <summary>
    /// Get section names by comma delimited ids
    /// </summary>
    /// <param name="sectionIds">Unique identifiers of sections</param>
    /// <param name="localeId">Unique identifier of locale</param>
    /// <param name="top">Top n entries</param>
    /// <returns>Section names delimited by comma</returns>
    string GetSectionNames(IEnumerable<int> sectionIds, int localeId, int? top = null);

    /// <summary>
    /// Get collection of relatedTicketRules outside of a subtree
    /// </summary>
    /// <param name="sectionId">Identificator of parent section</param>
    /// <param name="includeSubTree">Add relatedTicketRules from a subtree</param>
    /// <returns></returns>
    IEnumerable<RelatedTicketRule> GetRelatedTicketRulesOutOfSectionSubtree(int sectionId, bool includeSubTree);

    /// <summary>
    /// Gets id of most suitable group for new group specified by ticket and membershipIds
    /// </summary>
    int? GetNewSolverGroupIdForAssignToMe(IEnumerable<int> newSolverMembershipIds, tHdTicket ticket);

    /// <summary>
    /// Loads service catalog by parent Id
    /// </summary>
    /// <param name="personId">Identifier of person</param>
    /// <param name="localeId">Current language</param>
    /// <param name="parentServiceId">Parent service id</param>
    /// <param name="includeLinks">Include links</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Enumerable ServiceModel</returns>
    Task<IEnumerable<ServiceTileModel>> GetServiceCatalogLevelAsync(int personId, int localeId, int parentServiceId = 0, bool includeLinks = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads a single catalog tile as seen by the given person, in the given language.
    /// </summary>
    Task<ServiceTileModel> GetTileByIdAsync(int sectionId, int personId, int localeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the breadcrumb trail for a section. A null sectionId is allowed.
    /// </summary>
    Task<ServiceBreadcrumbNavigation> GetBreadcrumbNavigation(int? sectionId, int localeId, int personId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Suggests services for a requester, returning at most top items.
    /// </summary>
    Task<IEnumerable<BaseTileModel>> SuggestServicesForRequesterAsync(string query, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get services for extended catalog root folder
    /// </summary>
    /// <returns>Collection of section records</returns>
    Task<IEnumerable<SectionListRecord>> GetExtendedCatalogRootServicesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns ids of sections that are on the top level and with specifiend visibility.
    /// This is used when catalog settings don't specify anything.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IEnumerable<int>> GetDefaultRootServiceIdsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the id of the extended catalog folder.
    /// </summary>
    int GetExtendedCatalogFolderId();
    IEnumerable<tHdSection> GetAllLocalized(int localeId);
    /// <summary>
    /// Returns the SLA that has the lowest id.
    /// </summary>
    tSla GetSlaWithLowestId();

    /// <summary>
    /// Rewrites image markup in article HTML relative to the given parent.
    /// </summary>
    string EditImgHtml(string htmlArticle, string parent);
    int GetMoveTargetSectionRoles();
    /// <summary>
    /// Resolves secret values on the section edit model in place.
    /// </summary>
    Task ResolveSectionSecretsAsync(SectionEditModel model, CancellationToken cancellationToken);
    /// <summary>
    /// Gets the name of the description field for the given sections, localized when requested.
    /// </summary>
    Task<string> GetDescriptionFieldNameAsync(IEnumerable<int> sectionIds, bool localize, CancellationToken cancellationToken);
}
