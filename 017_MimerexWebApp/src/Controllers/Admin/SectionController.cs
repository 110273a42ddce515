/*
 * Serves the administration pages and AJAX endpoints for service-desk sections (services):
 * typeahead lookups for sections, solvers and members, the section detail and edit forms,
 * notification templates and the icon library. The lookup actions share one protocol: a
 * "suggestion" request searches by the typed text, a "value" request turns a delimiter-separated
 * list of ids back into display rows, and any other type is answered with HTTP 400. The edit flow
 * runs validation and normalisation on the posted model before handing it to
 * tHdSection.CreateOrUpdate, then writes per-kind notification settings and redirects. Icons are
 * stored as binary rows in the LibraryIcon table and are read, inserted and deleted through Dapper
 * and SqlCommand on a shared connection scope, inside a transaction where rows are written.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.Global;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Every action needs the SD module; actions that also list Roles narrow this further, and
    /// actions marked OverrideAuthorization replace it with their own attribute.
    /// </summary>
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class SectionController : Infrastructure.Controller
    {
        /// <summary>
        /// Injected services, stored once by the constructor; the static tHdSection and tPerson
        /// helpers are used alongside them without injection.
        /// </summary>
        private readonly ITicketRepository ticketRepository;
        private readonly INewTicketSectionFormService newTicketSectionFormService;
        private readonly IFormEditorService formEditorService;
        private readonly IPersonRightsService personRightsService;
        private readonly ISectionService sectionService;
        private readonly IPropertyRepository propertyRepository;
        private readonly ICommandsWrapperService commandsWrapperService;
        private readonly ISolversAvailabilityService solversAvailabilityService;

        /// <summary>
        /// Passes "sections" and the Admin application id to the shared base controller; every
        /// dependency is only stored here, with no work done.
        /// </summary>
        public SectionController(ITicketRepository ticketRepository, INewTicketSectionFormService newTicketSectionFormService, IFormEditorService formEditorService, IPersonRightsService personRightsService, ISectionService sectionService, IPropertyRepository propertyRepository, ICommandsWrapperService commandsWrapperService, ISolversAvailabilityService solversAvailabilityService)
            : base("sections", Models.AppIds.Admin)
        {
            this.ticketRepository = ticketRepository;
            this.newTicketSectionFormService = newTicketSectionFormService;
            this.formEditorService = formEditorService;
            this.personRightsService = personRightsService;
            this.sectionService = sectionService;
            this.propertyRepository = propertyRepository;
            this.commandsWrapperService = commandsWrapperService;
            this.solversAvailabilityService = solversAvailabilityService;
        }

        /// <summary>
        /// Section lookup limited to the current user's team for "suggestion"; "value" resolves ids
        /// without that limit and skips ids that no longer exist.
        /// </summary>
        public JsonResult Suggest(SuggestQueryModel model)
        {
            if (model.Type == "suggestion")
            {
                var sections = new List<SuggestSectionModel>();
                // The search takes the current person's id, so two users typing the same text can
                // get different section lists.
                var records = tHdSection.SuggestInTeam(model.Query, PersonPrincipal.CurrentPersonId); ;

                // The lambda rewrites each record's new-ticket URL through Url.Content, which
                // turns an app-relative "~/" path into one rooted at the application base so the
                // client can follow it as is.
                records.Map(section =>
                {
                    if (!string.IsNullOrEmpty(section.sHdSectionNewHdTicketUrl))
                    {
                        section.sHdSectionNewHdTicketUrl = Url.Content(section.sHdSectionNewHdTicketUrl);
                    }
                    return true;
                });

                // GetSuggestModel is called with false here, while most other lookups in this
                // controller pass true.
                foreach (var section in records) { sections.Add(section.GetSuggestModel(false)); }

                return Json(sections);
            }
            if (model.Type == "value")
            {
                var sections = new List<SuggestSectionModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter is used, so Query "4,9" with Delimiter
                    // "," gives ids 4 and 9.
                    string[] sectionIds = model.Query.Split(model.Delimiter[0]);

                    // One connection scope wraps the whole loop so every id is looked up on the
                    // same scope instead of opening one per id.
                    using (ConnectionScope.Get())
                    {
                        foreach (string sectionId in sectionIds)
                        {
                            // int.Parse throws FormatException on a non-numeric id, which ends the
                            // request instead of skipping that entry.
                            var section = tHdSection.Get(int.Parse(sectionId), false);

                            if (section != null) { sections.Add(section.GetSuggestModel(false)); }
                        }
                    }
                }

                return Json(sections);
            }

            // Reached only when Type is neither "suggestion" nor "value"; the client gets HTTP 400
            // with the unrecognised type in the message.
            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }

        /// <summary>
        /// Sections a given requester may file tickets into; forNewTicketByOperator and
        /// isForMoveToService are passed through to the search, and includeFolders decides whether
        /// plain folders appear.
        /// </summary>
        public JsonResult SuggestSectionForRequester(SuggestQueryModel model, int? personId, bool forNewTicketByOperator = false, bool includeFolders = false, bool isForMoveToService = false)
        {
            // Writes performance headers for this suggest call, adding the personId as operation
            // data only when one was given.
            PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model,
                personId == null ? Array.Empty<AppOperationData>() : new[] { new AppOperationData(nameof(personId), personId.Value) },
                this, nameof(SuggestSectionForRequester));

            if (model.Type == "suggestion")
            {
                // Without a person id there is nothing to search for, so a "suggestion" request
                // then returns a JSON null rather than an empty list.
                if (personId != null)
                {
                    var sections = new List<SuggestSectionModel>();
                    var records = tHdSection.SuggestSectionForRequester(model.Query, personId.Value, forNewTicketByOperator, isForMoveToService);
                    // The "no services" row is added only for an empty result on an opening
                    // request with no typed text; an empty result for a typed query returns an
                    // empty list instead.
                    if ((records == null || !records.Any()) && model.Query == null)
                    {
                        // Id -1 marks the placeholder, and RowType NoResults lets the client show
                        // it as a message rather than a selectable section.
                        sections.Add(new SuggestSectionModel(-1, Localization.SectionsForOperatorByRequestorNotExist, null, null, null, null, null, null, null, null) { RowType = SuggestionRowType.NoResults });
                    }
                    else
                    {
                        // At most 50 records are examined; because folders are skipped inside the
                        // loop, fewer than 50 rows may come back.
                        foreach (var section in records.Take(50))
                        {
                            // A folder that has no target section is dropped unless includeFolders
                            // is set; a folder with a TargetHdSectionId is still shown.
                            if (!includeFolders && section.bHdSectionFolder && section.TargetHdSectionId == null)
                            {
                                continue;
                            }

                            sections.Add(section.GetSuggestModel(true));
                        }
                    }

                    return Json(sections);
                }
                else { return Json(null); }
            }
            if (model.Type == "value")
            {
                var sections = new List<SuggestSectionModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    string[] sectionIds = model.Query.Split(model.Delimiter[0]);

                    using (ConnectionScope.Get())
                    {
                        foreach (string sectionId in sectionIds)
                        {
                            var section = tHdSection.Get(int.Parse(sectionId), false);

                            if (section != null)
                            {
                                // The same folder rule as in the suggestion branch, so a value
                                // that names a plain folder disappears when includeFolders is
                                // false.
                                if (!includeFolders && section.bHdSectionFolder && section.TargetHdSectionId == null)
                                {
                                    continue;
                                }

                                sections.Add(section.GetSuggestModel(true));
                            }
                        }
                    }
                }

                return Json(sections);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }


        /// <summary>
        /// Searches every section, with folders and links included on request; isForMove keeps only
        /// sections where the current user holds one of the roles allowed as move targets.
        /// </summary>
        public JsonResult SuggestSectionForRequesters(SuggestQueryModel model,
            bool includeFolders = false, bool includeLinks = false, bool isForMove = false)
        {
            if (model.Type == "suggestion")
            {
                var sections = new List<SuggestSectionModel>();
                var records = tHdSection.SuggestAllSections(model.Query, includeFolders, includeLinks);
                records.Map(section =>
                {
                    if (!string.IsNullOrEmpty(section.sHdSectionNewHdTicketUrl))
                    {
                        section.sHdSectionNewHdTicketUrl = Url.Content(section.sHdSectionNewHdTicketUrl);
                    }
                    return true;
                });
                // Where is lazy, so the role check for each section runs when the foreach below
                // enumerates records, after the URL rewrite has been applied.
                if (isForMove)
                {
                    // GetMoveTargetSectionRoles returns a value that is cast to the SectionRoles
                    // enum, and the check runs once per candidate section.
                    records = records.Where(s => personRightsService.IsSectionRoleMember(
                        PersonPrincipal.CurrentPersonId, s.iHdSectionId, (SectionRoles)sectionService.GetMoveTargetSectionRoles()));
                }
                foreach (var section in records) { sections.Add(section.GetSuggestModel(true)); }

                return Json(sections);
            }
            if (model.Type == "value")
            {
                var sections = new List<SuggestSectionModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    string[] sectionIds = model.Query.Split(model.Delimiter[0]);

                    using (ConnectionScope.Get())
                    {
                        foreach (string sectionId in sectionIds)
                        {
                            var section = tHdSection.Get(int.Parse(sectionId), false);

                            if (section != null)
                            {
                                // Unlike the other "value" branches, this one also rewrites the
                                // new-ticket URL, matching what the suggestion branch returns.
                                if (!string.IsNullOrEmpty(section.sHdSectionNewHdTicketUrl))
                                {
                                    section.sHdSectionNewHdTicketUrl = Url.Content(section.sHdSectionNewHdTicketUrl);
                                }

                                sections.Add(section.GetSuggestModel(true));
                            }
                        }
                    }
                }

                return Json(sections);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }

        /// <summary>
        /// Sections the given person can read knowledge-base content from; "value" takes one
        /// section id and returns it only when the person holds a section role there.
        /// </summary>
        public JsonResult SuggestSectionForKnowleadgeBaseReader(SuggestQueryModel model, int? personId)
        {
            if (model.Type == "suggestion")
            {
                if (personId.HasValue)
                {
                    var sections = new List<SuggestSectionModel>();
                    var records = tHdSection.SuggestSectionForKB(model.Query, personId.Value);
                    records.Map(section =>
                    {
                        if (!string.IsNullOrEmpty(section.sHdSectionNewHdTicketUrl))
                        {
                            section.sHdSectionNewHdTicketUrl = Url.Content(section.sHdSectionNewHdTicketUrl);
                        }
                        return true;
                    });
                    foreach (var section in records) { sections.Add(section.GetSuggestModel(true)); }
                    return Json(sections);
                }
                else { return Json(null); }
            }
            if (model.Type == "value")
            {
                var sections = new List<SuggestSectionModel>();

                // The "value" branch needs both a query and a positive person id; otherwise it
                // returns an empty list rather than an error.
                if (!string.IsNullOrEmpty(model.Query) && personId.HasValue && personId.Value > 0)
                {
                    using (ConnectionScope.Get())
                    {
                        // Query is parsed as one id here, not split on the delimiter, so "4,9"
                        // throws FormatException.
                        var section = tHdSection.Get(int.Parse(model.Query), false);

                        if (section != null)
                        {
                            // Any of the six roles passes the check; a person with only some other
                            // role gets an empty list even though the section exists.
                            if (tPerson.HaveTicketRole(personId.Value, null, section.iHdSectionId,
                                    tPerson.TicketRoles.SectionRequester | tPerson.TicketRoles.SectionSolver |
                                    tPerson.TicketRoles.SectionOperator |
                                    tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.SectionReader
                                    | tPerson.TicketRoles.SectionExceptionalSolver, true))
                            {
                                if (!string.IsNullOrEmpty(section.sHdSectionNewHdTicketUrl))
                                {
                                    section.sHdSectionNewHdTicketUrl = Url.Content(section.sHdSectionNewHdTicketUrl);
                                }

                                sections.Add(section.GetSuggestModel(true));
                            }
                        }
                    }
                }

                return Json(sections);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }

        /// <summary>
        /// Lets a section be chosen relative to currentSectionId: search results never contain the
        /// current section itself, and includeThis adds a special "this section" row at the top.
        /// </summary>
        public JsonResult SuggestAllSections(SuggestQueryModel model, int currentSectionId, bool includeThis, bool includeFolders, bool showLinks = true)
        {
            if (model.Type == "suggestion")
            {
                // The query is lazy and is run when the JsonResult is serialised, so the filter
                // and GetSuggestModel calls happen then.
                IEnumerable<SuggestSectionModel> result = tHdSection.SuggestAllSections(model.Query, includeFolders, showLinks)
                    .Where(x => x.iHdSectionId != currentSectionId)
                    .Select(item => item.GetSuggestModel(false));
                if (includeThis)
                {
                    // Prepend places the "this section" row first, ahead of every search hit.
                    result = result.Prepend(SuggestSectionModel.GetThisSectionModel(currentSectionId));
                }

                return Json(result);
            }
            if (model.Type == "value")
            {
                if (string.IsNullOrEmpty(model.Query))
                {
                    return Json(Enumerable.Empty<SuggestSectionModel>());
                }

                // Still lazy; a bad id throws FormatException when the result is enumerated for
                // serialisation, not at this line.
                IEnumerable<int> sectionIds = model.Query.Split(model.Delimiter[0])
                    .Select(item => int.Parse(item));

                if (!includeThis)
                {
                    // Example: Query "5,7", currentSectionId 5, includeThis false leaves only 7;
                    // with includeThis true both remain and 5 becomes the "this section" row.
                    sectionIds = sectionIds.Where(item => item != currentSectionId);
                }

                // The current id is answered with GetThisSectionModel without a database lookup;
                // other ids that no longer exist give null and are removed by the Where below.
                IEnumerable<SuggestSectionModel> sections = sectionIds
                    .Select(sectionId => currentSectionId == sectionId
                        ? SuggestSectionModel.GetThisSectionModel(sectionId)
                        : tHdSection.Get(sectionId, false)?.GetSuggestModel(false))
                    .Where(item => item != null);

                return Json(sections);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }

        /// <summary>
        /// Solver lookup for a section, either the solvers eligible for requesterId or all solvers,
        /// each enriched with availability data for ticketId before being returned.
        /// </summary>
        public async Task<JsonResult> SuggestSectionSolversAsync(SuggestQueryModel model, int ticketId, int sectionId, int? requesterId = null, bool allSolvers = false, int solverGroupId = 0,
            CancellationToken cancellationToken = default)
        {
            PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model,
                new[] { new AppOperationData(nameof(sectionId), sectionId) },
                this, nameof(SuggestSectionSolversAsync));

            List<SuggestPersonModel> results = new List<SuggestPersonModel>();
            if (model.Type == "suggestion")
            {
                // A null query becomes empty so the searches below and the solverGroupId test
                // treat "nothing typed" the same way.
                model.Query = model.Query ?? string.Empty;
                IEnumerable<object> exceptionalSolvers = null;
                // With a solver group chosen and no text typed, the group's members are listed; as
                // soon as text is typed the section-wide search is used even when a group is set.
                if (solverGroupId == 0 || !string.IsNullOrEmpty(model.Query))
                {
                    IEnumerable<object> records;
                    if (allSolvers)
                    {
                        records = tPerson.SuggestAllSectionSolvers(sectionId, model.Query);
                        exceptionalSolvers = tPerson.SuggestAllExceptionalSectionSolvers(sectionId, model.Query);
                    }
                    else
                    {
                        // A missing requesterId is passed as 0.
                        records = tPerson.SuggestSectionSolvers(sectionId, requesterId ?? 0, model.Query);
                        exceptionalSolvers = tPerson.SuggestSectionExceptionalSolvers(sectionId, requesterId ?? 0, model.Query);
                    }

                    // Regular and exceptional solvers are merged into one list by GetSuggestions.
                    results = SuggestPersonModel.GetSuggestions(records, exceptionalSolvers);
                }
                else
                {
                    IEnumerable<object> records;
                    records = tPerson.SuggestRoleMembers(solverGroupId, string.Empty, true);
                    // exceptionalSolvers is still null on this path, so only the group members are
                    // passed in.
                    results = SuggestPersonModel.GetSuggestions(records, exceptionalSolvers);
                }
            }
            else if (model.Type == "value")
            {
                if (!string.IsNullOrEmpty(model.Query))
                {
                    var personIds = model.Query.Split(model.Delimiter[0]);

                    foreach (var personId in personIds)
                    {
                        var person = tPerson.SuggestOne(int.Parse(personId));
                        // Values are checked only when sectionId is positive; with sectionId 0
                        // every id is dropped and the result is empty.
                        if (person != null && sectionId > 0)
                        {
                            // Solver or operator membership gives a plain row; only failing that,
                            // an exceptional-solver role gives a row tagged "exceptional"; a
                            // person with neither role is left out.
                            if (tPerson.HaveTicketRole(person.PersonId, null, sectionId, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator, false))
                            {
                                results.Add(SuggestPersonModel.GetSuggestion(person));
                            }
                            else if (tPerson.HaveTicketRole(person.PersonId, null, sectionId, tPerson.TicketRoles.SectionExceptionalSolver, false))
                            {
                                results.Add(SuggestPersonModel.GetSuggestion(person, "exceptional"));
                            }
                        }
                    }
                }
            }
            else { throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type)); }

            // API: Get Availability Info
            List<SuggestPersonModel> result = await solversAvailabilityService.GetAvailabilityInfoAsync(results, ticketId, cancellationToken);

            // Each enriched model is mapped to the view model sent to the client.
            var viewModelResult = result.Select<SuggestPersonModel, SuggestPersonViewModel>(s => AvailabilityInfoMapper.ToSuggestPersonViewModel(s));

            return Json(viewModelResult);
        }

        /// <summary>
        /// Solver lookup for a bulk action on several tickets; ticketIds is passed as a string to
        /// the searches unchanged.
        /// </summary>
        public async Task<JsonResult> SuggestSectionSolversForTicketsAsync(SuggestQueryModel model, int sectionId, string ticketIds, int solverGroupId = 0, CancellationToken cancellationToken = default)
        {
            List<SuggestPersonModel> results = new List<SuggestPersonModel>();
            if (model.Type == "suggestion")
            {
                model.Query = model.Query ?? string.Empty;
                // Same choice between section search and solver-group members as in
                // SuggestSectionSolversAsync.
                IEnumerable<object> exceptinalSolvers = null;
                if (solverGroupId == 0 || !string.IsNullOrEmpty(model.Query))
                {
                    var records = tPerson.SuggestSectionSolversForTickets(ticketIds, sectionId, model.Query);
                    exceptinalSolvers = tPerson.SuggestSectionExceptionalSolversForTickets(ticketIds, sectionId, model.Query);

                    results = SuggestPersonModel.GetSuggestions(records, exceptinalSolvers);
                }
                else
                {
                    var records = tPerson.SuggestRoleMembers(solverGroupId, string.Empty, true);
                    results = SuggestPersonModel.GetSuggestions(records, exceptinalSolvers);
                }

            }
            else if (model.Type == "value")
            {
                if (!string.IsNullOrEmpty(model.Query))
                {
                    var personIds = model.Query.Split(model.Delimiter[0]);

                    foreach (var personId in personIds)
                    {
                        // Unlike the single-ticket lookup, values are not checked against any
                        // section role here.
                        var person = tPerson.SuggestOne(int.Parse(personId));
                        if (person != null)
                        {
                            results.Add(SuggestPersonModel.GetSuggestion(person));
                        }
                    }
                }
            }
            else { throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type)); }

            // API: Get Availability Info
            List<SuggestPersonModel> result = await solversAvailabilityService.GetAvailabilityInfoAsync(results, null, cancellationToken);

            var viewModelResult = result.Select<SuggestPersonModel, SuggestPersonViewModel>(s => AvailabilityInfoMapper.ToSuggestPersonViewModel(s));

            return Json(viewModelResult);
        }

        /// <summary>
        /// Sections offered when picking a ticket template's section, searched with the current
        /// person's id.
        /// </summary>
        public JsonResult SuggestSectionForTicketTemplate(SuggestQueryModel model)
        {
            if (model.Type == "suggestion")
            {
                var sections = new List<SuggestSectionModel>();
                var records = tHdSection.SuggestForTicketTemplate(model.Query, PersonPrincipal.CurrentPersonId); ;

                records.Map(section =>
                {
                    if (!string.IsNullOrEmpty(section.sHdSectionNewHdTicketUrl))
                    {
                        section.sHdSectionNewHdTicketUrl = Url.Content(section.sHdSectionNewHdTicketUrl);
                    }
                    return true;
                });

                foreach (var section in records) { sections.Add(section.GetSuggestModel(true)); }

                return Json(sections);
            }
            if (model.Type == "value")
            {
                var sections = new List<SuggestSectionModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    string[] sectionIds = model.Query.Split(model.Delimiter[0]);

                    using (ConnectionScope.Get())
                    {
                        foreach (string sectionId in sectionIds)
                        {
                            var section = tHdSection.Get(int.Parse(sectionId), false);

                            if (section != null)
                            {
                                if (!string.IsNullOrEmpty(section.sHdSectionNewHdTicketUrl))
                                {
                                    section.sHdSectionNewHdTicketUrl = Url.Content(section.sHdSectionNewHdTicketUrl);
                                }

                                sections.Add(section.GetSuggestModel(true));
                            }
                        }
                    }
                }

                return Json(sections);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }

        /// <summary>
        /// Returns the new-ticket type columns of a section, or HTTP 404 when the id does not
        /// resolve.
        /// </summary>
        public JsonResult GetNewTicketTypeColumns(int id)
        {
            var section = tHdSection.Get(id, false);
            if (section == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }
            var values = section.GetNewTicketTypeColumns();
            return Json(values);
        }

        /// <summary>
        /// Reports whether the current person holds any role in the section, wrapped as { result }.
        /// </summary>
        public JsonResult GetRightsForTickets(int sectionId)
        {
            var result = PersonPrincipal.CurrentPerson.HaveSectionAnyRole(sectionId);
            return Json(new { result });
        }

        /// <summary>
        /// Renders the section display template only for AJAX requests; a normal page request gets
        /// 404 just like a missing section.
        /// </summary>
        public ActionResult Index(int id)
        {
            if (IsAjaxRequest)
            {
                tHdSection section = tHdSection.GetLocalizedSection(id);
                if (section == null)
                {
                    throw new CustomHttpException(HttpStatusCode.NotFound);
                }

                return PartialView("DisplayTemplates/Section", section);
            }

            throw new CustomHttpException(HttpStatusCode.NotFound);
        }

        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager",
            RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> SectionDetailAsync(int id, CancellationToken cancellationToken)
        {
            // The details model is loaded first because its removal date, target, home page and
            // folder flags decide which commands the page toolbar shows.
            SectionDetailsModel model = await new SectionDetailsModel().GetAsync(id, newTicketSectionFormService, cancellationToken);

            SectionsHelper data = new SectionsHelper()
            {
                SectionRemoved = model.dHdSectionRemoved.HasValue,
                SelectedSectionId = id,
                TargetSectionId = model.TargetHdSectionId,
                HomePage = model.HomePage,
                Folder = model.bHdSectionFolder
            };
            // SectionsHelper carries those flags into SetCommands for the SectionDetail page.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.SectionDetail, data);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail");
            return View("~/Views/Section/Detail.cshtml", model);
        }

        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager",
            RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> EditAsync(int id, CancellationToken cancellationToken)
        {
            // EntityNotFoundException is thrown when the loader returns null for the id.
            SectionEditModel model = await new SectionEditModel().GetAsync(id, false, ticketRepository,
                newTicketSectionFormService, propertyRepository, cancellationToken);
            if (model == null)
            {
                throw new EntityNotFoundException(id);
            }

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/detail/edit");
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager",
            RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public async Task<ActionResult> EditAsync(SectionEditModel model, CancellationToken cancellationToken)
        {
            // An id of 0 means the form is creating a new section rather than editing one.
            bool createSection = model.iHdSectionId == 0;

            if (!createSection)
            {
                // Marks the custom columns as not new for an existing section, before they are
                // validated and fetched below.
                model.CustomCols.New = false;
            }

            // Holds the custom-column object so it can be put back on the model if saving fails
            // with the model-error FormatException.
            var oldCustomColumns = model.CustomCols;

            #region validace

            // A full section needs mailbox, tag and ticket-type settings; a link
            // (UseTargetSection) only needs a name and a target, which the else branch checks.
            if (!model.UseTargetSection)
            {
                // One limit of 255 characters is shared by all the text fields checked below.
                const int maxLength = 255;

                if (string.IsNullOrEmpty(model.sHdSectionShort))
                {
                    ModelState.AddModelError("sHdSectionShort", Localization.FillInThisField);
                }
                else
                {
                    if (model.sHdSectionShort.Length > maxLength)
                    {
                        ModelState.AddModelError("sHdSectionShort", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                    }
                }

                if (string.IsNullOrEmpty(model.sHdSectionEmail))
                {
                    ModelState.AddModelError("sHdSectionEmail", Localization.FillInThisField);
                }

                // TicketTypeId 0 means no ticket type was chosen.
                if (model.TicketTypeId == 0)
                {
                    ModelState.AddModelError("TicketTypeId", Localization.FillInThisField);
                }





                // The null-conditional makes a null field compare as false, so empty optional
                // fields pass these checks.
                if (model.sHdSectionEmail?.Length > maxLength)
                {
                    ModelState.AddModelError("sHdSectionEmail", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.sHdSectionPhone?.Length > maxLength)
                {
                    ModelState.AddModelError("sHdSectionPhone", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.sHdSectionMessageTagPrefix?.Length > maxLength)
                {
                    ModelState.AddModelError("sHdSectionMessageTagPrefix", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.sHdSectionMessageTagSuffix?.Length > maxLength)
                {
                    ModelState.AddModelError("sHdSectionMessageTagSuffix", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.EwsServerName?.Length > maxLength)
                {
                    ModelState.AddModelError("EwsServerName", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.sHdSectionImapServer?.Length > maxLength)
                {
                    ModelState.AddModelError("sHdSectionImapServer", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.EwsClientId?.Length > maxLength)
                {
                    ModelState.AddModelError("EwsClientId", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.EwsTenantId?.Length > maxLength)
                {
                    ModelState.AddModelError("EwsTenantId", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                // The literal value {*********} is exempt from the length check; any other value
                // longer than 255 fails.
                if (model.EwsClientSecret?.Length > maxLength && model.EwsClientSecret != "{*********}")
                {
                    ModelState.AddModelError("EwsClientSecret", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.EwsLogin?.Length > maxLength)
                {
                    ModelState.AddModelError("EwsLogin", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.sHdSectionMailboxLogin?.Length > maxLength)
                {
                    ModelState.AddModelError("sHdSectionMailboxLogin", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.sHdSectionMailboxPassword?.Length > maxLength && model.sHdSectionMailboxPassword != "{*********}")
                {
                    ModelState.AddModelError("sHdSectionMailboxPassword", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                if (model.sHdSectionMessageFolder?.Length > maxLength)
                {
                    ModelState.AddModelError("sHdSectionMessageFolder", string.Format(Localization.StringMaxLength, string.Empty, maxLength));
                }

                // Prefix and suffix are required and must pass ValidatePrefixSuffix; the length
                // errors above can be reported together with these.
                if (string.IsNullOrWhiteSpace(model.sHdSectionMessageTagPrefix))
                {
                    ModelState.AddModelError("sHdSectionMessageTagPrefix", Localization.FillInThisField);
                }
                else if (!Mimerex.API.Internal.Section.ValidatePrefixSuffix(model.sHdSectionMessageTagPrefix))
                {
                    ModelState.AddModelError("sHdSectionMessageTagPrefix", Localization.PrefixSuffixAllowedChars);
                }

                if (string.IsNullOrWhiteSpace(model.sHdSectionMessageTagSuffix))
                {
                    ModelState.AddModelError("sHdSectionMessageTagSuffix", Localization.FillInThisField);
                }
                else if (!Mimerex.API.Internal.Section.ValidatePrefixSuffix(model.sHdSectionMessageTagSuffix))
                {
                    ModelState.AddModelError("sHdSectionMessageTagSuffix", Localization.PrefixSuffixAllowedChars);
                }

                if (model.CreateNewFollowingRequest && model.CreateNewFollowingRequestToSection == null)
                {
                    ModelState.AddModelError("CreateNewFollowingRequestToSection", Localization.FillInThisField);
                }

                if (model.SectionShortcutCheckbox && model.TargetHdSectionId == null)
                {
                    ModelState.AddModelError("TargetHdSectionId", Localization.FillInThisField);
                }

                // Example: an order of -1 or 1000000 fails and shows the range 0 to 999999.
                double maximalnOrder = 999999;
                if (model.nHdSectionOrder < 0 || model.nHdSectionOrder > maximalnOrder)
                {
                    ModelState.AddModelError("nHdSectionOrder", string.Format(Localization.InsertNumberBetween, 0, maximalnOrder));
                }

                // Called after the length checks and before the credential test, so the length
                // checks see the values as posted and the credential test sees the values as
                // returned from ResolveSectionSecretsAsync.
                await sectionService.ResolveSectionSecretsAsync(model, cancellationToken);

                // Graph connection settings checks
                if (model.MailServerConnectionTypeId == 2)
                {
                    if (!string.IsNullOrWhiteSpace(model.EwsLogin) && !string.IsNullOrWhiteSpace(model.EwsClientId) &&
                        !string.IsNullOrWhiteSpace(model.EwsTenantId) && !string.IsNullOrWhiteSpace(model.EwsClientSecret))
                    {
                        List<string> graphPermission = ["Mail.ReadWrite"];
                        if (!Mimerex.API.Internal.ApplicationToken.HasApplicationPermissions(model.EwsClientId, model.EwsTenantId, model.EwsClientSecret, graphPermission))
                        {
                            ModelState.AddModelError(string.Empty, string.Format(Localization.SectionLoadingMessagesGraphApiPermissionsNotGranted, graphPermission.First(), model.EwsClientId));
                        }
                    }
                    else
                    {
                        // When Graph settings are missing
                        if (model.GraphChangeNotificationEnabled && DbProperty.RestApiUrl.Contains("localhost", StringComparison.OrdinalIgnoreCase))
                        {
                            ModelState.AddModelError(string.Empty, Localization.SectionLoadingMessagesGraphApiChangeNotificationLocalhostError);
                        }
                        else if (model.GraphChangeNotificationEnabled && DbProperty.RestApiUrl.Contains("http://", StringComparison.OrdinalIgnoreCase))
                        {
                            ModelState.AddModelError(string.Empty, Localization.SectionLoadingMessagesGraphApiChangeNotificationHttpError);
                        }
                    }
                }

                // Validation fills InvalidFormat with field names and values separated by ';'.
                model.CustomCols.ValidateValues(ControllerContext.HttpContext, "CustomCols");

                if (!string.IsNullOrEmpty(model.CustomCols.InvalidFormat))
                {
                    // Entries come in pairs and only even indexes are read as field names.
                    // Example: "Col_Suggest;x;Col2;y;" splits into 5 parts; i takes 0 and 2,
                    // giving errors on "Col" and "Col2".
                    string[] invalidFiels = model.CustomCols.InvalidFormat.Split(';');
                    for (int i = 0; i < invalidFiels.Length - 1; i += 2)
                    {
                        string invalidFieldName = invalidFiels[i];
                        if (invalidFiels[i].Contains("_Suggest"))
                        {
                            // Removes the last eight characters, the length of "_Suggest", so the
                            // error lands on the base field.
                            invalidFieldName = invalidFiels[i].Substring(0, invalidFiels[i].Length - "_Suggest".Length);
                        }
                        ModelState.AddModelError(invalidFieldName, Localization.InvalidValue);
                    }
                    // A general message is added besides the per-field ones so the form shows it
                    // at the top.
                    ModelState.AddModelError("", Localization.InvalidFormat);
                }

                try
                {
                    // Custom column values are read from the request only for sections without a
                    // target; a new section also starts with no default ticket template.
                    if (model.TargetHdSectionId == null)
                    {
                        model.CustomCols.FetchValues(ControllerContext.HttpContext, "CustomCols", ModelState);
                        if (createSection)
                        {
                            model.DefaultTicketTemplateId = null;
                        }
                    }
                }
                catch (FormatException e)
                {
                    // This special message keeps the column object as it is instead of adding the
                    // exception text to the form.
                    if (e.Message.Equals(CustomColumns.ModelErrorException))
                    {
                        oldCustomColumns = model.CustomCols;
                    }
                    else
                    {
                        ModelState.AddModelError(string.Empty, e.Message);
                    }
                }

                // The form is shown again with every gathered error before any field is cleared
                // below, so the user's input is kept.
                if (!ModelState.IsValid)
                {
                    return EditView(model, createSection);
                }

                // Fields that the chosen mail connection type does not use are cleared so they are
                // not saved.
                if (model.MailServerConnectionTypeId == 2)
                {
                    //API Exchange
                    model.sHdSectionImapServer = null;
                    model.ImapPort = null;
                    model.bHdSectionImapSsl = false;
                    model.sHdSectionMailboxPassword = null;
                    model.sHdSectionMailboxLogin = model.EwsLogin;
                }
                else if (model.MailServerConnectionTypeId == 3)
                {
                    model.sHdSectionImapServer = null;
                    model.ImapPort = null;
                    model.bHdSectionImapSsl = false;
                    model.GraphChangeNotificationEnabled = false;

                    // Within type 3, Basic keeps the password and drops the client secret, while
                    // ModernBasic is stored as connection type 5 with the login taken from
                    // EwsLogin.
                    if (model.EwsAuthType == SectionEditModel.EwsAuthenticationType.Basic)
                    {
                        model.EwsClientSecret = null;
                    }
                    else if (model.EwsAuthType == SectionEditModel.EwsAuthenticationType.ModernBasic)
                    {
                        model.MailServerConnectionTypeId = 5;
                        model.sHdSectionMailboxPassword = null;
                        model.sHdSectionMailboxLogin = model.EwsLogin;
                    }
                }
                else
                {
                    // Every type other than 2 and 3 clears the message-folder, read-marking,
                    // server name and change-notification settings.
                    model.bHdSectionMessageReadOnlyUnread = false;
                    model.bHdSectionMessageMarkRead = false;
                    model.UseMessageFolder = false;
                    model.sHdSectionMessageFolder = null;
                    model.EwsServerName = null;
                    model.GraphChangeNotificationEnabled = false;
                }

                // The folder name is kept only when UseMessageFolder is set, whichever connection
                // type is chosen.
                if (!model.UseMessageFolder)
                {
                    model.sHdSectionMessageFolder = null;
                }
            }
            else
            {
                // For a link only a null name is refused; an empty string passes here.
                if (model.sHdSectionShort == null)
                {
                    ModelState.AddModelError("sHdSectionShort", Localization.FillInThisField);
                }

                if (model.TargetHdSectionId == null)
                {
                    ModelState.AddModelError("TargetHdSectionId", Localization.FillInThisField);
                }

                if (!ModelState.IsValid)
                {
                    return EditView(model, createSection);
                }
                // A link keeps its name and target only; mail, ticket and feedback settings are
                // reset and the link is stored as a folder with ticket type 1 and shown in the
                // service catalog.
                model.sHdSectionEmail = null;
                model.sHdSectionMessageTagPrefix = null;
                model.sHdSectionMessageTagSuffix = null;
                model.bHdSectionDefault = false;
                model.sHdSectionPhone = null;
                model.sHdSectionImapServer = null;
                model.sHdSectionUserShowFields = null;
                model.nHdSectionUserReopenDays = null;
                model.bHdSectionMessageRemove = false;
                model.sHdSectionMailboxLogin = null;
                model.sHdSectionMailboxPassword = null;
                model.bHdSectionHdTicketUserRead = false;
                model.UserManagerCanReadTickets = true;
                model.bHdSectionFolder = true;
                model.sHdSectionNewHdTicketUrl = null;
                model.sHdSectionHdTicketCustomWorkflowUrl = null;
                model.sHdSectionHdTicketCustomWorkflowUrl = null;
                model.bHdSectionMessageReadOnlyUnread = false;
                model.bHdSectionMessageMarkRead = false;
                model.sHdSectionMessageFolder = null;
                model.bHdSectionImapSsl = false;
                model.TicketTypeId = 1;
                model.ImapPort = null;
                model.UseFeedback = false;
                model.CustomFeedbackUrl = null;
                model.DefaultLanguageId = null;
                model.DefaultLanguageId = null;
                model.CreateNewFollowingRequest = false;
                model.CreateNewFollowingRequestToSection = null;
                model.ShowInServiceCatalog = true;
                model.ForceUseSolverLicense = false;
            }

            // The colour is stored as an integer in BGR byte order. Example: "#FF8000" gives R FF,
            // G 80, B 00, the string "0080FF" and TileColor 33023.
            Color color = ColorTranslator.FromHtml(model.TileColorHex);
            string colorString = color.B.ToString("X2") + color.G.ToString("X2") + color.R.ToString("X2"); // Back to BGR

            model.TileColor = int.Parse(colorString, System.Globalization.NumberStyles.HexNumber);

            // The plain-text description is derived from the HTML, with "----Original message----"
            // passed to StripHtml as its second argument; a null HTML becomes an empty
            // description.
            model.mHdSectionDesc = StringLib.StripHtml(model.DescriptionHtml ?? string.Empty, "----Original message----");

            #endregion

            try
            {
                // The chosen SharePoint folders are copied onto the model right before saving;
                // with no SharepointFolders the value is null.
                model.KnowledgeSharepointFolders = model.SharepointFolders?.SectionFolders;
                tHdSection.CreateOrUpdate(model);
            }
            catch (FormatException e)
            {
                // On the special model-error message the saved custom-column object is put back
                // before the form is shown again.
                if (e.Message.Equals(CustomColumns.ModelErrorException))
                {
                    model.CustomCols = oldCustomColumns;
                }
                else
                {
                    ModelState.AddModelError(string.Empty, e.Message);
                }

                return EditView(model, createSection);
            }
            catch (ValidationException ex)
            {
                ModelState.AddModelError(ex.Field, ex.Message);
                return EditView(model, createSection);
            }
            catch (InheritanceException ex)
            {
                ModelState.AddModelError("TargetHdSectionId", ex.Message);
                return EditView(model, createSection);
            }

            // CustomNotifications is indexed by each NotificationKind's numeric value, so it needs
            // one entry for every value of the enum. This loop, the redirects below and the save
            // all read model.iHdSectionId, so for a new section they depend on the id being set on
            // the model by CreateOrUpdate.
            foreach (NotificationKind element in Enum.GetValues(typeof(NotificationKind)))
            {
                EditNotificationModel.Update(model.iHdSectionId, element.ToString(), model.CustomNotifications[(int)element]);
            }

            // In a popup the section id, a createSection flag and the parent target are handed to
            // the PopupEmpty page; otherwise the browser goes to the section detail.
            if (model.Popup)
            {
                return RedirectToAction("Index", "PopupEmpty", new
                {
                    id = model.iHdSectionId,
                    sectionId = model.iHdSectionId,
                    success = createSection ? "createSection" : null as string,
                    parentSectionId = model.TargetHdSectionId
                });
            }
            return RedirectToAction("SectionDetail", "Section", new { id = model.iHdSectionId });
        }

        /// <summary>
        /// Shared by every path that shows the form again; the help page switches between create
        /// and edit, and NoNav is set on the view.
        /// </summary>
        private ActionResult EditView(SectionEditModel model, bool createSection)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/" + (createSection ? "create_service" : "edit"));
            ViewBag.NoNav = true;
            return View("~/Views/Section/Edit.cshtml", model);
        }

        /// <summary>
        /// Creating needs the Administrator or SettingsManager role; SectionAdmin, accepted for
        /// editing, is not listed here.
        /// </summary>
        [AccessAuthorize(Roles = "Administrator,SettingsManager")]
        public async Task<ActionResult> CreateAsync(int parentSectionId, CancellationToken cancellationToken)
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitOk);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/create-service");

            var model = new SectionEditModel();
            model.ShowInServiceCatalog = true;
            model.DescriptionHtml = string.Empty;
            // A child section starts with its parent's mail address, phone, tag prefix and suffix,
            // ticket type, colour and requester settings; a top-level section gets ticket type 1
            // and 9999 reopen days.
            if (parentSectionId != 0)
            {
                var parent = await new SectionEditModel().GetAsync(parentSectionId, false, ticketRepository,
                    newTicketSectionFormService, propertyRepository, cancellationToken);

                model.iHdSectionId = 0;
                model.liHdSectionParentHdSectionId = parentSectionId;
                model.sHdSectionMessageTagPrefix = parent.sHdSectionMessageTagPrefix;
                model.sHdSectionMessageTagSuffix = parent.sHdSectionMessageTagSuffix;
                model.sHdSectionEmail = parent.sHdSectionEmail;
                model.sHdSectionPhone = parent.sHdSectionPhone;
                model.TicketTypeId = parent.TicketTypeId;
                model.TileColor = parent.TileColor;
                model.sHdSectionUserShowFields = parent.sHdSectionUserShowFields;
                model.nHdSectionUserReopenDays = parent.nHdSectionUserReopenDays;
                model.UsedByManyTickets = false;
            }
            else
            {
                model.TicketTypeId = 1;
                model.nHdSectionUserReopenDays = 9999;
            }

            // Reverses the BGR packing. Example: TileColor 33023 is 0x0080FF, read by
            // Color.FromArgb as R 00, G 80, B FF; swapping gives "#FF8000".
            if (model.TileColor.HasValue)
            {
                Color colorNumber = Color.FromArgb(model.TileColor.Value);
                var color = Color.FromArgb(colorNumber.B, colorNumber.G, colorNumber.R); // Back to BGR
                model.TileColorHex = "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
            }
            else
            {
                // With no inherited colour, the first colour offered is marked selected, and both
                // the hex and integer forms are set from it.
                model.AllColors.FirstOrDefault().Selected = true;
                model.TileColorHex = "#" + model.AllColors.FirstOrDefault().Value;
                Color color = ColorTranslator.FromHtml(model.TileColorHex);
                string colorString = color.B.ToString("X2") + color.G.ToString("X2") + color.R.ToString("X2"); // Back to BGR
                model.TileColor = int.Parse(colorString, System.Globalization.NumberStyles.HexNumber);
            }

            // The folder options are set up before the view is built.
            model.SetSharepointFolders();
            return View("Edit", model);
        }

        /// <summary>
        /// Removes or restores a section as chosen by removeSection; an inheritance conflict comes
        /// back as result false with the message rather than as an HTTP error.
        /// </summary>
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager",
            RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
        public ActionResult RemoveOrRecover(int sectionId, bool removeSection)
        {
            try
            {
                tHdSection.RemoveOrRecoverSection(sectionId, removeSection);
            }
            catch (InheritanceException ex)
            {
                return Json(new { result = false, message = ex.Message });
            }
            return Json(new { result = true });
        }

        /// <summary>
        /// Builds the current user's flags for one section; solver counts either the solver or the
        /// operator role, and isAutomation and isKBSectionCollaborator are fixed at false.
        /// </summary>
        public ActionResult GetCurrentUserRights(int? sectionId)
        {
            var isSectionSolver = tPerson.IsSectionSolver(PersonPrincipal.CurrentPersonId, sectionId.Value)
                | tPerson.IsSectionOperator(PersonPrincipal.CurrentPersonId, sectionId.Value);
            var isManager = tPerson.IsSectionManager(PersonPrincipal.CurrentPersonId, sectionId.Value);
            var isSectionRequester = tPerson.IsSectionRequestsReporter(PersonPrincipal.CurrentPersonId, sectionId.Value);

            return Json(new { isSectionSolver, isSectionRequester, isManager, isAutomation = false, isKBSectionCollaborator = false });
        }

        /// <summary>
        /// The section's first state is the one with the NEW behaviour, falling back to OPEN; with
        /// neither, state 0 and a null group are returned.
        /// </summary>
        public ActionResult GetFirstState(int? sectionId)
        {
            Mimerex.API.Common.Model.Database.TicketState firstState = Mimerex.API.SD.TicketState.GetByBehaviorId(TicketStateBehavior.BehaviorId.TYPE_NEW, sectionId.Value)
                ?? Mimerex.API.SD.TicketState.GetByBehaviorId(TicketStateBehavior.BehaviorId.TYPE_OPEN, sectionId.Value);

            return Json(new { state = firstState?.id ?? 0, groupId = firstState?.SolverGroupRoleId });
        }

        /// <summary>
        /// Replaces the class rule so callers from either the SD or the AM module can use this
        /// member lookup.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public JsonResult SuggestMember(SuggestQueryModel model, bool person, bool hostAllowed = true, bool suggestApprovers = false, bool onlyWithEmails = false)
        {
            if (model.Type == "suggestion")
            {
                IEnumerable<object> records = EditRightsModel.GetNewSectionMembersComboBoxItems(hostAllowed,
                    model.Query, suggestApprovers, onlyWithEmails);

                var results = new List<SuggestUserOrGroupModel>();
                // When more than one Entra tenant is set up, GetSuggestion receives true for every
                // row.
                bool hasMultipleEntraTenants = MSEntraTenant.GetAll().Count() > 1;
                foreach (dynamic record in records)
                {
                    results.Add(SuggestUserOrGroupModel.GetSuggestion(record, null, hasMultipleEntraTenants));
                }

                return Json(results);
            }
            if (model.Type == "value")
            {
                var results = new List<SuggestUserOrGroupModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    var personRoleIds = model.Query.Split(model.Delimiter[0]);

                    // The person flag tells whether the ids are person ids or role ids, and it is
                    // passed into each row so the client can tell them apart.
                    if (person)
                    {
                        foreach (var personId in personRoleIds)
                        {
                            dynamic person1 = tPerson.SuggestOne(int.Parse(personId));
                            if (person1 != null)
                            {
                                // An empty second display line becomes an empty string, and an
                                // empty primary email falls back to the second email.
                                results.Add(new SuggestUserOrGroupModel(
                                    person1.PersonId, person1.DisplayLine1,
                                    string.IsNullOrEmpty(person1.DisplayLine2) ? string.Empty : person1.DisplayLine2,
                                    person1.PersonPortraitHash,
                                    string.IsNullOrEmpty(person1.PersonEmail) ? person1.PersonEmail2 : person1.PersonEmail,
                                    string.Empty, person));
                            }
                        }
                    }
                    else
                    {
                        foreach (var roleId in personRoleIds)
                        {
                            dynamic role1 = tRole.SuggestOne(int.Parse(roleId));
                            if (role1 != null)
                            {
                                // Role rows have no portrait and carry the role's description in
                                // place of the empty string used for persons.
                                results.Add(new SuggestUserOrGroupModel(
                                    role1.Id, role1.DisplayLine1,
                                    string.IsNullOrEmpty(role1.DisplayLine2) ? string.Empty : role1.DisplayLine2,
                                    null,
                                    string.IsNullOrEmpty(role1.PersonEmail) ? role1.PersonEmail2 : role1.PersonEmail,
                                    role1.Description, person));
                            }
                        }
                    }
                }

                return Json(results);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }

        /// <summary>
        /// Sections offered when setting rights; the "value" branch reads rows straight from the
        /// table through Dapper.Contrib on the scope's connection instead of tHdSection.Get.
        /// </summary>
        public JsonResult SuggestForRights(SuggestQueryModel model)
        {
            if (model.Type == "suggestion")
            {
                var sections = new List<SuggestSectionModel>();
                var records = tHdSection.SuggestForRights(model.Query);

                foreach (var section in records) { sections.Add(section.GetSuggestModel(true)); }

                return Json(sections);
            }
            if (model.Type == "value")
            {
                var sections = new List<SuggestSectionModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    string[] sectionIds = model.Query.Split(model.Delimiter[0]);

                    using (var scope = ConnectionScope.Get())
                    {
                        foreach (string sectionId in sectionIds)
                        {
                            var section = scope.Connection.Get<tHdSection>(int.Parse(sectionId));

                            if (section != null) { sections.Add(section.GetSuggestModel(true)); }
                        }
                    }
                }

                return Json(sections);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
        }

        /// <summary>
        /// Shows a section's description as a modal partial for AJAX requests and as a full page
        /// otherwise, with 404 when the id is missing.
        /// </summary>
        public ActionResult Detail(int id)
        {
            var section = tHdSection.Get(id, false);
            if (section == null)
            {
                throw new CustomHttpException(HttpStatusCode.NotFound);
            }

            if (IsAjaxRequest)
            {
                return PartialView("_DetailModal", section);
            }

            return View("DescriptionDetail", section);
        }

        public async Task<ActionResult> EditNotificationAsync(string notification, CancellationToken cancellationToken)
        {
            // The notification comes in as a JSON string argument and is deserialised by hand.
            var model = JsonConvert.DeserializeObject<EditNotificationModel>(notification);

            MessageTemplateVariableHelper variableHelper = new MessageTemplateVariableHelper(newTicketSectionFormService, formEditorService);

            // The same event type is combined once with NotificationSubject and once with
            // NotificationText, giving separate variable lists for the subject and the body.
            model.SubjectVariables = await variableHelper.GetAsync(model.SectionId, model.SectionsIds,
                model.messageTemplateEventType | MessageTemplateVariableHelper.MessageTemplateEventType.NotificationSubject, cancellationToken);
            model.MessageVariables = await variableHelper.GetAsync(model.SectionId, model.SectionsIds,
                model.messageTemplateEventType | MessageTemplateVariableHelper.MessageTemplateEventType.NotificationText, cancellationToken);

            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/notification/message-template");
            return PartialView("~/Views/Section/_EditNotification.cshtml", model);
        }

        /// <summary>
        /// Returns the section's display data as JSON, with removed set when a removal date exists
        /// and a missing HTML description sent as an empty string.
        /// </summary>
        public JsonResult GetSectionById(int sectionId)
        {
            using (ConnectionScope.Get())
            {
                var section = tHdSection.Get(sectionId, true);
                return Json(new
                {
                    name = Models.Sections.SectionsTreeModel.GetSectionName(section),
                    description = section.mHdSectionDesc,
                    descriptionHtml = section.DescriptionHtml ?? string.Empty,
                    keywords = section.Keywords,
                    color = section.TileColorHexaString,
                    iconId = section.LibraryIconId,
                    removed = section.dHdSectionRemoved.HasValue,
                    hasLinks = section.HasChildSections
                });
            }
        }

        public JsonResult GetTargetSectionDefaultTicketTemplate(int sectionId)
        {
            using (ConnectionScope.Get())
            {
                // Null when the section has no default ticket template.
                int? ticketTemplateId = tHdSection.GetDefaultTicketTemplateId(sectionId);
                return Json(new { ticketTemplateId });
            }
        }

        /// <summary>
        /// Renders the icon picker from a new, empty view model that the mapper fills.
        /// </summary>
        public ActionResult ChangeIcon()
        {
            var request = new SectionChangeIconViewModel();
            var viewModel = ServiceMapper.ToServiceChangeIconViewModel(request);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/service-desk/service/catalog/icons");
            return PartialView("_ChangeIcon", viewModel);
        }

        [HttpPost]
        public ActionResult UploadIcon()
        {
            // Every uploaded file is handled inside one transaction, committed only after the
            // whole loop has run.
            var files = Request.Form.Files;
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                for (var i = 0; i < files.Count; i++)
                {
                    var file = files[i];
                    var stream = file.OpenReadStream();
                    var fileName = Path.GetFileName(file.FileName);
                    // The name check runs before the file is accepted, so it also runs for files
                    // that are skipped next.
                    var existing = scope.Connection.QueryFirstOrDefault<LibraryIcon>(
                        "SELECT TOP 1 * FROM LibraryIcon WHERE Name=@FileName",
                        new { FileName = fileName },
                        scope.Transaction);

                    // Only non-empty files with a .png extension in any letter case are stored;
                    // others are skipped without an error.
                    if (file.Length > 0 && stream != null && Path.GetExtension(fileName).Equals(".png", StringComparison.OrdinalIgnoreCase))
                    {
                        int? insertedId;
                        // SCOPE_IDENTITY returns the id of the row just inserted, read back by
                        // ExecuteScalar.
                        using var MyCommandInsert = new SqlCommand("INSERT LibraryIcon"
                        + "(Name, Content)" + " VALUES(@Name, @Content)" + " SELECT SCOPE_IDENTITY() AS id", scope.LegacyConnection, scope.LegacyTransaction);
                        MyCommandInsert.Parameters.AddWithValue("Name", fileName);
                        // The stream itself is bound as VarBinary, so the content is read from the
                        // upload while the command runs.
                        MyCommandInsert.Parameters.Add("Content", SqlDbType.VarBinary).Value = stream;

                        insertedId = Convert.ToInt32(MyCommandInsert.ExecuteScalar());
                        if (existing != null && insertedId.HasValue)
                        {
                            // A duplicate name gets the new id appended. Example: "logo.png"
                            // already present and new id 42 gives "logo-42.png"; the older row
                            // keeps its name.
                            var updatedFileName = Path.GetFileNameWithoutExtension(fileName) + "-" + insertedId.Value.ToString() + Path.GetExtension(fileName);
                            scope.Connection.Query(
                                "UPDATE LibraryIcon SET Name=@NewName WHERE Id = @IconId",
                                new { NewName = updatedFileName, IconId = insertedId },
                                scope.Transaction);
                        }
                    }
                }
                scope.CommitTransaction();
            }
            // The library partial is rebuilt from a new view model so the list shows the icons
            // just stored.
            var request = new SectionChangeIconViewModel();
            var viewModel = ServiceMapper.ToServiceChangeIconViewModel(request);
            return PartialView("_ChangeIconLibrary", viewModel.LibraryIcons);
        }

        /// <summary>
        /// Deletes a library icon unless it is a system icon or is still used by a section that has
        /// not been removed.
        /// </summary>
        public JsonResult DeleteIcon(int iconId)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                bool? isSystemIcon = scope.Connection.QueryFirstOrDefault<bool?>(
                    "SELECT TOP 1 SystemIcon FROM LibraryIcon WHERE Id=@iconId",
                    new { iconId },
                    scope.Transaction
                );

                // A missing row gives null and a system icon gives true, and both end in an
                // exception.
                if (isSystemIcon == null || isSystemIcon.Value)
                {
                    throw new InvalidOperationException("Nonexistent or system icon cannot be deleted.");
                }

                int? section = scope.Connection.QueryFirstOrDefault<int?>(
                        "SELECT TOP 1 iHdSectionId FROM tHdSection WHERE dHdSectionRemoved IS NULL AND LibraryIconId = @iconId",
                        new { iconId },
                        scope.Transaction
                    );

                // Returns "service" without committing when any active section still uses the
                // icon.
                if (section != null)
                {
                    return Json(new { Result = "service" });
                }

                // Removed sections that still point at the icon are first switched to icon id 1 so
                // they keep a reference before the row is deleted.
                scope.Connection.Query(@"
                UPDATE tHdSection SET LibraryIconId = 1 WHERE LibraryIconId = @iconId
                DELETE LibraryIcon WHERE Id = @iconId",
                    new { iconId },
                    scope.Transaction
                );

                scope.CommitTransaction();
                return Json(new { Result = "ok" });
            }
        }

        /// <summary>
        /// Open without sign-in and cached by the client for int.MaxValue seconds, varying by every
        /// query key, so a new icon id gives a new URL.
        /// </summary>
        [AllowAnonymous()]
        [ResponseCache(Location = ResponseCacheLocation.Client, Duration = int.MaxValue, VaryByQueryKeys = new[] { "*" })]
        public ActionResult Icon(int Id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var entity = scope.Connection.Get<LibraryIcon>(Id, scope.Transaction);

                if (entity == null)
                {
                    return NotFound();
                }

                // The MIME type is taken from the bytes, with "image/png" passed as the default.
                string mimeType = AttachmentHelper.GetImageMimeType(entity.Content, "image/png");

                return new FileContentResult(entity.Content, mimeType);
            }
        }

        /// <summary>
        /// Overrides the class rule, needing one of the three admin roles without the SD module
        /// check, and returns an empty response.
        /// </summary>
        [OverrideAuthorization]
        [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager")]
        public ActionResult DisableInheritance(int sectionId)
        {
            // The section id and true are passed to Section.DisableInheritance.
            Mimerex.API.SD.Section.DisableInheritance(sectionId, true);

            return new EmptyResult();
        }
    }
}
