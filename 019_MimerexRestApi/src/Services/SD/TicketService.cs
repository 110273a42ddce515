/*
 * Implements the service-desk ticket operations behind the REST API: creating, updating,
 * reassigning, moving, approving and linking tickets, and querying ticket lists. Write methods
 * follow a fixed sequence: confirm the ticket exists, validate the request body, check the current
 * person's rights, then call the domain API (Ticket, Relation, Approval) or the repositories.
 * Domain exceptions are turned into the REST exceptions NotFound, BadRequest and Forbidden. Every
 * read path ends in GetByParamsAsync, which adds optional semantic-search hits and passes a
 * QueryParams object to the REST ticket repository. Update and ChangeRequester each open a
 * database scope and transaction, write field-level change log entries, and commit before
 * notifying anything outside the database.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Mappers.Common;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.Common.Interfaces;
using IPersonService = Mimerex.RestApi.Services.SD.Interfaces.IPersonService;
using Mimerex.RestApi.Services.SD.Interfaces;
using Dapper;
using Microsoft.AspNetCore.OData.Deltas;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AC = Mimerex.API.Common;
using DB = Mimerex.API.Common.Model.Database;
using Relation = Mimerex.API.SD.Relation;
using ITicketService = Mimerex.RestApi.Services.SD.Interfaces.ITicketService;
using Ticket = Mimerex.API.SD.Ticket;
using ISectionRepository = Mimerex.RestApi.Repositories.SD.Interfaces.ISectionRepository;

namespace Mimerex.RestApi.Services.SD;

/// <summary>
/// Keeps no per-request state beyond the injected collaborators. The acting person is always read
/// from PersonPrincipal, so every rights check and every change entry is tied to the caller of the
/// current request.
/// </summary>
internal class TicketService : BaseService, ITicketService
{
    private readonly IDbContext dbContext;
    /// <summary>
    /// The REST-layer ticket repository. It is used only for query-shaped reads: filtered lists,
    /// last-seen and recent-communication queries, and next states.
    /// </summary>
    private readonly Repositories.SD.Interfaces.ITicketRepository ticketRepository;
    private readonly IColumnValueRepository columnValueRepository;
    private readonly API.Common.Repository.Interfaces.IColumnRepository columnRepository;
    /// <summary>
    /// Loads tPerson rows. It also supplies the guest person, whom Create and ChangeRequester treat
    /// as the anonymous requester.
    /// </summary>
    private readonly API.Common.Repository.Interfaces.IPersonRepository apiPersonRepository;
    private readonly ICustomColumnsService customColumnsService;
    private readonly IPersonRightsService personRightsService;
    /// <summary>
    /// The API-layer ticket repository. It loads, checks and saves single tHdTicket rows during
    /// Update and ChangeRequester.
    /// </summary>
    private readonly API.SD.Repository.Interfaces.ITicketRepository apiTicketRepository;
    private readonly ITicketChangeService ticketChangeService;
    private readonly API.SD.Repository.Interfaces.ISlaRepository slaRepository;
    private readonly API.SD.Repository.Interfaces.IAccountRepository apiAccountRepository;
    /// <summary>
    /// Resolves custom column definitions when CustomItems are converted to column values. The
    /// API-layer columnRepository above serves only the priority, impact and urgency lookup.
    /// </summary>
    private readonly Repositories.Common.Interfaces.IColumnRepository columnRepositoryRestApi;
    private readonly ISectionRepository sectionRepository;
    private readonly ITicketLinkRepository ticketLinkRepository;
    private readonly IUserRepository userRepository;
    private readonly IActivationKeyService activationKeyService;
    private readonly IOutlookAddinService outlookAddinService;
    private readonly IPersonService personService;

    public TicketService(
        IDbContext dbContext,
        Repositories.SD.Interfaces.ITicketRepository ticketRepository,
        API.Common.Repository.Interfaces.IColumnValueRepository columnValueRepository,
        API.Common.Repository.Interfaces.IColumnRepository columnRepository,
        API.Common.Repository.Interfaces.IPersonRepository apiPersonRepository,
        ICustomColumnsService customColumnsService,
        IPersonRightsService personRightsService,
        API.SD.Repository.Interfaces.ITicketRepository apiTicketRepository,
        ITicketChangeService ticketChangeService,
        API.SD.Repository.Interfaces.ISlaRepository slaRepository,
        ISectionRepository sectionRepository,
        ITicketLinkRepository ticketLinkRepository,
        IUserRepository userRepository,
        IActivationKeyService activationKeyService,
        IOutlookAddinService outlookAddinService,
        API.SD.Repository.Interfaces.IAccountRepository accountRepository,
        IPersonService personService,
        Repositories.Common.Interfaces.IColumnRepository columnRepositoryRestApi)
    {
        // Each dependency is stored exactly as injected. The constructor parameter
        // accountRepository becomes the apiAccountRepository field.
        this.dbContext = dbContext;
        this.ticketRepository = ticketRepository;
        this.columnValueRepository = columnValueRepository;
        this.columnRepository = columnRepository;
        this.apiPersonRepository = apiPersonRepository;
        this.customColumnsService = customColumnsService;
        this.personRightsService = personRightsService;
        this.apiTicketRepository = apiTicketRepository;
        this.ticketChangeService = ticketChangeService;
        this.slaRepository = slaRepository;
        this.sectionRepository = sectionRepository;
        this.ticketLinkRepository = ticketLinkRepository;
        this.userRepository = userRepository;
        this.activationKeyService = activationKeyService;
        this.outlookAddinService = outlookAddinService;
        apiAccountRepository = accountRepository;
        this.personService = personService;
        this.columnRepositoryRestApi = columnRepositoryRestApi;
    }

    /// <summary>
    /// Assigns a solver and/or solver team. The order of checks fixes the HTTP result: an unknown
    /// ticket yields NotFound before a missing body is reported, and a missing body is reported
    /// before rights are checked.
    /// </summary>
    public void ChangeSolver(int ticketId, ChangeSolver solver)
    {
        if (!TicketExists(ticketId))
        {
            throw new NotFoundException($"Ticket {ticketId} not found");
        }

        if (solver == null)
        {
            throw new BadRequestException();
        }

        if (!CanEditTicket(ticketId))
        {
            throw new ForbiddenException("Missing permissions to assign ticket");
        }

        try
        {
            // Cost is null and flags are 0. The solver message is built from the request's HTML
            // and attachments and is delivered through the User argument.
            Ticket.ChangeSolverOrGroup(
                ticketId: ticketId,
                solverID: solver.SolverId,
                solverTeamID: solver.SolverTeamId,
                User: new HtmlTextModel(solver.MessageForSolverHtml, solver.Attachments),
                cost: null,
                personId: PersonPrincipal.CurrentPersonId,
                flags: 0);
        }
        catch (MissingPermissionException ex)
        {
            // A permission failure inside the domain call is reported as Forbidden, the same as
            // the earlier CanEditTicket check, so callers see one outcome for both.
            throw new ForbiddenException(ex.Message ?? string.Empty, ex);
        }
    }

    /// <summary>
    /// Changes the workflow state, identified either by id or by name. Returns the boolean result
    /// of the domain ChangeState call.
    /// </summary>
    public bool ChangeState(int ticketId, ChangeState state)
    {
        if (!TicketExists(ticketId))
        {
            throw new NotFoundException($"Ticket {ticketId} not found");
        }

        // A request body that carries neither StateId nor StateName is rejected. When both are
        // present, StateId wins and the name is ignored.
        if (state == null || (!state.StateId.HasValue && state.StateName == null))
        {
            throw new BadRequestException("Missing stateId and stateName");
        }

        if (!CanEditTicket(ticketId))
        {
            throw new ForbiddenException("Missing permissions to change ticket state");
        }

        if (!state.StateId.HasValue && state.StateName != null)
        {
            // The name is resolved together with the ticket id, so the lookup happens in the
            // ticket's own context. For example, StateName "Closed" becomes that state's id and is
            // written back into state.StateId.
            var resultTicket = Mimerex.API.SD.TicketState.GetByName(state.StateName, ticketId);

            if (resultTicket == null)
            {
                throw new BadRequestException("State " + state.StateName + " not found");
            }

            state.StateId = resultTicket.id;
        }

        // Approver and requester notices are created only for non-empty text. An empty comment
        // therefore produces no notice rather than an empty one.
        var changeTicketState = new ChangeTicketStateSettingsModel
        {
            Message = new HtmlTextModel(state.CommentHtml, state.Attachments),
            ApprovalNoticeModel = string.IsNullOrEmpty(state.CommentForApprovers) ? null : new HtmlTextModel(state.CommentForApprovers),
            RequesterNotice = string.IsNullOrEmpty(state.CommentForRequesters) ? null : new HtmlTextModel(state.CommentForRequesters)
        };

        // StateId is guaranteed to be set here, either by the caller or by the name lookup above,
        // which throws if the name is not found.
        return Ticket.ChangeState(ticketId, state.StateId!.Value, PersonPrincipal.CurrentPersonId, changeTicketState);
    }

    /// <summary>
    /// Creates a ticket and returns the API model of the new ticket together with its database id.
    /// There are two sources: a request whose MessageId is null is mapped here field by field,
    /// while a request with a MessageId is turned into a ticket model by the Outlook add-in
    /// service.
    /// </summary>
    public async Task<(Models.SD.Ticket, int)> Create(CreateTicket ticket)
    {
        if (ticket == null)
        {
            throw new BadRequestException("Malformed request");
        }

        // Linked objects are validated before anything is written, so a rights or existence
        // failure on any object stops creation.
        CheckLinkedObjects(ticket);
        // The ticket name is limited to 1023 characters before it is stored.
        ticket.Name = Global.StringLib.Trunc(ticket.Name, 1023);

        // An organization name that matches no account leaves RelatedAccountId null instead of
        // failing the request.
        int? relatedAccountId = string.IsNullOrEmpty(ticket.RelatedOrganization)
            ? default(int?)
            : apiAccountRepository.GetByName(ticket.RelatedOrganization)?.iAccountId;

        var newTicket = new NewTicketModel();
        if (ticket.MessageId == null)
        {
            // A missing requester or requester id gives 0, which means no linked person. In that
            // case the requester's contact fields come only from the request.
            int requesterId = ticket.Requester?.Id ?? 0;
            DB.tPerson person = null;
            bool isGuest = false;
            if (requesterId > 0)
            {
                person = apiPersonRepository.GetById(requesterId);
                // The guest comparison matters because the guest stands for anonymous requesters.
                // A guest keeps the typed-in name, just like requesterId 0.
                isGuest = person.iPersonId == apiPersonRepository.GetGuest().iPersonId;
            }

            newTicket.Ticket = new DB.tHdTicket
            {
                liHdTicketUserPersonId = requesterId,
                sHdTicketUserEmail = ticket.Requester?.Email,
                UserEmail2 = ticket.Requester?.Email2,
                sHdTicketUser = requesterId > 0 && !isGuest ? string.Empty : ticket.Requester?.Name,
                sHdTicketUserPhone = ticket.Requester?.Phone,
                UserPhone2 = ticket.Requester?.Phone2,
                sHdTicketUserMobile = ticket.Requester?.MobilePhone,
                sHdTicketUserDepartment = ticket.Requester?.Department,
                sHdTicketUserOffice = ticket.Requester?.Office,
                sHdTicketUserWorkPosition = ticket.Requester?.WorkPosition,
                mHdTicketUserContact = ticket.Requester?.OtherContacts,
                liHdTicketHdSectionId = ticket.ServiceId,
                sHdTicketUserCompany = ticket.Requester?.Organization,
                sHdTicketDeviceCode = ticket.DeviceNumber,
                liHdTicketSlaId = ticket.SlaId ?? 0,
                RelatedAccountId = relatedAccountId,
                sHdTicket = ticket.Name,
                Priority = GetPriorityUrgencyImpactFromString((int?)ticket.Priority, "Priority"),
                Impact = GetPriorityUrgencyImpactFromString((int?)ticket.Impact, "Impact"),
                Urgency = GetPriorityUrgencyImpactFromString((int?)ticket.Urgency, "Urgency"),
                RequestedForPersonId = ticket.RequestedForPersonId ?? 0
            };

            // LoadRequesterData = true asks the domain create to fill requester details from the
            // person. IgnoreRequiredItems lets a caller skip required-column validation.
            newTicket.LinkedObjects = ticket.Objects;
            newTicket.LoadRequesterData = true;
            newTicket.Description = new HtmlTextModel(ticket.DescriptionHtml, ticket.Attachments);
            newTicket.NullColumnsNotSetOnProcess = false;
            newTicket.InsertToMainSolverServiceUsage = true;
            newTicket.IgnoreRequiredColumns = ticket.IgnoreRequiredItems;

            if (ticket.CustomItems != null)
            {
                // Custom items are converted against tHdTicketCust, using the caller's locale for
                // value parsing.
                newTicket.CustomColumns = new CustomColumnsModel
                {
                    CustomTableName = "tHdTicketCust",
                    ColumnValues = ticket.CustomItems.ToColumnValues(columnRepositoryRestApi, "tHdTicketCust", PersonPrincipal.CurrentPersonLocaleOrDefault),
                };
            }

            // The initial act is addressed to the requester only when the requester is someone
            // other than the creator. A ticket created by its own requester gets ToPerson null.
            var requester = requesterId != PersonPrincipal.CurrentPersonId ? person : null;
            if (requester != null && isGuest && ticket.Requester != null)
            {
                // For a guest requester, the guest person object carries the name and email typed
                // into the request. These are set on the object used as ToPerson, so the initial
                // act reaches the actual sender.
                requester.sPerson = ticket.Requester?.Name;
                requester.sPersonEmail = ticket.Requester?.Email;
            }

            // The first act of every ticket created through this path is an internal
            // incoming-request act, authored by the current person.
            var initialActSettings = new InitialActSettings
            {
                ActMark = DB.ActMark.ActMarkId.Internal,
                ActKind = DB.tActKind.ActKind.IncomingRequest,
                ActAuthor = apiPersonRepository.GetById(PersonPrincipal.CurrentPersonId),
                ToPerson = requester
            };
            newTicket.InitialActModel = initialActSettings;
        }
        else if (ticket.MessageId != null)
        {
            newTicket = await outlookAddinService.PrepareTicketAsync(ticket);
        }

        // The domain create returns the stored row. Its iHdTicketId is used both for the re-read
        // and for the returned id.
        var newTicketDb = Ticket.Create(newTicket);

        var odataPrms = PrepareQueryParams(ticket, newTicketDb);
        // The ticket is re-read through the normal query path, so the returned model matches what
        // GET returns, including any requested custom fields.
        Models.SD.Ticket returnedTicket = await GetById(odataPrms, CancellationToken.None);
        return (returnedTicket, newTicketDb.iHdTicketId);
    }

    /// <summary>
    /// Builds a query that selects exactly the new ticket by id. When the request carried custom
    /// items, the select list also includes those custom fields so they appear in the response;
    /// otherwise only "id" is selected.
    /// </summary>
    private static QueryParams PrepareQueryParams(CreateTicket ticket, DB.tHdTicket newTicket)
    {
        var queryParams = new QueryParams
        {
            SqlFilter = new Models.Common.SqlFilter
            {
                Sql = "[id] = @id",
                Params = new Dictionary<string, object>
                {
                    { "id", newTicket.iHdTicketId }
                },
            }
        };

        queryParams.Select = ticket?.CustomItems?.CustomItems.Any() ?? false
            ? ODataHelper.GenerateODataSelectForCustomFields(ticket.CustomItems ?? new CustomItemWrapper())
            : "id";
        return queryParams;
    }

    /// <summary>
    /// A null or empty object list is accepted and nothing is checked. Otherwise every object must
    /// pass the read check before any object is checked for existence. The first failure throws.
    /// </summary>
    private void CheckLinkedObjects(CreateTicket ticket)
    {
        if (ticket.Objects == null || !ticket.Objects.Any())
        {
            return;
        }

        ticket.Objects.ForEach(o => CheckCanReadObject(o));

        ticket.Objects.ForEach(o => CheckDoesObjectExist(o));
    }

    /// <summary>
    /// An object that GetById cannot find for the current person is reported as Forbidden, not
    /// NotFound. The result is discarded, so the method acts purely as a check.
    /// </summary>
    private void CheckDoesObjectExist(int o)
    {
        var dbObject = API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, o) ?? throw new ForbiddenException($"Object {o} does not exist.");
    }

    /// <summary>
    /// Access passes if the person holds Read on the object, or holds the global role that allows
    /// linking requests and objects. Only when both are missing is Forbidden thrown.
    /// </summary>
    private static void CheckCanReadObject(int objectId)
    {
        if (!API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId, API.AM.Model.ObjectRight.Right.Read)
            && !PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, (BehaviorId)RoleBehavior.RequestsAndObjectLinking, useCache: true))
        {
            throw new ForbiddenException($"User does not have permission to read object {objectId}");
        }
    }

    /// <summary>
    /// Links two tickets with a typed relation. The direction of the relation depends on which
    /// localized name of the link type the caller sent.
    /// </summary>
    public async Task CreateLink(int ticketId, TicketLink link)
    {
        if (!TicketExists(ticketId))
        {
            throw new NotFoundException($"Ticket {ticketId} not found");
        }

        if (link == null)
        {
            throw new BadRequestException("Missing link data.");
        }

        // A missing type is looked up as an empty string and then fails with "Unrecognized link
        // type".
        var type = await ticketLinkRepository.GetTypeByName(link.Type ?? string.Empty) ?? throw new BadRequestException("Unrecognized link type");

        int beginTicketId;
        int endTicketId;
        // Example: for ticket 10 and link {Type = the type's begin name, TicketId = 20}, the
        // relation runs from 10 to 20. If the end name is sent instead, it runs from 20 to 10.
        if (link.Type == type.LocalizedBeginName)
        {
            beginTicketId = ticketId;
            endTicketId = link.TicketId;
        }
        else if (link.Type == type.LocalizedEndName)
        {
            endTicketId = ticketId;
            beginTicketId = link.TicketId;
        }
        else
        {
            // Reached only if the type returned by name matches neither of its own localized
            // names.
            throw new InvalidOperationException("Unknown error");
        }

        Relation.Create(beginTicketId, endTicketId, type.id, PersonPrincipal.CurrentPersonId);
    }

    /// <summary>
    /// Runs the full query and returns the first ticket, or null when no row matches or the caller
    /// cannot see it.
    /// </summary>
    public async Task<Models.SD.Ticket> GetById(IQueryParams queryParams, CancellationToken cancellationToken)
    {
        var result = await GetByParamsAsync(queryParams, cancellationToken);
        return result
            .Select(r => r.Result)
            .FirstOrDefault();
    }

    /// <summary>
    /// Common read path for all ticket lists. When SemanticSearch text is present, the AI assistant
    /// is asked for up to 5 similar ticket ids for the current person, and the repository receives
    /// those ids along with the query.
    /// </summary>
    public async Task<IEnumerable<QueryResult<Models.SD.Ticket>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken)
    {
        IEnumerable<int> similarTicketsIds = Array.Empty<int>();

        if (!string.IsNullOrEmpty(queryParams.SemanticSearch))
        {
            var result = await API.AI.Assistant.GetSimilarTicketsAsync(
                text: queryParams.SemanticSearch,
                personId: PersonPrincipal.CurrentPersonId,
                count: 5,
                cancellationToken: cancellationToken);

            similarTicketsIds = result.Select(a => a.EntityId);
        }

        var tickets = await ticketRepository.GetByParamsAsync(queryParams, similarTicketsIds, cancellationToken);
        return tickets;
    }

    public async Task<IEnumerable<QueryResult<TicketLink>>> GetLinks(int ticketId)
    {
        // Reading links requires only read access to the ticket, not edit rights.
        if (!PersonRights.CanReadTicket(PersonPrincipal.CurrentPersonId, ticketId))
        {
            throw new ForbiddenException("Insufficient permissions to read this ticket links");
        }

        var links = await ticketLinkRepository.GetByTicketId(ticketId);
        return links;
    }

    /// <summary>
    /// Applies a partial update. Only properties present in the delta are changed. Each changed
    /// field writes a change log entry with its old and new values before the field is set. A
    /// requester change is applied last, after the main transaction commits.
    /// </summary>
    public async Task Update(Delta<UpdateTicket> ticket, int ticketId)
    {
        if (!TicketExists(ticketId))
        {
            throw new NotFoundException($"Ticket {ticketId} not found");
        }

        if (ticket == null)
        {
            throw new BadRequestException();
        }

        if (!CanEditTicket(ticketId))
        {
            throw new ForbiddenException($"User does not have permission to edit ticket {ticketId}");
        }

        // The changed-property names are taken once. Every block below checks this set, so a
        // property the client did not send is never touched, even if its value would be null.
        var allChangedProperties = ticket.GetChangedPropertyNames();
        CustomColumnsModel customItems = null;
        if (allChangedProperties.Contains("CustomItems"))
        {
            // CustomItems is itself a nested delta. Copying only its changed values means custom
            // columns the client did not send are not converted or overwritten.
            ticket.TryGetPropertyValue("CustomItems", out var customItemsResult);

            CustomItemWrapper customValues = new CustomItemWrapper();
            ((Delta<CustomItemWrapper>)customItemsResult).CopyChangedValues(customValues);

            customItems = customValues == null
            ? null
            : new CustomColumnsModel
            {
                CustomTableName = "tHdTicketCust",
                EntityId = ticketId,
                ColumnValues = customValues.ToColumnValues(columnRepositoryRestApi, "tHdTicketCust", PersonPrincipal.CurrentPersonLocaleOrDefault),
            };
        }

        using (var scope = this.dbContext.GetScope())
        {
            // Custom values, change log entries, the ticket row and the SLA change are all written
            // inside this transaction. The requester change after CommitTransaction runs in its
            // own scope.
            scope.BeginTransaction();

            int personId = PersonPrincipal.CurrentPersonId;
            if (customItems != null)
            {
                foreach (var item in customItems.ColumnValues)
                {
                    // The current stored value is read in the caller's culture and the default
                    // time zone, so the change entry can record old and new values side by side.
                    var oldValue = AC.CustomColumn.GetValue(
                        "tHdTicketCust",
                        item.ColumnName,
                        customItems.EntityId,
                        new CultureInfo(PersonPrincipal.CurrentPersonLocaleOrDefault),
                        AC.DbProperty.DefaultTimeZone,
                        true,
                        true,
                        false,
                        false);

                    ticketChangeService.NewChange(
                        ticketId,
                        personId,
                        "tHdTicketCust",
                        item.ColumnName,
                        oldValue,
                        item.Value,
                        null);
                }

                // No ticket id is passed, so the service writes no second change entry for the
                // values logged above.
                customColumnsService.UpdateValues(customItems);
            }

            // The ticket row is loaded after the custom columns are written. All the scalar
            // changes below are gathered on this one object and saved with a single Update call.
            var modTicket = apiTicketRepository.GetById(ticketId);
            if (allChangedProperties.Contains("Name"))
            {
                ticket.TryGetPropertyValue("Name", out var name);
                ticketChangeService.NewChange(ticketId, personId, "sHdTicket", modTicket.sHdTicket, name);
                modTicket.sHdTicket = (string)name;
            }

            if (allChangedProperties.Contains("Priority"))
            {
                ticket.TryGetPropertyValue("Priority", out var priority);
                // The casts assume the request value is present. The number is the enum order, for
                // example Priority 2, which is mapped to the column value whose nOrder is 2.
                var enumVal = GetPriorityUrgencyImpactFromString((int)priority, "Priority");
                ticketChangeService.NewChange(ticketId, personId, "Priority", modTicket.Priority, enumVal);
                modTicket.Priority = enumVal;
            }

            if (allChangedProperties.Contains("Impact"))
            {
                ticket.TryGetPropertyValue("Impact", out var impact);
                var enumVal = GetPriorityUrgencyImpactFromString((int)impact, "Impact");
                ticketChangeService.NewChange(ticketId, personId, "Impact", modTicket.Impact, enumVal);
                modTicket.Impact = enumVal;
            }

            if (allChangedProperties.Contains("Urgency"))
            {
                ticket.TryGetPropertyValue("Urgency", out var urgency);
                var enumVal = GetPriorityUrgencyImpactFromString((int)urgency, "Urgency");
                ticketChangeService.NewChange(ticketId, personId, "Urgency", modTicket.Urgency, enumVal);
                modTicket.Urgency = enumVal;
            }

            // The internal target and its deadline are treated as a pair and handled on their own,
            // because whether either may change depends on both current values.
            UpdateInternalTarget(ticket, ticketId, modTicket, personId);

            if (allChangedProperties.Contains("DeviceNumber"))
            {
                ticket.TryGetPropertyValue("DeviceNumber", out var deviceNumber);
                ticketChangeService.NewChange(ticketId, personId, "sHdTicketDeviceCode", modTicket.sHdTicketDeviceCode, deviceNumber);
                modTicket.sHdTicketDeviceCode = (string)deviceNumber;
            }

            if (allChangedProperties.Contains("RelatedOrganization"))
            {
                ticket.TryGetPropertyValue("RelatedOrganization", out var relatedOrganization);
                // An organization name that matches no account is ignored: no change entry is
                // written and RelatedAccountId stays as it was. The entry logs the name as the new
                // value, while the field stores the account id.
                var resultAccount = apiAccountRepository.GetByName((string)relatedOrganization);
                if (resultAccount != null)
                {
                    ticketChangeService.NewChange(ticketId, personId, "RelatedAccountId", modTicket.RelatedAccountId, relatedOrganization);
                    modTicket.RelatedAccountId = resultAccount.iAccountId;
                }
            }

            apiTicketRepository.Update(modTicket);
            // The SLA change runs after the ticket row is saved and before the commit, so an
            // invalid SLA throws before CommitTransaction is reached.
            UpdateSla(ticket, ticketId);

            scope.CommitTransaction();

            if (allChangedProperties.Contains("Requester"))
            {
                ticket.TryGetPropertyValue("Requester", out var requester);
                // The stored requester fields form the baseline. Copying the delta onto them
                // changes only the sent fields, so sending just Phone keeps the current name and
                // email.
                var requesterData = LoadRequesterData(ticketId);

                ((Delta<TicketRequester>)requester).CopyChangedValues(requesterData);
                if (((Delta<TicketRequester>)requester).GetChangedPropertyNames().Contains("Id"))
                {
                    // If Id is among the sent properties, the requester is replaced by that user's
                    // stored data and any other sent contact fields are not applied.
                    await ChangeRequester(ticketId, (int)requesterData.Id);
                    return;
                }

                // Otherwise the merged contact data keeps the current person id and goes through
                // the same requester change path.
                var userToChange = PersonMapper.ToUserBase(requesterData);
                ChangeRequester(ticketId, userToChange);
            }
        }
    }

    /// <summary>
    /// Copies the requester columns of the stored ticket into an API requester object. Update uses
    /// it as the base onto which a partial requester delta is merged.
    /// </summary>
    private TicketRequester LoadRequesterData(int ticketId)
    {
        var ticket = apiTicketRepository.GetById(ticketId);

        return new TicketRequester
        {
            Name = ticket.sHdTicketUser,
            Email = ticket.sHdTicketUserEmail,
            Email2 = ticket.UserEmail2,
            Phone = ticket.sHdTicketUserPhone,
            Phone2 = ticket.UserPhone2,
            MobilePhone = ticket.sHdTicketUserMobile,
            Department = ticket.sHdTicketUserDepartment,
            Office = ticket.sHdTicketUserOffice,
            WorkPosition = ticket.sHdTicketUserWorkPosition,
            Organization = ticket.sHdTicketUserCompany,
            OtherContacts = ticket.mHdTicketUserContact,
            Id = ticket.liHdTicketUserPersonId
        };
    }

    private void UpdateInternalTarget(Delta<UpdateTicket> ticket, int ticketId, DB.tHdTicket dbTicket, int personId)
    {
        // The previous values are captured before any assignment. The change log entries at the
        // end compare against them.
        string prevInternalTarget = dbTicket.InternalTarget;
        var prevDeadline = dbTicket.InternalTargetDeadline;

        ticket.TryGetPropertyValue("InternalTarget", out var target);
        ticket.TryGetPropertyValue("InternalTargetDate", out var deadline);

        string newTarget = (string)target;
        var newDeadline = (DateTimeOffset?)deadline;

        // There are two paths. If the ticket already has both a target and a deadline, each part
        // can be replaced on its own, or both can be cleared by sending them empty. If it lacks
        // either one, both must be sent together to set them. For example, a ticket with no target
        // that receives only a date stays unchanged.
        if (!string.IsNullOrEmpty(dbTicket.InternalTarget) && dbTicket.InternalTargetDeadline.HasValue)
        {
            // When neither property is in the request, target and deadline are both null. An
            // update that does not mention the internal target leaves an existing one alone.
            var changedNames = ticket.GetChangedPropertyNames();
            if (string.IsNullOrEmpty(newTarget) && !newDeadline.HasValue
                && (changedNames.Contains("InternalTarget") || changedNames.Contains("InternalTargetDate")))
            {
                dbTicket.InternalTarget = null;
                dbTicket.InternalTargetDeadline = null;
            }
            // A non-empty target and a supplied deadline are applied independently, so either one
            // can be replaced without resending the other.
            if (!string.IsNullOrEmpty(newTarget))
            {
                dbTicket.InternalTarget = newTarget;
            }

            if (newDeadline.HasValue)
            {
                // Deadlines are stored in UTC. For example, 10:00 at +02:00 is stored as 08:00.
                dbTicket.InternalTargetDeadline = newDeadline.Value.UtcDateTime;
            }
        }
        else if (!string.IsNullOrEmpty(newTarget) && newDeadline.HasValue)
        {
            dbTicket.InternalTarget = newTarget;
            dbTicket.InternalTargetDeadline = newDeadline.Value.UtcDateTime;
        }

        // A change entry is written only when a stored value actually differs. The target entry
        // logs the request value as the new value, which is null when the pair was cleared.
        if (dbTicket.InternalTarget != prevInternalTarget)
        {
            ticketChangeService.NewChange(ticketId, personId, "InternalTarget", prevInternalTarget, newTarget);
        }

        if (dbTicket.InternalTargetDeadline != prevDeadline)
        {
            ticketChangeService.NewChange(ticketId, personId, "InternalTargetDeadline", prevDeadline, dbTicket.InternalTargetDeadline);
        }
    }

    /// <summary>
    /// Changes the SLA by id or by localized name. If neither is sent, nothing happens. If both are
    /// sent, the request is rejected. A name that matches no SLA in the caller's locale is reported
    /// as "SLA not found".
    /// </summary>
    private void UpdateSla(Delta<UpdateTicket> ticket, int ticketId)
    {
        ticket.TryGetPropertyValue("SlaId", out object slaId);
        ticket.TryGetPropertyValue("SlaName", out object slaName);

        int? setSlaId = (int?)slaId;
        string setSlaName = (string)slaName;

        if (setSlaId.HasValue && !string.IsNullOrEmpty(setSlaName))
        {
            throw new BadRequestException("Either slaId or slaName must be set.");
        }

        if (setSlaId.HasValue || !string.IsNullOrEmpty(setSlaName))
        {
            if (!string.IsNullOrEmpty(setSlaName))
            {
                setSlaId = slaRepository.GetByNameLocalized(setSlaName, PersonPrincipal.CurrentPersonLocaleOrDefault)?.iSlaId;
            }

            if (!setSlaId.HasValue)
            {
                throw new BadRequestException("SLA not found.");
            }

            // The change is recorded with the Edit reason. The third argument is passed as null.
            Mimerex.API.SD.Ticket.ChangeSla(ticketId, setSlaId.Value, null, Mimerex.API.SD.Ticket.ChangeSlaReason.Edit);
        }
    }

    /// <summary>
    /// Editing requires any ticket role for the current person. The cache is bypassed so that a
    /// role just granted or removed is honored at once.
    /// </summary>
    private bool CanEditTicket(int ticketId)
    {
        return PersonRights.HaveTicketRole(PersonPrincipal.CurrentPersonId, ticketId, sectionId: null, PersonRights.TicketRoles.All, useCache: false);
    }

    /// <summary>
    /// Maps an enum order number to a tColumnValue id for the Priority, Impact or Urgency column of
    /// tHdTicket. A null input gives 0. An unknown column name or an order with no matching value
    /// throws ArgumentException.
    /// </summary>
    private int GetPriorityUrgencyImpactFromString(int? enumValue, string columnName)
    {
        if (!enumValue.HasValue)
        {
            return 0;
        }

        int columnId = columnRepository.GetAll("tHdTicket", false).Where(c => c.sColumn == columnName).FirstOrDefault()?.iColumnId
                       ?? throw new ArgumentException("Invalid column " + columnName);

        IEnumerable<tColumnValue> values = columnValueRepository.Get(columnId);

        // The match is on nOrder, not on the value id. For example, Impact 3 returns the
        // iColumnValueId of the Impact value whose nOrder is 3.
        tColumnValue result = values.Where((v) => v.nOrder == enumValue).FirstOrDefault()
                              ?? throw new ArgumentException($"Enum value {enumValue} not found for column {columnName}");
        return result.iColumnValueId;
    }

    public bool TicketExists(int ticketId)
    {
        return apiTicketRepository.Exists(ticketId);
    }

    /// <summary>
    /// Lists the tickets the current person last viewed. The repository query fills a temporary
    /// table whose row order is kept. Results are sorted by that table's order column instead of
    /// any client OrderBy, and client Search is not passed on.
    /// </summary>
    public async Task<IEnumerable<QueryResult<Models.SD.Ticket>>> GetLastSeenTickets(ODataQueryParams odataPrms, CancellationToken cancellationToken)
    {
        var tempTable = new TempTable
        {
            FillTable = ticketRepository.GetLastSeenTicketsQuery(),
            KeepOrder = true
        };

        var queryParams = new QueryParams
        {
            SqlFilter = odataPrms.SqlFilter,
            Expand = odataPrms.Expand,
            Count = odataPrms.Count,
            Id = odataPrms.Id,
            OrderBy = tempTable.OrderColumnName,
            Skip = odataPrms.Skip,
            Top = odataPrms.Top,
            SkipTimeConversion = odataPrms.SkipTimeConversion,
            TempTable = tempTable
        };

        return await GetByParamsAsync(queryParams, cancellationToken);
    }

    /// <summary>
    /// Merges extra SQL parameters into the caller's filter. When a key already exists, the
    /// caller's value is kept. With no filter, the SQL becomes "1=1", so the added parameters serve
    /// a temporary-table query without restricting rows.
    /// </summary>
    private static Models.Common.SqlFilter PrepareFilter(IQueryParams odataPrms, Dictionary<string, object> sqlParams)
    {
        var currentParams = odataPrms.SqlFilter?.Params ?? new Dictionary<string, object>();

        foreach (var param in sqlParams)
        {
            if (!currentParams.ContainsKey(param.Key))
            {
                currentParams.Add(param.Key, param.Value);
            }
        }

        return new Models.Common.SqlFilter
        {
            Sql = odataPrms.SqlFilter?.Sql ?? "1=1",
            Params = currentParams
        };
    }

    /// <summary>
    /// Lists tickets for one fixed view. Only the three listed names are accepted, because the name
    /// is inserted into the SQL text.
    /// </summary>
    public async Task<IEnumerable<QueryResult<Models.SD.Ticket>>> GetTicketsTo(ODataQueryParams odataPrms, string filterType, CancellationToken cancellationToken)
    {
        if (!new[] { "toApprove", "toSolve", "subscribed" }.Contains(filterType))
        {
            throw new ArgumentException("Invalid filter type: " + filterType);
        }

        var queryParams = new QueryParams
        {
            SqlFilter = new Models.Common.SqlFilter
            {
                Sql = filterType + " = 1 AND (" + (odataPrms.SqlFilter?.Sql ?? "1=1") + ")",
                Params = odataPrms.SqlFilter?.Params ?? new Dictionary<string, object>()
            },
            Expand = odataPrms.Expand,
            Count = odataPrms.Count,
            Id = odataPrms.Id,
            OrderBy = odataPrms.OrderBy,
            Search = odataPrms.Search,
            Skip = odataPrms.Skip,
            Top = odataPrms.Top,
            SkipTimeConversion = odataPrms.SkipTimeConversion
        };

        queryParams.SqlFilter.Params.Add("@" + filterType, true);

        return await GetByParamsAsync(queryParams, cancellationToken);
    }

    /// <summary>
    /// Moves a ticket to another service (section), optionally assigning a new solver or team in
    /// the same call. The message is built from the comment HTML and attachments.
    /// </summary>
    public async Task ChangeService(int ticketId, ChangeService service)
    {
        if (service == null)
        {
            throw new BadRequestException("Missing service data.");
        }

        if (!TicketExists(ticketId))
        {
            throw new NotFoundException($"Ticket {ticketId} not found");
        }

        if (!CanEditTicket(ticketId))
        {
            throw new ForbiddenException();
        }

        // This compares two booleans. It rejects the request when both the id and the name are
        // missing, and also when both are sent. Exactly one of them must be given.
        if (service.ServiceId == null == string.IsNullOrEmpty(service.ServiceName))
        {
            throw new BadRequestException("Either serviceId or serviceName must be set.");
        }

        if (!string.IsNullOrEmpty(service.ServiceName))
        {
            // The name is resolved in the caller's locale. A lookup that finds nothing ends in the
            // null-or-0 check below.
            service.ServiceId = await sectionRepository.GetIdByLocalizedName(service.ServiceName, PersonPrincipal.CurrentPersonLocaleOrDefault);
        }

        if (service.ServiceId == null || service.ServiceId == 0)
        {
            throw new BadRequestException("Invalid service.");
        }

        var message = new HtmlTextModel(service.CommentHtml, service.Attachments);
        Ticket.MoveToSection(ticketId, service.ServiceId.Value, message, null, PersonPrincipal.CurrentPersonId, service.NewSolverId, service.NewSolverTeamId);
    }

    /// <summary>
    /// Replaces the requester with a stored user. An unknown id throws ArgumentException before any
    /// scope is opened.
    /// </summary>
    private async Task ChangeRequester(int ticketId, int requesterId)
    {
        var user = await userRepository.GetById(requesterId)
                   ?? throw new ArgumentException($"User {requesterId} not found");

        ChangeRequester(ticketId, user);
    }

    /// <summary>
    /// Applies a new requester inside its own transaction. The steps run in this order: write the
    /// contact fields, derive requested-for, adjust participants, recalculate deadlines, log
    /// changes, save, commit, and only then notify custom apps and webhooks.
    /// </summary>
    private void ChangeRequester(int ticketId, UserBase requesterData)
    {
        using (var scope = this.dbContext.GetScope())
        {
            scope.BeginTransaction();

            var ticket = apiTicketRepository.GetById(ticketId) ?? throw new ArgumentException($"Ticket {ticketId} not found");
            // originalTicket is the baseline that the helpers below compare against, to tell which
            // person fields the change actually affected.
            var originalTicket = apiTicketRepository.GetById(ticketId) ?? throw new ArgumentException($"Ticket {ticketId} not found");

            if (requesterData.Id == null)
            {
                // A requester without an id becomes the guest person. After this line Id always
                // has a value, which later steps rely on.
                requesterData.Id = apiPersonRepository.GetGuest().iPersonId;
            }

            // The new requester must have the ticket's SLA in the ticket's section. Otherwise the
            // change is rejected before any field is modified.
            if (!apiPersonRepository.HasSlaInSection(requesterData.Id.Value, ticket.liHdTicketSlaId, ticket.liHdTicketHdSectionId))
            {
                throw new ValidationException("The requester has no SLA for this service");
            }

            SetRequesterData(ticket, requesterData);
            // This must follow SetRequesterData, because it copies the already updated
            // liHdTicketUserPersonId into RequestedForPersonId.
            SetRequestedFor(ticket, originalTicket, requesterData);
            SetTicketParticipants(ticket, originalTicket, requesterData);

            // Runs the two recalculation procedures for the ticket before the row is saved.
            RecalcNextAction(ticketId);

            var changedProperties = SaveAndGetChangedProperties(ticket, originalTicket);
            apiTicketRepository.Update(ticket);

            scope.CommitTransaction();

            // Both notifications run after the commit and receive the list of changed property
            // names. A change that altered neither person id sends an empty list.
            API.SD.CustomApps.OnTicketChanged(new OnTicketChangedRequest
            {
                PersonId = PersonPrincipal.CurrentPersonId,
                TicketId = ticketId,
                Properties = string.Join(", ", changedProperties),
            });

            API.Common.Webhook.WhenRequestFieldChanged(ticketId, PersonPrincipal.CurrentPersonId, changedProperties);
        }
    }

    /// <summary>
    /// Writes a change entry for each changed person id column and returns the names that changed.
    /// The requester column is reported as "liHdTicketUserPersonId" and the requested-for column as
    /// "tHdTicket.RequestedForPersonId".
    /// </summary>
    private List<string> SaveAndGetChangedProperties(DB.tHdTicket ticket, DB.tHdTicket originalTicket)
    {
        List<string> changedProperties = new();

        if (originalTicket.liHdTicketUserPersonId != ticket.liHdTicketUserPersonId)
        {
            InsertNewTicketChange(PersonPrincipal.CurrentPersonId, ticket.iHdTicketId, "liHdTicketUserPersonId", originalTicket.liHdTicketUserPersonId, ticket.liHdTicketUserPersonId, "tHdTicket");
            changedProperties.Add("liHdTicketUserPersonId");
        }

        if (originalTicket.RequestedForPersonId != ticket.RequestedForPersonId)
        {
            InsertNewTicketChange(PersonPrincipal.CurrentPersonId, ticket.iHdTicketId, "RequestedForPersonId", originalTicket.RequestedForPersonId, ticket.RequestedForPersonId, "tHdTicket");
            changedProperties.Add("tHdTicket.RequestedForPersonId");
        }

        return changedProperties;
    }

    private void InsertNewTicketChange(int personId, int ticketId, string columnName, object oldValue, object newValue, string tableName = "tHdTicket")
    {
        // A change between null and an empty value is not logged. For example, old null and new ""
        // writes nothing.
        if (oldValue == newValue || (oldValue == null && (newValue ?? "").ToString() == "") || ((oldValue ?? "").ToString() == "" && newValue == null))
        {
            return;
        }

        Mimerex.API.SD.Ticket.NewTicketChange(ticketId, personId, tableName: tableName, columnName: columnName, oldValue: oldValue, newValue: newValue);
    }

    /// <summary>
    /// Recalculates, through two stored procedures, the first-reaction and next-action deadlines,
    /// always in that order and with the ticket id as the only parameter.
    /// </summary>
    private void RecalcNextAction(int ticketId)
    {
        using var scope = this.dbContext.GetScope();

        scope.Connection.Execute(
            "spHdTicketRecalcFirstReaction",
            new { ticketId },
            scope.Transaction,
            commandType: CommandType.StoredProcedure);

        scope.Connection.Execute(
            "spHdTicketRecalcNextActionDeadline",
            new { ticketId },
            scope.Transaction,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Updates the ticket's participants when the requester or the requested-for person changed. If
    /// neither changed, participants are left alone. Additions are applied before removals.
    /// </summary>
    private void SetTicketParticipants(DB.tHdTicket ticket, DB.tHdTicket originalTicket, UserBase requesterData)
    {
        bool requesterChanged = ticket.liHdTicketUserPersonId != originalTicket.liHdTicketUserPersonId;
        bool requestedForChanged = ticket.RequestedForPersonId != originalTicket.RequestedForPersonId;

        if ((requestedForChanged) || (requesterChanged))
        {
            var participants = new List<int>(API.SD.TicketParticipant.Get(ticket.iHdTicketId).Select(p => p.iPersonId));
            var removeParticipants = new List<int>();
            var addParticipants = new List<int>();

            bool changes = false;
            // The previous requested-for person is removed whenever that person is still a
            // participant.
            if (participants.Contains(originalTicket.RequestedForPersonId))
            {
                removeParticipants.Add(originalTicket.RequestedForPersonId);
                changes = true;
            }

            if (participants.Contains(ticket.liHdTicketUserPersonId) && requesterChanged)
            {
                removeParticipants.Add(ticket.RequestedForPersonId);
                changes = true;
            }

            // The new requested-for person is added only when not already a participant and not
            // the requester. For example, requester 7 requested for 7 adds no one.
            if (!participants.Contains(ticket.RequestedForPersonId) && (ticket.RequestedForPersonId != ticket.liHdTicketUserPersonId))
            {
                addParticipants.Add(ticket.RequestedForPersonId);
                changes = true;
            }

            if (changes)
            {
                if (addParticipants.Any())
                {
                    API.SD.TicketParticipant.Add(ticket.iHdTicketId, addParticipants);
                }

                if (removeParticipants.Any())
                {
                    API.SD.TicketParticipant.Remove(ticket.iHdTicketId, removeParticipants);
                }
            }
        }
    }

    /// <summary>
    /// Decides the requested-for person after the requester has been replaced. It follows the new
    /// requester unless the new requester holds the global agent-base role and the ticket was
    /// requested for someone other than its old requester.
    /// </summary>
    private void SetRequestedFor(DB.tHdTicket ticket, DB.tHdTicket originalTicket, UserBase requesterData)
    {
        bool isNewRequesterSupportAgent = personRightsService.HaveGlobalRole(
            requesterData.Id.Value,
            (RoleBehavior.BehaviorId)RoleBehavior.AgentBase);

        // Example: old requester 5 requested for 5, new requester 7, so requested-for becomes 7.
        // Old requester 5 requested for 9, new requester 7 who is an agent, so requested-for stays
        // 9.
        if (!isNewRequesterSupportAgent || originalTicket.RequestedForPersonId == originalTicket.liHdTicketUserPersonId)
        {
            ticket.RequestedForPersonId = ticket.liHdTicketUserPersonId;
        }
    }

    private void SetRequesterData(DB.tHdTicket ticket, UserBase requesterData)
    {
        //these data are supposed to be common to Ticket and also UserBase
        ticket.sHdTicketUser = requesterData.Name;
        // Every contact field is overwritten, including with null, so requester data without an
        // email clears the stored email.
        ticket.sHdTicketUserEmail = requesterData.Email;
        ticket.UserEmail2 = requesterData.Email2;
        ticket.sHdTicketUserPhone = requesterData.Phone;
        ticket.UserPhone2 = requesterData.Phone2;
        ticket.sHdTicketUserMobile = requesterData.MobilePhone;
        ticket.sHdTicketUserDepartment = requesterData.Department;
        ticket.sHdTicketUserOffice = requesterData.Office;
        ticket.sHdTicketUserWorkPosition = requesterData.WorkPosition;
        ticket.sHdTicketUserCompany = requesterData.Organization;
        ticket.mHdTicketUserContact = requesterData.OtherContacts;

        ticket.liHdTicketUserPersonId = requesterData.Id.Value; //Id is not null here
    }

    /// <summary>
    /// Links an existing asset object to a ticket. The caller needs the contributing-fields ticket
    /// role or must be the ticket's solver, and must be able to read the object, which must exist.
    /// </summary>
    public void CreateLinkToObject(int ticketId, TicketObjectLink link)
    {
        if (link == null)
        {
            throw new BadRequestException("Missing link data.");
        }

        if (!TicketExists(ticketId))
        {
            throw new NotFoundException($"Ticket {ticketId} not found");
        }

        bool canUserEditTicketProperties =
                PersonRights.HaveTicketRole(PersonPrincipal.CurrentPersonId, ticketId, sectionId: null, PersonRights.TicketRoles.ContributingFields, useCache: true)
             || API.Common.PersonRights.IsTicketSolver(PersonPrincipal.CurrentPersonId, ticketId);

        if (!canUserEditTicketProperties)
        {
            throw new ForbiddenException("User does not have permission to add object link.");
        }

        CheckCanReadObject(link.ObjectId);
        CheckDoesObjectExist(link.ObjectId);

        Relation.CreateWithObject(ticketId, link.ObjectId, PersonPrincipal.CurrentPersonId);
    }

    /// <summary>
    /// Returns the states the ticket can move to next, as the repository computes them for the
    /// current person in that person's locale. Read access is enough.
    /// </summary>
    public async Task<IEnumerable<NextTicketState>> GetNextStatesForTicket(int ticketId, CancellationToken cancellationToken)
    {
        if (!PersonRights.CanReadTicket(PersonPrincipal.CurrentPersonId, ticketId))
        {
            throw new ForbiddenException("Insufficient permissions to read this ticket next states");
        }

        var nextStates = await ticketRepository.GetNextStatesForTicket(
            ticketId: ticketId,
            localeId: PersonPrincipal.CurrentPersonLocaleOrDefault,
            personId: PersonPrincipal.CurrentPersonId,
            cancellationToken: cancellationToken);

        return nextStates;
    }

    /// <summary>
    /// Sets or clears the due date. Any ticket Resolve or Manage role is enough. A null DueDate is
    /// passed through as a null deadline, and the requester message has no attachments.
    /// </summary>
    public void ChangeDueDate(int ticketId, ChangeDueDate dueDate)
    {
        if (dueDate == null)
        {
            throw new BadRequestException();
        }

        try
        {
            bool canChange = personRightsService.HaveTicketRole(
                personId: PersonPrincipal.CurrentPersonId,
                ticketId: ticketId,
                roles: PersonRights.TicketRoles.Resolve);

            bool canManage = personRightsService.HaveTicketRole(
                personId: PersonPrincipal.CurrentPersonId,
                ticketId: ticketId,
                roles: PersonRights.TicketRoles.Manage);

            if (!canChange && !canManage)
            {
                throw new ForbiddenException("User does not have permission to change ticket due date.");
            }

            Mimerex.API.SD.Ticket.ChangeDeadline(
                ticketId: ticketId,
                deadlineDate: dueDate.DueDate?.UtcDateTime,
                UserMessage: new HtmlTextModel(dueDate.MessageForRequesterHtml, attachments: null),
                cost: null,
                flags: Ticket.ChangeDeadlineFlags.Default);
        }
        catch (ArgumentException)
        {
            // Any ArgumentException raised inside the try, whether from a rights check or from the
            // deadline change, is reported as NotFound.
            throw new NotFoundException();
        }
    }

    /// <summary>
    /// Lists tickets tied to a sender email through the recent-communication query. When no unique
    /// person has that email, the person id parameter is 0 and the email still goes into the query.
    /// Only paging, expand and count from the caller are carried over.
    /// </summary>
    public async Task<IEnumerable<QueryResult<Models.SD.Ticket>>> GetRecentCommunication(string senderEmail, IQueryParams queryParams, CancellationToken cancellationToken)
    {
        var senderPerson = personService.GetByEmailUnique(senderEmail);
        int senderPersonId = 0;
        if (senderPerson != null)
        {
            senderPersonId = senderPerson.iPersonId;
        }

        var tempTable = new TempTable
        {
            FillTable = ticketRepository.GetRecentCommunicationQuery(),
            KeepOrder = true
        };

        Dictionary<string, object> sqlParams = new Dictionary<string, object>
        {
            { "senderPersonId", senderPersonId},
            { "senderEmail", senderEmail}
        };

        var queryParams1 = new QueryParams
        {
            SqlFilter = PrepareFilter(queryParams, sqlParams),
            Top = queryParams.Top,
            Skip = queryParams.Skip,
            Expand = queryParams.Expand,
            Count = queryParams.Count,
            OrderBy = tempTable.OrderColumnName,
            TempTable = tempTable
        };

        return await GetByParamsAsync(queryParams1, cancellationToken);
    }

    /// <summary>
    /// Marks the ticket as read for the current session's person. Ids below 1 are rejected before
    /// the rights check.
    /// </summary>
    public void MarkAsRead(int ticketId)
    {
        if (ticketId < 1)
        {
            throw new ArgumentException($"Argument ${nameof(ticketId)} must be greater than 0.");
        }

        if (!API.Common.PersonRights.CanReadTicket(PersonPrincipal.CurrentPersonId, ticketId))
        {
            throw new ForbiddenException("User does not have permission to view this ticket.");
        }

        API.Internal.Ticket.MarkAsRead(ticketId);
    }

    /// <summary>
    /// Records an approval for the current approval step. Only the step's approval authority may
    /// approve. A process that is not running is reported as Forbidden, and other approval errors
    /// as BadRequest.
    /// </summary>
    public void Approve(int ticketId, TicketApproval approval)
    {
        if (!personRightsService.IsTicketApprovalAuthority(PersonPrincipal.CurrentPersonId, ticketId))
        {
            throw new ForbiddenException("User does not have approver permissions for this approval step.");
        }

        try
        {
            API.SD.Approval.Approve(ticketId, new HtmlTextModel(approval.CommentHtml, approval.Attachments), null, null);
        }
        catch (TicketApprovalNotInProgressException)
        {
            throw new ForbiddenException("Approval process either has not started, or has already finished.");
        }
        catch (ApprovalException)
        {
            throw new BadRequestException();
        }
    }

    public void Reject(int ticketId, TicketApproval approval)
    {
        if (!personRightsService.IsTicketApprovalAuthority(PersonPrincipal.CurrentPersonId, ticketId))
        {
            throw new ForbiddenException("User does not have approver permissions for this approval step.");
        }

        try
        {
            // Rejection also requires approval authority. An approval process that is not in
            // progress is reported as Forbidden.
            API.SD.Approval.Reject(ticketId, new HtmlTextModel(approval.CommentHtml, approval.Attachments), null);
        }
        catch (TicketApprovalNotInProgressException)
        {
            throw new ForbiddenException("Approval process either has not started, or has already finished.");
        }
    }

    /// <summary>
    /// Lists tickets linked to an object. A missing node id for the current person is passed as 0
    /// to the read check.
    /// </summary>
    public async Task<IEnumerable<QueryResult<Models.SD.Ticket>>> GetTicketsLinkedToObjectAsync(int objectId, ODataQueryParams odataPrms, CancellationToken cancellationToken)
    {
        bool nodeExists = API.AM.ObjectRight.CanNodePersonRead(PersonPrincipal.CurrentPersonNodeId.GetValueOrDefault(), PersonPrincipal.CurrentPersonId, objectId);

        if (!nodeExists)
        {
            throw new ForbiddenException("Insufficient permissions to read object tickets");
        }

        // The temporary table holds the ids of tickets whose link to the object is not removed,
        // numbered by ticket id. The objectId parameter is added to the caller's filter parameters
        // by PrepareFilter.
        var tempTable = new TempTable
        {
            FillTable = $@"SELECT tn.TicketId, ROW_NUMBER() OVER (ORDER BY tn.TicketId)
                              FROM TicketNode tn
                              WHERE tn.NodeId = @objectId AND tn.Removed IS NULL"
        };

        Dictionary<string, object> sqlParams = new Dictionary<string, object>
        {
            {"objectId", objectId }
        };

        var queryParams = new QueryParams
        {
            SqlFilter = PrepareFilter(odataPrms, sqlParams),
            Expand = odataPrms.Expand,
            Count = odataPrms.Count,
            Id = odataPrms.Id,
            OrderBy = odataPrms.OrderBy,
            Skip = odataPrms.Skip,
            Top = odataPrms.Top,
            SkipTimeConversion = odataPrms.SkipTimeConversion,
            TempTable = tempTable,
        };

        return await GetByParamsAsync(queryParams, cancellationToken);
    }
}
