/*
 * Declares access to sections: approval checks, object classes, solver lookups, service catalog
 * tiles and breadcrumbs, stored secrets and description field names. Synchronous and async members
 * are mixed, and several async ones give their CancellationToken a default. Update and GetById
 * spell the section type in full from Mimerex.API.Common.Model.Database.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Portal;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface ISectionRepository
{
	bool HasAnyApprovalState(int sectionId);
	IEnumerable<tHdSection> GetSectionsForObjectClass(int classId, int personId, int localeId);
	string GetJavascriptForSection(int sectionId);
	IEnumerable<int> GetObjectRestrictedClassIds(int sectionId);
	IEnumerable<string> GetSectionsNames(IEnumerable<int> sectionIds, int localeId);

	IEnumerable<RelatedTicketRule> GetRelatedTicketRulesOutOfSectionSubtree(int sectionId, bool includeSubTree);

	IEnumerable<int> GetSolverGroupsForRequesterInSection(int requesterId, int sectionId);

	/// <summary>
	/// Returns a yes-or-no answer for one solver, while GetSolverGroupsForRequesterInSection
	/// returns group ids for the same requester and section.
	/// </summary>
	bool IsSolverForRequesterInSection(int solverId, int requesterId, int sectionId);

	void Update(Mimerex.API.Common.Model.Database.tHdSection sectionToUpdate);
	Mimerex.API.Common.Model.Database.tHdSection GetById(int sectionId);

	Task<IEnumerable<ServiceTileModel>> GetServiceCatalogLevelAsync(int localeId, int parentServiceId, bool includeLinks, CancellationToken cancellationToken = default);

	Task<ServiceTileModel> GetTileByIdAsync(int sectionId, int personId, int localeId, CancellationToken cancellationToken = default);
	/// <summary>
	/// Returns a Task even though its name has no Async suffix, so it must be awaited. skipFirst
	/// defaults to false.
	/// </summary>
	Task<IEnumerable<BreadcrumbNavigation>> GetBreadcrumbNavigation(int sectionId, int localeId, bool skipFirst = false, CancellationToken cancellationToken = default);

	IEnumerable<int> GetRequiredServicesForCorrectVisibility(int personId);
	/// <summary>
	/// Takes an explicit serviceIds collection and a top value for the result count. Unlike the
	/// catalog calls, its token has no default.
	/// </summary>
	Task<IEnumerable<BaseTileModel>> SuggestServicesForRequesterAsync(string query, IEnumerable<int> serviceIds, int personId, int localeId, int top, CancellationToken cancellationToken);
	
	/// <summary>
	/// Also returns a Task without the Async suffix. Its token has no default.
	/// </summary>
	Task<IEnumerable<SectionListRecord>> GetExtendedCatalogRootServices(CancellationToken cancellationToken);
	Task<IEnumerable<int>> GetDefaultRootServiceIdsAsync(CancellationToken cancellationToken = default);
	int GetExtendedCatalogFolderId();
	IEnumerable<tHdSection> GetAllLocalized(int localeId);
	/// <summary>
	/// The tSla return type is nullable, so callers must handle a null result.
	/// </summary>
	tSla? GetSlaWithLowestId();

	/// <summary>
	/// Returns a named tuple whose MailboxPassword and EwsClientSecret are both nullable strings,
	/// so either one may be null.
	/// </summary>
	Task<(string? MailboxPassword, string? EwsClientSecret)> GetSectionSecretsAsync(int sectionId, CancellationToken cancellationToken);

	Task<string> GetDescriptionFieldNameAsync(int sectionId, CancellationToken cancellationToken);
	Task<string> GetLocalizedDescriptionFieldNameAsync(int sectionId, int localeId, CancellationToken cancellationToken);
	/// <summary>
	/// The plural form takes a collection of section ids and returns a string collection. The two
	/// single forms take one section id, and the localized one also takes a locale id.
	/// </summary>
	Task<IEnumerable<string>> GetDescriptionFieldNamesAsync(IEnumerable<int> sectionIds, CancellationToken cancellationToken);
}
