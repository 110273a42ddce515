/*
 * Service-desk section logic sits between web controllers and the section repository. It shapes
 * repository results into display values such as joined section names, service catalog tiles,
 * breadcrumbs and search suggestions, and it filters rows by the current person's visibility and
 * ticket roles. Per-person values are kept in the shared cache: the list of services needed for
 * correct visibility, and a flag that says whether the first root level of the catalog is skipped.
 * Catalog listing and breadcrumb building read and write that same flag. Search suggestions mix
 * keyword hits with similar services from the AI assistant when vector search is enabled.
 */
using Mimerex.API.AI;
using Mimerex.API.AI.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Models.SD.Portal;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD
{
    public class SectionService : ISectionService
    {
        /// <summary>
        /// The service creates its own repository instance; because the field is public, it can be
        /// swapped from outside.
        /// </summary>
        public ISectionRepository sectionRepository = new SectionRepository();

        #region Section

        /// <summary>
        /// Person and locale ids must be positive, or an ArgumentException is thrown. This check
        /// runs before the class check, so a missing class never hides a bad id.
        /// </summary>
        public IEnumerable<tHdSection> GetSectionsForObjectClass(int? classId, int personId, int localeId)
        {
            if (personId <= 0)
            {
                throw new ArgumentException(nameof(personId));
            }

            if (localeId <= 0)
            {
                throw new ArgumentException(nameof(localeId));
            }

            // A missing class id returns an empty list without calling the repository.
            if (!classId.HasValue)
            {
                return new List<tHdSection>();
            }

            return this.sectionRepository.GetSectionsForObjectClass(classId.Value, personId, localeId);
        }

        /// <summary>
        /// The restricted class ids are returned as one comma-separated string, for example 4, 9
        /// and 12 become "4,9,12".
        /// </summary>
        public string GetObjectRestrictedClassIds(int sectionId)
        {
            return string.Join(",", this.sectionRepository.GetObjectRestrictedClassIds(sectionId));
        }

        /// <summary>
        /// An empty id list returns an empty string before the repository is called.
        /// </summary>
        public string GetSectionNames(IEnumerable<int> sectionIds, int localeId, int? top = null)
        {
            if (!sectionIds.Any())
            {
                return string.Empty;
            }

            var sections = this.sectionRepository.GetSectionsNames(sectionIds, localeId);
            string names = string.Empty;
            // Names are built only when top has a value. With no top, the result stays empty even
            // if sections were found. For example, five names with top 3 give "A, B, C, ..." and
            // the suffix marks the two that were cut.
            if (sections.Any() && top.HasValue)
            {
                names = string.Join(", ", sections.Take(top.Value));
                if (sections.Count() > top.Value)
                {
                    names += ", ...";
                }
            }

            return names;
        }

        public IEnumerable<tHdSection> GetAllLocalized(int localeId)
        {
            return this.sectionRepository.GetAllLocalized(localeId);
        }

        public tSla GetSlaWithLowestId()
        {
            return this.sectionRepository.GetSlaWithLowestId();
        }

        public IEnumerable<RelatedTicketRule> GetRelatedTicketRulesOutOfSectionSubtree(int sectionId, bool includeSubTree)
        {
            return this.sectionRepository.GetRelatedTicketRulesOutOfSectionSubtree(sectionId, includeSubTree);
        }

        /// <summary>
        /// Works out which solver group to use when the current person assigns a ticket to
        /// themselves. A group id is returned only when exactly one of the new memberships is also
        /// a solver group for the ticket's requester in the ticket's section; in every other case
        /// null is returned.
        /// </summary>
        public int? GetNewSolverGroupIdForAssignToMe(IEnumerable<int> newSolverMembershipIds, tHdTicket ticket)
        {
            // If the current person is already a solver for this requester in this section, no
            // group change is needed.
            bool isSolverForRequesterInSection = this.sectionRepository.IsSolverForRequesterInSection(PersonPrincipal.CurrentPersonId, ticket.liHdTicketUserPersonId, ticket.liHdTicketHdSectionId);
            if (isSolverForRequesterInSection)
            {
                return null;
            }

            var solverGroupsForRequesterInSection = this.sectionRepository.GetSolverGroupsForRequesterInSection(ticket.liHdTicketUserPersonId, ticket.liHdTicketHdSectionId);

            if (!solverGroupsForRequesterInSection.Any())
            {
                return null;
            }

            List<int> intersect = new List<int>();

            foreach (var newSolverMembershipId in newSolverMembershipIds)
            {
                if (solverGroupsForRequesterInSection.Contains(newSolverMembershipId))
                {
                    intersect.Add(newSolverMembershipId);
                }

                // The loop stops at the second match, because two candidates make the choice
                // ambiguous. For example, memberships {3,7,9} with groups {7,12} return 7, while
                // groups {7,9} return null.
                if (intersect.Count == 2)
                {
                    return null;
                }
            }

            if (intersect.Count == 1)
            {
                return intersect.First();
            }

            return null;
        }

        /// <summary>
        /// Returns the visible tiles of one catalog level. When the root level shows only one
        /// folder, that level is skipped and its contents are returned instead.
        /// </summary>
        public async Task<IEnumerable<ServiceTileModel>> GetServiceCatalogLevelAsync(int personId, int localeId, int parentServiceId = 0, bool includeLinks = false, CancellationToken cancellationToken = default)
        {
            // The ids of services this person needs for correct visibility are cached under a
            // per-person key, so repeated level loads do not query them again.
            IEnumerable<int> servicesRequiredForCorrectVisibility = CacheUtil.GetOrCreateCachedItem($"GetRequiredServicesForCorrectVisibility_{personId}", () => this.sectionRepository.GetRequiredServicesForCorrectVisibility(personId), 1);

            var rows = await sectionRepository.GetServiceCatalogLevelAsync(localeId, parentServiceId, includeLinks, cancellationToken);

            var result = rows.Where(row =>
            {
                // A normal row is shown only when its target service, or its own id if it has no
                // target, is in the visibility list.
                if (!row.IsHomePageLink && servicesRequiredForCorrectVisibility.Contains(row.TargetServiceId ?? row.Id))
                {
                    return true;
                }
                // A home page link row is shown only when the current person holds the section
                // requester ticket role for its target.
                if (row.IsHomePageLink)
                {
                    return PersonPrincipal.CurrentPerson.HaveTicketRole(null, row.TargetServiceId ?? row.Id, tPerson.TicketRoles.SectionRequester);
                }
                return false;
            });

            // When the root (parent 0) has a single visible folder, the per-person skip flag is
            // set and the method recurses into that folder with links excluded. The breadcrumb
            // logic reads this same flag. The recursion can repeat only while parentServiceId
            // stays 0, which happens just when the folder resolves to id 0.
            if (parentServiceId == 0 && result.Count() == 1 && result.First().IsFolder)
            {
                CacheUtil.UpdateOrCreateItem($"SkipFirstRootLevelInServiceCatalog_{personId}", true);
                return await GetServiceCatalogLevelAsync(personId, localeId, result.First().TargetServiceId ?? result.First().Id, false, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Applies the same visibility filter to the root level with links included, to decide
        /// whether the root consists of a single folder. It is used only when the breadcrumb code
        /// finds no cached skip flag.
        /// </summary>
        private async Task<bool> SkipFirstRootLevelInServiceCatalog(int personId, int localeId, CancellationToken cancellationToken = default)
        {
            IEnumerable<int> servicesRequiredForCorrectVisibility = CacheUtil.GetOrCreateCachedItem($"GetRequiredServicesForCorrectVisibility_{personId}", () => this.sectionRepository.GetRequiredServicesForCorrectVisibility(personId), 1);

            var rows = await sectionRepository.GetServiceCatalogLevelAsync(localeId, 0, true, cancellationToken);

            var result = rows.Where(row =>
            {
                if (!row.IsHomePageLink && servicesRequiredForCorrectVisibility.Contains(row.TargetServiceId ?? row.Id))
                {
                    return true;
                }
                if (row.IsHomePageLink)
                {
                    return PersonPrincipal.CurrentPerson.HaveTicketRole(null, row.TargetServiceId ?? row.Id, tPerson.TicketRoles.SectionRequester);
                }
                return false;
            });

            return result.Count() == 1 && result.First().IsFolder;
        }

        public async Task<ServiceTileModel> GetTileByIdAsync(int sectionId, int personId, int localeId, CancellationToken cancellationToken = default)
        {
            return await sectionRepository.GetTileByIdAsync(sectionId, personId, localeId, cancellationToken);
        }

        /// <summary>
        /// Builds breadcrumbs for a section. The repository is told whether to leave out the first
        /// root level, so the path matches the catalog the person actually sees.
        /// </summary>
        public async Task<ServiceBreadcrumbNavigation> GetBreadcrumbNavigation(int? sectionId, int localeId, int personId, CancellationToken cancellationToken = default)
        {
            ServiceBreadcrumbNavigation model = new ServiceBreadcrumbNavigation() { SectionId = sectionId };

            // If the flag has not been cached yet, it is computed by blocking on the async root
            // check inside the cache factory.
            bool skipFirstRootLevelInServiceCatalog = CacheUtil.GetOrCreateCachedItem(
                $"SkipFirstRootLevelInServiceCatalog_{personId}",
                () => this.SkipFirstRootLevelInServiceCatalog(personId, localeId, cancellationToken).GetAwaiter().GetResult());

            if (sectionId.HasValue)
            {
                model.Breadcrumbs = await sectionRepository.GetBreadcrumbNavigation(sectionId.Value, localeId, skipFirstRootLevelInServiceCatalog, cancellationToken);
            }
            return model;
        }

        /// <summary>
        /// Builds the service suggestion list for search. On pages other than the main page, it
        /// adds a group header and a trailing "more results" row around the tiles.
        /// </summary>
        public async Task<IEnumerable<BaseTileModel>> SuggestServicesForRequesterAsync(string query, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default)
        {
            var result = new List<BaseTileModel>();
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var personId = PersonPrincipal.CurrentPersonId;

            // One item more than top is requested, so the code can tell whether further results
            // exist.
            var items = (await sectionRepository.SuggestServicesForRequesterAsync(query, null, personId, localeId, top + 1, cancellationToken)).ToList();

            var similarItems = new List<BaseTileModel>();

            // Similar services are looked up only for a non-empty query while vector search is
            // enabled. Their ids are then loaded as tiles and sorted by similarity.
            if ((!string.IsNullOrEmpty(query)) && Assistant.IsComputionOfSearchingVectorEnabled())
            {
                var assistantSettings = Assistant.GetSettings();

                var similarEntities = await Assistant.GetSimilarServicesAsync(query, personId, top, assistantSettings.SimilarServices.SearchSimilarity, cancellationToken);
                if (similarEntities != null && similarEntities.Any())
                {
                    var additionalItems = await sectionRepository.SuggestServicesForRequesterAsync(null, similarEntities.Select(x => x.EntityId), personId, localeId, top, cancellationToken);

                    similarItems = EnumerableExtensions.GetSortedSimilarityList(additionalItems, similarEntities);
                }
            }

            // MergeItems combines similar items into the keyword list and reports whether more
            // results exist than are shown. That result drives the count text and the more-results
            // row.
            bool moreItemsAvailable = items.MergeItems(top, minimalAdditionalItemCount, similarItems);

            if (items.Count > 0)
            {
                if (!mainPage)
                {
                    // The count shows "top+" when more results exist. For example, with top 5 and
                    // more available it reads "5+"; otherwise it is the item count, such as "3".
                    result.Add(new SearchGroupNameModel()
                    {
                        RowType = SuggestionRowType.GroupName,
                        Name = Localization.CreateTicket,
                        Count = moreItemsAvailable ? $"{top}+" : items.Count.ToString(),
                        Command = "selectTab('sections')"
                    });
                }

                // Each emitted tile receives a portal link keyed by its service id and is marked
                // as a service tile.
                foreach (var item in items.Take(top + 1))
                {
                    item.Url = UrlHelper.Action("Index", "Portal", new { serviceId = item.Id });
                    item.Type = TileType.Service;
                    result.Add(item);
                }

                if (!mainPage & moreItemsAvailable)
                {
                    result.Add(new SearchFindNextModel()
                    {
                        RowType = SuggestionRowType.FindNext,
                        Name = Localization.MoreResults,
                        Command = "selectTab('sections')"
                    });
                }
            }

            return result;
        }

        #endregion Section

        #region Portal

        public async Task<IEnumerable<Models.SectionListRecord>> GetExtendedCatalogRootServicesAsync(CancellationToken cancellationToken)
        {
            return await sectionRepository.GetExtendedCatalogRootServices(cancellationToken);
        }
        public async Task<IEnumerable<int>> GetDefaultRootServiceIdsAsync(CancellationToken cancellationToken = default)
        {
            return await sectionRepository.GetDefaultRootServiceIdsAsync(cancellationToken);
        }

        #endregion Portal



        #region Editor

        public int GetExtendedCatalogFolderId()
        {
            return this.sectionRepository.GetExtendedCatalogFolderId();
        }


        /// <summary>
        /// Makes images in article HTML clickable to zoom. Empty or null input is returned
        /// unchanged.
        /// </summary>
        public string EditImgHtml(string htmlArticle, string parent)
        {
            if (string.IsNullOrEmpty(htmlArticle))
            {
                return htmlArticle;
            }
            var replace = @"
            <style>
            .intext-image {
                cursor: pointer;
            }

            .intext-image.zoom-out{
                overflow-x: auto;
            }

            .intext-image.zoom-out:hover {
                cursor: zoom-in;
            }

            .intext-image.zoom-in:hover {
                cursor: zoom-out;
            }
            </style>
            ";
            // Every "<img " opening gets inline sizing, the zoom-out class and a click handler.
            // The handler toggles between a 99% max width and no limit, then asks the parent
            // window to resize the element matched by the parent selector.
            htmlArticle = htmlArticle.Replace(
                "<img ",
               "<img style=\"max-width:99%;height:auto;\" \r\n" +
               "               class=\"intext-image zoom-out\" \r\n" +
               "               onclick=\"if (this.classList.contains('zoom-out')) {\r\n" +
                            "                            this.style.maxWidth = 'none';\r\n" +
                            "                            this.classList.remove('zoom-out');\r\n" +
                            "                            this.classList.add('zoom-in');\r\n" +
                        "                        }\r\n\r\n" +
                        "                        else if (this.classList.contains('zoom-in')) { \r\n" +
                            "                            this.style.maxWidth = '99%';\r\n" +
                            "                            this.classList.remove('zoom-in');\r\n" +
                            "                            this.classList.add('zoom-out');\r\n" +
                        "                        } \r\n  \r\n" +
                        "                        if (window.parent) { \r\n" +
                            "                            var el = window.parent.document.querySelector('" + parent + "');\r\n" +
                            "                            if (el && window.parent.ResizeIFrameForContent) {\r\n" +
                                "                                window.parent.ResizeIFrameForContent(el);\r\n" +
                                "                                el.style.overflowX = 'auto';\r\n" +
                            "                            }\r\n" +
                        "                        }\" ");
            // The style block for the zoom cursors is appended once, after the HTML, rather than
            // inserted for each image.
            htmlArticle += replace;
            return htmlArticle;
        }

        #endregion Editor


        #region Secrets

        public int GetMoveTargetSectionRoles()
        {
            return 79;
        }

        /// <summary>
        /// When the edit model carries the placeholder string instead of a real mailbox password or
        /// client secret, the stored value is loaded and put back. This way, an unchanged field
        /// keeps its existing secret.
        /// </summary>
        public async Task ResolveSectionSecretsAsync(SectionEditModel model, CancellationToken cancellationToken)
        {
            // The repository is read only if at least one field holds the placeholder. Each field
            // is then replaced on its own, so a newly typed value is never overwritten.
            if (model.sHdSectionMailboxPassword == "{*********}" || model.EwsClientSecret == "{*********}")
            {
                var (existingSecret, existingEwsSecret) = await sectionRepository.GetSectionSecretsAsync(model.iHdSectionId, cancellationToken);
                if (model.sHdSectionMailboxPassword == "{*********}")
                {
                    model.sHdSectionMailboxPassword = existingSecret;
                }
                if (model.EwsClientSecret == "{*********}")
                {
                    model.EwsClientSecret = existingEwsSecret;
                }
            }
        }

        #endregion Secrets

        #region Solver

        /// <summary>
        /// For a single section, its description field name is returned, localized to the current
        /// person's locale on request. For several sections, a name is returned only when all of
        /// them yield exactly one shared name; otherwise the result is an empty string.
        /// </summary>
        public async Task<string> GetDescriptionFieldNameAsync(IEnumerable<int> sectionIds, bool localize = false, CancellationToken cancellationToken = default)
        {
            if (sectionIds.Count() == 1)
            {
                return localize ?
                    await sectionRepository.GetLocalizedDescriptionFieldNameAsync(sectionIds.First(), PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken) :
                    await sectionRepository.GetDescriptionFieldNameAsync(sectionIds.First(), cancellationToken);
            }

            // Note that this multi-section path never localizes, even when localize is true.
            var fieldNames = await sectionRepository.GetDescriptionFieldNamesAsync(sectionIds, cancellationToken);
            if (fieldNames.Count() == 1)
            {
                return fieldNames.First();
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion Solver
    }
}
