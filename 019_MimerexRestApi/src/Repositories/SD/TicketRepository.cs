/*
 * Reads help-desk tickets and their related data from SQL Server through Dapper, always scoped to
 * the current person's id, locale and time zone taken from PersonPrincipal. GetByParamsAsync has
 * BuildQuery generate one paged, filtered SQL batch (PrepareSearch may first turn it into a search
 * over a temp table) and has MapResults split each row into a ticket with its totals, custom
 * items, service, requester and read right. Each optional expansion requested in Expand (service,
 * coRequesters, objects, state) then runs its own query and attaches data in memory.
 * GetTicketStates serves both the state expansion and GetNextStatesForTicket, which also loads
 * each state's required columns. The other public members either return SQL text for callers to
 * run or do small scalar lookups by ticket or message id.
 */
using System;
using System.Threading.Tasks;
using Mimerex.Context.DB;
using System.Collections.Generic;
using System.Linq;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.API.Common.Model.Database;
using System.ComponentModel.Design;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.API.Common;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Dapper;
using static Mimerex.API.Common.PersonRights;
using TicketState = Mimerex.RestApi.Models.SD.TicketState;
using ITicketRepository = Mimerex.RestApi.Repositories.SD.Interfaces.ITicketRepository;

namespace Mimerex.RestApi.Repositories.SD
{
    /// <summary>
    /// Repository for ticket queries; the database context comes from BaseRepository, as do
    /// CustTableName and ServiceCustTableName, which are used as SQL aliases for the ticket and
    /// service custom-item tables.
    /// </summary>
    internal class TicketRepository : BaseRepository, ITicketRepository
    {
        /// <summary>
        /// Supplies column lists and column type maps for the custom-item tables, and is also
        /// passed into SqlQueryHelper to build the custom-item select lists.
        /// </summary>
        private IColumnRepository columnRepository;
        /// <summary>
        /// Consulted only by GetTicketObjects to find out whether per-node read rights apply.
        /// </summary>
        private IObjectService objectService;
        private ITicketStateRepository apiTicketStateRepository;

        public TicketRepository(Mimerex.Context.DB.IDbContext dbContext, IColumnRepository columnRepository, IObjectService objectService, ITicketStateRepository apiTicketStateRepository) : base(dbContext)
        {
            this.columnRepository = columnRepository;
            this.objectService = objectService;
            this.apiTicketStateRepository = apiTicketStateRepository;
        }

        /// <summary>
        /// Builds the SQL, runs it once with a seven-way Dapper split, then enriches the page in
        /// memory according to prms.Expand. Each expansion issues one extra query for the whole
        /// page rather than one per ticket.
        /// </summary>
        async Task<IEnumerable<QueryResult<Ticket>>> ITicketRepository.GetByParamsAsync(IQueryParams prms, IEnumerable<int> similarTicketIds, System.Threading.CancellationToken cancellationToken)
        {
            // Called before the scope opens because it may set prms.TempTable (through
            // PrepareSearch) and throws BadRequestException when prms is null. similarTicketIds
            // must not be null, because string.Join is applied to it even when there is no search;
            // pass an empty sequence for none.
            string query = BuildQuery(prms, similarTicketIds);

            using (var scope = dbContext.GetScope())
            {
                var personLocale = PersonPrincipal.CurrentPersonLocaleOrDefault;
                // When the filter has parameters, their own dictionary is reused and the Adds
                // below write into it. The filter must therefore not already define search,
                // personId or localeId, and the same prms should not be run twice.
                IDictionary<string, object> queryParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(prms.Search))
                    queryParams.Add("search", prms.Search);
                queryParams.Add("personId", PersonPrincipal.CurrentPersonId);
                queryParams.Add("localeId", personLocale);
                var currentPersonTimezone = PersonPrincipal.CurrentPersonTimezone;

                // Type maps for the ticket and service custom tables are read once here and
                // captured by the per-row mapping lambda, so each row avoids its own lookup.
                var ticketCustomSchema = CustomItemHelper.GetColumnTypeMap(columnRepository, "tHdTicketCust", PersonPrincipal.CurrentPersonLocaleOrDefault, true);
                var serviceCustomSchema = CustomItemHelper.GetColumnTypeMap(columnRepository, "tHdSectionCust", PersonPrincipal.CurrentPersonLocaleOrDefault, true);
                // The seven generic types match seven column groups in BuildQuery's final SELECT,
                // each starting at a column named Separator: ticket, Total, ticket custom items,
                // service, service custom items, requester, read right. Adding or removing a
                // Separator there breaks this mapping.
                var result = await scope.Connection.QueryAsync<Ticket, dynamic, dynamic, Service, dynamic, UserBase, dynamic, QueryResult<Ticket>>(new CommandDefinition(query, queryParams, scope.Transaction, cancellationToken: cancellationToken),
                    (ticket, totalsDynamic, customItemsDynamic, service, serviceCustomItemsDynamic, requester, hasRightToReadCustomItemsDynamic) =>
                    {
                        return MapResults(ticket, totalsDynamic, customItemsDynamic, service, serviceCustomItemsDynamic, requester, hasRightToReadCustomItemsDynamic, currentPersonTimezone, ticketCustomSchema, serviceCustomSchema);

                    }, splitOn: "Separator");

                // Custom columns of the ticket custom table in the person's locale are applied to
                // every mapped result before the time conversion and expansions.
                var allColumns = this.columnRepository.GetAll(personLocale, "tHdTicketCust", true);
                result = CustomItemHelper.PrepareCustomColumns(result, allColumns);

                // The conversion is skipped for people whose time zone is UTC and when the caller
                // sets SkipTimeConversion. Otherwise every DateTimeOffset property of Ticket is
                // shifted from UTC to the person's zone.
                if (currentPersonTimezone != TimeZoneInfo.Utc && !prms.SkipTimeConversion)
                {
                    var tzProperties = typeof(Ticket).GetDateTimeOffsetProperties();
                    result.ForAll(t => t.Result.ConvertUtcDateTimeToLocal(tzProperties));
                }

                // The service columns are only present in the SQL when this same expansion is
                // requested, so the service custom columns are only prepared then. A one-element
                // array is used because PrepareCustomColumns works on sequences.
                if (prms.Expand?.Contains("service") == true)
                {
                    allColumns = this.columnRepository.GetAll(personLocale, "tHdSectionCust", true);
                    result = result.Select(t =>
                    {
                        t.Result.Service = CustomItemHelper.PrepareCustomColumns(new[] { t.Result.Service }, allColumns).FirstOrDefault();
                        return t;
                    });
                }

                if (prms.Expand?.Contains("coRequesters") == true)
                {
                    // Taking the ids through result enumerates the chain built so far; the Select
                    // steps run again each time result is enumerated.
                    var coRequesters = await GetCoRequestersForTickets(result.Select(t => t.Result.Id));
                    result = result.Select(t =>
                    {
                        coRequesters.TryGetValue(t.Result.Id, out var ticketCoRequesters);
                        // GetCoRequestersForTickets returns a key for every id it is given, so
                        // when there is at least one ticket, every ticket gets a list, and that
                        // list is empty when the ticket has no co-requesters.
                        if (coRequesters.Any())
                        {
                            t.Result.CoRequesters = ticketCoRequesters?.ToList();
                        }
                        return t;
                    });
                }

                if (prms.Expand?.Contains("objects") == true)
                {
                    var objects = await GetTicketObjects(result.Select(t => t.Result.Id));
                    result = result.Select(t =>
                    {
                        // Links are filtered out of the full list for each ticket. If the query
                        // returned no links at all, CoRequesters-style assignment is skipped and
                        // Objects keeps whatever the mapping left there.
                        var ticObjects = objects.Where(o => o.TicketId == t.Result.Id).Select(o => new TicketObjectLink() { ObjectId = o.NodeId }).ToList();
                        if (objects.Any())
                        {
                            t.Result.Objects = ticObjects;
                        }
                        return t;
                    });
                }

                if (prms.Expand?.Contains("state") == true)
                {
                    // Passing ticketId as null selects GetTicketStates' multi-ticket form, which
                    // returns one row per readable ticket in a state, so the same state can appear
                    // more than once.
                    var states = await GetTicketStates<TicketState>(result.Select(t => t.Result.Id), ticketId: null, localeId: personLocale, personId: PersonPrincipal.CurrentPersonId, cancellationToken: cancellationToken);
                    result = result.Select(t =>
                    {
                        // A ticket with no StateId, or whose state was not returned, keeps the
                        // State value produced by the mapping.
                        var state = states.FirstOrDefault(s => t.Result.StateId != null && s.Id == t.Result.StateId);
                        if (state != null)
                        {
                            t.Result.State = state;
                        }
                        return t;
                    });
                }

                // The Select steps above are deferred, so their assignments run when the caller
                // enumerates the result. By then the scope is disposed, but they only touch data
                // already loaded into memory.
                return result;
            }
        }

        /// <summary>
        /// The role flags are combined with bitwise OR into one mask and checked by HaveTicketRole
        /// for the given person and ticket.
        /// </summary>
        public bool ShowCustomColumns(int ticketId, int personId) =>
            HaveTicketRole(personId, ticketId, roles: (TicketRoles.ApproveAuthority | SectionSolverTeamRoles() | TicketRoles.SolverGroup | TicketRoles.SectionOperator | TicketRoles.SectionSpectator));

        /// <summary>
        /// Returns the active object (node) links of the given tickets, limited by the current
        /// person's rights.
        /// </summary>
        private async Task<IEnumerable<TicketNode>> GetTicketObjects(IEnumerable<int> ticketIds)
        {
            using (var scope = dbContext.GetScope())
            {
                var areNodeRightsEnabled = objectService.AreNodeRightsEnabled();
                bool executedAsSA = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.SystemAdministrator, true);
                bool hasManageObjectsInventoryRight = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.ObjectInventoryManagement, true);

                // When node rights are off, links are returned only to holders of the object
                // inventory management role; everyone else gets an empty result without a query.
                if (!areNodeRightsEnabled && !hasManageObjectsInventoryRight)
                    return Enumerable.Empty<TicketNode>();

                // The read-rights join applies only when node rights are on and the person is not
                // a system administrator. For example, with node rights on, an administrator sees
                // all links and any other person sees only links to nodes they can read.
                string objectsRightsSql = areNodeRightsEnabled && !executedAsSA ? $@" join vPersonNodeRight_Read r on tn.NodeId = r.liNodeId and r.liPersonId = @personId" : "";
                // The ticket ids go into the #ticketIds temp table inside the same batch. Links
                // with a Removed date are excluded.
                string query = $@"{SqlQueryHelper.CreateAndFillTempTable("ticketIds", ticketIds)}select NodeId, t.id as TicketId from TicketNode tn
                        join #ticketIds t on tn.TicketId = t.id
                        {objectsRightsSql} where tn.Removed is NULL";
                var result = await scope.Connection.QueryAsync<TicketNode>(query, new { personId = PersonPrincipal.CurrentPersonId }, scope.Transaction);
                return result;
            }
        }

        /// <summary>
        /// Turns one split row into a QueryResult. The dynamic parts are Dapper rows, which can be
        /// read as key/value pairs, so single columns are found by name.
        /// </summary>
        private QueryResult<Ticket> MapResults(Ticket ticket, dynamic totalsDynamic, dynamic customItemsDynamic, Service service, dynamic serviceCustomItems, UserBase requester, dynamic hasRightToReadCustomItemsDynamic, TimeZoneInfo currentPersonTimezone, IReadOnlyDictionary<string, string> ticketCustomSchema, IReadOnlyDictionary<string, string> serviceCustomSchema)
        {
            var customItemsDictionary = (IEnumerable<KeyValuePair<string, dynamic>>)customItemsDynamic;
            var totalsDictionary = (IEnumerable<KeyValuePair<string, dynamic>>)totalsDynamic;
            var customServiceItemsDictionary = (IEnumerable<KeyValuePair<string, dynamic>>)serviceCustomItems;
            var hasRightToReadCustomItemsDictionary = (IEnumerable<KeyValuePair<string, dynamic>>)hasRightToReadCustomItemsDynamic;

            // The service is always attached, and its custom items are wrapped even when the
            // service columns were not selected.
            ticket.Service = service;
            ticket.Service.CustomItems = new CustomItemWrapper(customServiceItemsDictionary, currentPersonTimezone, new List<string>() { "liHdSectionId" }, ServiceCustTableName, serviceCustomSchema);
            ticket.Requester = requester;

            // Total is null when BuildQuery selected NULL, meaning no count was asked for, or when
            // the column is missing. FirstOrDefault on key/value pairs yields a pair whose Value
            // is null.
            var total = totalsDictionary.Where(t => t.Key == "Total").FirstOrDefault().Value as int? ?? new int?();
            // The SQL casts the right to bit, which arrives as bool. A missing or null value
            // counts as false.
            var hasRightToReadCustomItems = hasRightToReadCustomItemsDictionary.Where(t => t.Key == "hasRightToReadCustomItems").FirstOrDefault().Value as bool?;

            // Without the read right the ticket still gets a wrapper, but an empty one. This hides
            // custom items from people whose only access is as requester and who are not
            // approvers.
            ticket.CustomItems = new CustomItemWrapper(hasRightToReadCustomItems.GetValueOrDefault() ? customItemsDictionary : Array.Empty<KeyValuePair<string, dynamic>>(), currentPersonTimezone, new List<string>() { "liHdTicketId" }, CustTableName, ticketCustomSchema);

            return new QueryResult<Ticket>() { Result = ticket, Total = total };
        }

        /// <summary>
        /// Produces one SQL batch in three parts: optional temp-table setup, a CTE that filters,
        /// counts, orders and pages ticket ids, and a final SELECT that joins full ticket data back
        /// to those ids in page order. The batch ends with an optional temp-table drop.
        /// </summary>
        private string BuildQuery(IQueryParams queryParams, IEnumerable<int> similarTicketIds)
        {
            // These filters refer to computed columns (coRequesterId, toApprove, toSolve,
            // subscribed). Those columns and their joins are emitted only when the filter's
            // parameters contain the matching key, including the @ sign.
            var hasCoRequesterFilter = queryParams?.SqlFilter?.Params?.ContainsKey("@coRequesterId") == true;
            var hasToApproveFilter = queryParams?.SqlFilter?.Params?.ContainsKey("@toApprove") == true;
            var hasToSolveFilter = queryParams?.SqlFilter?.Params?.ContainsKey("@toSolve") == true;
            var hasSubscribedFilter = queryParams?.SqlFilter?.Params?.ContainsKey("@subscribed") == true;
            // The ?. chains above already tolerate a null queryParams, so this check can come
            // after them.
            if (queryParams == null)
                throw new Exceptions.BadRequestException();

            // Forms a quoted SQL string literal for ftCommaListToTableIds. For example, ids 5 and
            // 7 give '5,7', and no ids give ''.
            var similarTicketIdsString = string.Join(",", similarTicketIds);
            similarTicketIdsString = "'" + similarTicketIdsString + "'";
            // Must run before the query text is built, because TempTableFill and the FROM clause
            // read the TempTable it sets.
            PrepareSearch(queryParams, similarTicketIdsString);

            // OrderBy, Skip, Top and SqlFilter.Sql are inserted as raw SQL text, so filters and
            // ordering refer to the inner column aliases. FETCH takes Top+1 rows, so Skip=20,
            // Top=10 yields positions 21 to 31. Total comes from COUNT(*) OVER() only when Count
            // is set, and is counted before paging. The inner priority, impact and urgency columns
            // map nOrder 1–5 to enum names for filtering, while the final SELECT returns the
            // nOrder numbers and localized short names. Without a search, rows are limited by the
            // vHdTicketPersonRead join; with one, by the #ids table, which supplies OnlyRequester
            // and Operator in its place.
            string query = $@"
            {TempTableFill(queryParams)}
            WITH TicketIds AS
            (
            SELECT id, Total, hasRightToReadCustomItems, ROW_NUMBER() OVER(ORDER BY {queryParams.OrderBy}) customRowOrder FROM 
                (
                SELECT *, {(queryParams.Count ? "COUNT(*) OVER()" : "NULL")} as Total FROM
                   (
                     SELECT iHdTicketId as id, sHdTicket + ' (' + t.sHdTicketMessageTag + ')' as name, sHdTicket as nameShort {SqlQueryHelper.GetCachedCustomItemsString<Ticket>("tHdTicketCust", CustTableName, columnRepository, queryParams.Select, true)}, liHdTicketUserPersonId as requesterId, sHdTicketUser as requesterName, RequestedForPersonId as requestedForId, requestedFor.sPerson as requestedForName,
                    liHdTicketSolverPersonId as solverId, solver.sPerson as solverName, t.SolverGroupRoleId as solverTeamId, solverTeam.sRole as solverTeamName, liHdTicketHdSectionId as serviceId, service.LocalizedSection as serviceName,
                    process.LocalizedType as processName, liHdTicketSlaId as slaId, sla.LocalizedSla as slaName, TicketStateId as stateId, state.LocalizedState as stateName, dHdTicket as createdDate, dHdTicketResolved as resolvedDate,
                    ClosedDate as closedDate, liHdTicketStartingActId as initialActId, dHdTicketRemoved as removedDate,
                    CASE WHEN priorityValue.nOrder = 1 THEN '{PriorityImpactUrgencyFields.PriorityEnum.Planning}' WHEN priorityValue.nOrder = 2 THEN '{PriorityImpactUrgencyFields.PriorityEnum.Low}' WHEN priorityValue.nOrder = 3 THEN '{PriorityImpactUrgencyFields.PriorityEnum.Medium}' WHEN priorityValue.nOrder = 4 THEN '{PriorityImpactUrgencyFields.PriorityEnum.High}' WHEN priorityValue.nOrder = 5 THEN '{PriorityImpactUrgencyFields.PriorityEnum.Critical}' END as [priority],
                    CASE WHEN impactValue.nOrder = 1 THEN '{PriorityImpactUrgencyFields.ImpactEnum.Low}' WHEN impactValue.nOrder = 2 THEN '{PriorityImpactUrgencyFields.ImpactEnum.Medium}' WHEN impactValue.nOrder = 3 THEN '{PriorityImpactUrgencyFields.ImpactEnum.High}'  END as impact,
                    CASE WHEN urgencyValue.nOrder = 1 THEN '{PriorityImpactUrgencyFields.UrgencyEnum.Low}' WHEN urgencyValue.nOrder = 2 THEN '{PriorityImpactUrgencyFields.UrgencyEnum.Medium}' WHEN urgencyValue.nOrder = 3 THEN '{PriorityImpactUrgencyFields.UrgencyEnum.High}'  END as urgency,
                    CASE WHEN t.ApprovalId IS NULL THEN 0 ELSE 1 END AS inApproval, dHdTicketDeadline as dueDate, sHdTicketDeviceCode as deviceNumber, org.sAccount as relatedOrganization, InternalTarget as internalTarget, InternalTargetDeadline as internalTargetDate{(hasCoRequesterFilter ? ", TRP.PersonId as coRequesterId" : string.Empty)},
                    CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN t.InternalTarget
                         WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.Title
                         ELSE NextActionValue.String END as currentTarget,
                    CASE WHEN vHdTicket.IsNextActionInternalTarget = 0 AND vHdTicket.IsNextActionCurrentTask = 0 AND NextActionValue.String IS NULL THEN NULL
                        WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN t.InternalTargetDeadline WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.DueDate ELSE CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
                        WHEN vHdTicket.SlaPause = 1 AND (sla.nSlaReactionHours IS NULL OR t.FirstReactionActId IS NOT NULL) THEN t.ShiftedDeadline
                        WHEN vHdTicket.SlaPause = 1 AND (sla.nSlaReactionHours IS NOT NULL OR t.FirstReactionActId IS NULL) THEN t.ShiftedFirstReactionDeadline
                        ELSE t.NextActionDeadline END END AS currentTargetDate,
                    t.SumOfAllOpeningHoursIntervalsToCurrentTarget +
                    CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 OR vHdTicket.IsNextActionCurrentTask = 1
                        THEN CAST(CASE WHEN GETUTCDATE() < ActualOpeningHoursEnd THEN ActualOpeningHoursEnd - GETUTCDATE()
                                    WHEN GETUTCDATE() > NextOpeningHoursStart THEN NextOpeningHoursStart - GETUTCDATE()
                                    ELSE 0
                                END AS FLOAT) * 24.0
                        ELSE CASE WHEN t.NextActionDeadline IS NOT NULL
                                THEN CAST(CASE WHEN GETUTCDATE() < ActualOpeningHoursEnd THEN ActualOpeningHoursEnd - GETUTCDATE()                                    
                                            WHEN GETUTCDATE() > NextOpeningHoursStart THEN NextOpeningHoursStart - GETUTCDATE()
                                            ELSE 0    
                                        END AS FLOAT) * 24.0 + CASE WHEN SlaPause = 1 THEN ISNULL(t.SlaPausedHours,0) + ISNULL(SlaPausingHours,0) ELSE 0 END
                                ELSE NULL
                        END
                    END as currentTargetRemainingHours,
                    vHdTicket.nWaitingForUserHours as waitingForUserHours,
                    IsSlaPaused as isSlaPaused,
                    TTT.Color tagColor,
                    TTTL.Name tagName,
                    CASE WHEN TALE.Param1 IS NULL THEN TATL.MsgTemplateNoParams ELSE REPLACE(TATL.MsgTemplateParam1, '$1', TALE.Param1) END as warning,
                    TASL.TicketAlertSeverity warningSeverity,
                    LastActionDate lastActivityDate,
                    case when (OnlyRequester = 1 and AA.liApprovalAuthorityPersonId is null) then 0 else 1 end as hasRightToReadCustomItems
                    {(queryParams.TempTable?.KeepOrder == true ? ", #ids.TmpOrder" : string.Empty)}
                    {(hasToSolveFilter ? ",case when t.dHdTicketRemoved is null and t.dHdTicketResolved is null and ((Operator = 1 and t.liHdTicketSolverPersonId is null) or (t.liHdTicketSolverPersonId=@personId) or (t.SolverGroupRoleId is not null and exists(select top 1 1 from tRolePerson where liRolePersonPersonId = @personId and liRolePersonRoleId = t.SolverGroupRoleId) and (t.liHdTicketSolverPersonId is null or t.liHdTicketSolverPersonId=@personId))) then 1 else 0 end toSolve" : string.Empty)}
                    {(hasToApproveFilter ? ",CASE WHEN AA.liApprovalAuthorityPersonId IS NULL THEN 0 ELSE 1 END toApprove" : string.Empty)}
                    {(hasSubscribedFilter ? ",CASE WHEN SBSCRBR.PersonId IS NULL THEN 0 ELSE 1 END subscribed" : string.Empty)}
                    
                    {(queryParams.TempTable == null ? $"FROM tHdTicket t WITH(NOLOCK)" : $"FROM #{queryParams.TempTable.TableName} JOIN tHdTicket t WITH(NOLOCK) on t.iHdTicketId = #{queryParams.TempTable.TableName}.{queryParams.TempTable.IdColumnName}")}
                    {(string.IsNullOrEmpty(queryParams.Search) ? $"JOIN vHdTicketPersonRead r on t.iHdTicketId = r.liHdTicketId and liPersonId = @personId" : string.Empty)}
                    JOIN tHdTicketCust {CustTableName} on t.iHdTicketId = {CustTableName}.liHdTicketId 
                    JOIN tPerson requestedFor on requestedFor.iPersonId = t.RequestedForPersonId
                    JOIN vHdSectionLoc service on t.liHdTicketHdSectionId = service.iHdSectionId and service.iHdSectionLocaleId = @localeId
                    JOIN vTicketTypeLoc process on service.TicketTypeId = process.id and process.TicketTypeLocaleId = @localeId
                    JOIN vSlaLoc sla on sla.iSlaId = liHdTicketSlaId and sla.SlaLocaleId = @localeId
                    JOIN vTicketStateLoc state WITH(NOLOCK) on state.id = TicketStateId and state.TicketStateLocaleId = @localeId
                    JOIN vHdTicket WITH(NOLOCK) on t.iHdTicketId=vHdTicket.liHdTicketId
                    LEFT JOIN tPerson solver on solver.iPersonId = liHdTicketSolverPersonId
                    LEFT JOIN tRole solverTeam on t.SolverGroupRoleId = solverTeam.iRoleId
                    LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId=@localeId
                    LEFT JOIN tOpeningHours ON sla.liOpeningHoursId = tOpeningHours.iOpeningHoursId
                    LEFT JOIN tColumnValue priorityValue on t.Priority = priorityValue.iColumnValueId
                    LEFT JOIN tColumnValue impactValue on t.Impact = impactValue.iColumnValueId
                    LEFT JOIN tColumnValue urgencyValue on t.Urgency = urgencyValue.iColumnValueId
                    LEFT JOIN tAccount org on t.RelatedAccountId=org.iAccountId
                    LEFT JOIN TicketTag TAG ON TAG.TicketId = t.iHdTicketId and TAG.PersonId = @personId
                    LEFT JOIN TicketTagType TTT ON TTT.id = TAG.TicketTagTypeId
                    LEFT JOIN TicketTagTypeLoc TTTL ON TTTL.TicketTagTypeId = TTT.id and TTTL.LocaleId = @localeId
                    LEFT JOIN TicketAlert TALE ON TALE.id = t.TopTicketAlertId
                    LEFT JOIN TicketAlertTypeLoc TATL ON TATL.TicketAlertTypeId = TALE.TicketAlertTypeId AND TATL.LocaleId=@localeId
                    LEFT JOIN TicketAlertSeverityLoc TASL ON TASL.TicketAlertSeverityId = TALE.SeverityId AND TASL.LocaleId=@localeId
                    {(hasCoRequesterFilter ? "LEFT JOIN TicketRequestParticipant TRP on TRP.TicketId = t.iHdTicketId and TRP.PersonId = @coRequesterId" : string.Empty)}
                    LEFT JOIN vApprovalAuthority AA ON NOT t.ApprovalId IS NULL AND AA.liApprovalAuthorityHdTicketId=t.iHdTicketId AND AA.liApprovalAuthorityPersonId=@personId
                    {(hasSubscribedFilter ? "LEFT JOIN Subscriber AS SBSCRBR ON SBSCRBR.TicketId = t.iHdTicketId AND SBSCRBR.PersonId = @personId" : string.Empty)}
                    LEFT JOIN TicketTask ttask on ttask.TicketId = t.iHdTicketId AND ttask.IsCurrent = 1
                    ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"} 
                ) AllRowsFiltered
                ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
            )
            SELECT iHdTicketId as id, sHdTicket + ' (' + t.sHdTicketMessageTag + ')' as name, sHdTicket as nameShort, sHdTicketMessageTag AS MessageTag, liHdTicketUserPersonId as requesterId, sHdTicketUser as requesterName, RequestedForPersonId as requestedForId, requestedFor.sPerson as requestedForName,
            liHdTicketSolverPersonId as solverId, solver.sPerson as solverName, t.SolverGroupRoleId as solverTeamId, solverTeam.sRole as solverTeamName, liHdTicketHdSectionId as serviceId, service.LocalizedSection as serviceName,
            process.LocalizedType as processName, liHdTicketSlaId as slaId, sla.LocalizedSla as slaName, TicketStateId as stateId, state.LocalizedState as stateName, dHdTicket as createdDate, dHdTicketResolved as resolvedDate,
            ClosedDate as closedDate, liHdTicketStartingActId as initialActId, dHdTicketRemoved as removedDate, priorityValue.LocalizedColumnValueShort as PriorityLocalized, impactValue.LocalizedColumnValueShort as ImpactLocalized, urgencyValue.LocalizedColumnValueShort as UrgencyLocalized,
            priorityValue.nOrder as priority, impactValue.nOrder as impact, urgencyValue.nOrder as urgency,
            CASE WHEN t.ApprovalId IS NULL THEN 0 ELSE 1 END AS inApproval, dHdTicketDeadline as dueDate, sHdTicketDeviceCode as deviceNumber, org.sAccount as relatedOrganization, InternalTarget as internalTarget, InternalTargetDeadline as internalTargetDate,
            CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN t.InternalTarget WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.Title ELSE NextActionValue.String END as currentTarget,
            CASE WHEN vHdTicket.IsNextActionInternalTarget = 0 AND vHdTicket.IsNextActionCurrentTask = 0 AND NextActionValue.String IS NULL THEN NULL
                WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN t.InternalTargetDeadline WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.DueDate ELSE CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
                WHEN vHdTicket.SlaPause = 1 AND (sla.nSlaReactionHours IS NULL OR t.FirstReactionActId IS NOT NULL) THEN t.ShiftedDeadline
                WHEN vHdTicket.SlaPause = 1 AND (sla.nSlaReactionHours IS NOT NULL OR t.FirstReactionActId IS NULL) THEN t.ShiftedFirstReactionDeadline
                ELSE t.NextActionDeadline END END AS currentTargetDate,
            t.SumOfAllOpeningHoursIntervalsToCurrentTarget +
            CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 OR vHdTicket.IsNextActionCurrentTask = 1
                THEN CAST(CASE WHEN GETUTCDATE() < ActualOpeningHoursEnd THEN ActualOpeningHoursEnd - GETUTCDATE()
                            WHEN GETUTCDATE() > NextOpeningHoursStart THEN NextOpeningHoursStart - GETUTCDATE()
                            ELSE 0
                        END AS FLOAT) * 24.0
                ELSE CASE WHEN t.NextActionDeadline IS NOT NULL
                        THEN CAST(CASE WHEN GETUTCDATE() < ActualOpeningHoursEnd THEN ActualOpeningHoursEnd - GETUTCDATE()                                    
                                    WHEN GETUTCDATE() > NextOpeningHoursStart THEN NextOpeningHoursStart - GETUTCDATE()
                                    ELSE 0    
                                END AS FLOAT) * 24.0 + CASE WHEN SlaPause = 1 THEN ISNULL(t.SlaPausedHours,0) + ISNULL(SlaPausingHours,0) ELSE 0 END
                        ELSE NULL
                END
            END as currentTargetRemainingHours,
            vHdTicket.nWaitingForUserHours as waitingForUserHours,
            IsSlaPaused as isSlaPaused,
            TTT.Color tagColor,
            TTTL.Name tagName,
            CASE WHEN TALE.Param1 IS NULL THEN TATL.MsgTemplateNoParams ELSE REPLACE(TATL.MsgTemplateParam1, '$1', TALE.Param1) END as warning,
            TASL.TicketAlertSeverity warningSeverity,
            LastActionDate lastActivityDate,
            0 as Separator, Total,
            0 as Separator {SqlQueryHelper.GetCachedCustomItemsString<Ticket>("tHdTicketCust", CustTableName, columnRepository, queryParams.Select, true)},
            0 as Separator, {(queryParams.Expand?.Contains("service") == true ? "service.iHdSectionId as Id, service.LocalizedSection as name, service.LocalizedSectionShort as nameShort, service.LocalizedSectionDesc as Description, service.bHdSectionFolder IsFolder, service.sHdSectionEmail Email, service.sHdSectionPhone Phone, service.ShowInServiceCatalog IsShownInServiceCatalogue, service.HomePage IsHomePageLinksFolder, service.TargetHdSectionId TargetServiceId, service.Keywords, service.liHdSectionParentHdSectionId ParentServiceId, service.LibraryIconId as IconId, service.TileColor, service.nHdSectionOrder [Order], service.sHdSectionNewHdTicketUrl CustomFormUrl, 0 as Separator " + SqlQueryHelper.GetCachedCustomItemsString<Service>("tHdSectionCust", ServiceCustTableName, columnRepository, null, false) + $", " : " 0 as Separator, ")}
            0 as Separator {(queryParams.Expand?.Contains("requester") == true ? ", liHdTicketUserPersonId as Id, sHdTicketUser as name, sHdTicketUserDepartment as Department, sHdTicketUserEmail as Email, UserEmail2 as Email2, sHdTicketUserMobile as MobilePhone, sHdTicketUserOffice as Office, mHdTicketUserContact as OtherContacts, UserPhone2 as Phone2, sHdTicketUserPhone as Phone, sHdTicketUserWorkPosition as WorkPosition, sHdTicketUserCompany as Organization, " : $", ")}
            0 as Separator, cast (hasRightToReadCustomItems as bit) as hasRightToReadCustomItems
            FROM 
                TicketIds
                JOIN tHdTicket t WITH(NOLOCK) on TicketIds.id = t.iHdTicketId 
                JOIN tHdTicketCust {CustTableName} on t.iHdTicketId = {CustTableName}.liHdTicketId 
                JOIN tPerson requestedFor on requestedFor.iPersonId = t.RequestedForPersonId
                JOIN vHdSectionLoc service on t.liHdTicketHdSectionId = service.iHdSectionId and service.iHdSectionLocaleId = @localeId
                JOIN tHdSectionCust {ServiceCustTableName} on t.liHdTicketHdSectionId = {ServiceCustTableName}.liHdSectionId 
                JOIN vTicketTypeLoc process on service.TicketTypeId = process.id and process.TicketTypeLocaleId = @localeId
                JOIN vSlaLoc sla on sla.iSlaId = liHdTicketSlaId and sla.SlaLocaleId = @localeId
                JOIN vTicketStateLoc state WITH(NOLOCK) on state.id = TicketStateId and state.TicketStateLocaleId = @localeId
                JOIN vHdTicket WITH(NOLOCK) on t.iHdTicketId=vHdTicket.liHdTicketId
                LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId = @localeId
                LEFT JOIN tOpeningHours ON sla.liOpeningHoursId = tOpeningHours.iOpeningHoursId
                LEFT JOIN vColumnValueLoc priorityValue on t.Priority = priorityValue.iColumnValueId and priorityValue.ColumnValueLocaleId = @localeId
                LEFT JOIN vColumnValueLoc impactValue on t.Impact = impactValue.iColumnValueId and impactValue.ColumnValueLocaleId = @localeId
                LEFT JOIN vColumnValueLoc urgencyValue on t.Urgency = urgencyValue.iColumnValueId and urgencyValue.ColumnValueLocaleId = @localeId
                LEFT JOIN tPerson solver on solver.iPersonId = liHdTicketSolverPersonId
                LEFT JOIN tRole solverTeam on t.SolverGroupRoleId = solverTeam.iRoleId
                LEFT JOIN tAccount org on t.RelatedAccountId=org.iAccountId
                LEFT JOIN TicketTag TAG ON TAG.TicketId = t.iHdTicketId and TAG.PersonId = @personId
                LEFT JOIN TicketTagType TTT ON TTT.id = TAG.TicketTagTypeId
                LEFT JOIN TicketTagTypeLoc TTTL ON TTTL.TicketTagTypeId = TTT.id and TTTL.LocaleId = @localeId
                LEFT JOIN TicketAlert TALE ON TALE.id = t.TopTicketAlertId
                LEFT JOIN TicketAlertTypeLoc TATL ON TATL.TicketAlertTypeId = TALE.TicketAlertTypeId AND TATL.LocaleId = @localeId
                LEFT JOIN TicketAlertSeverityLoc TASL ON TASL.TicketAlertSeverityId = TALE.SeverityId AND TASL.LocaleId = @localeId
                LEFT JOIN TicketTask ttask on ttask.TicketId = t.iHdTicketId AND ttask.IsCurrent = 1
            ORDER BY customRowOrder;
            {TempTableDrop(queryParams)}
            ";
            // currentTargetRemainingHours casts a datetime difference to float, which counts days,
            // and multiplies by 24. For example, 6 hours left until ActualOpeningHoursEnd gives
            // 0.25 × 24 = 6.0, added to SumOfAllOpeningHoursIntervalsToCurrentTarget.
            return query;
        }

        private void PrepareSearch(IQueryParams queryParams, string similarTicketIds)
        {
            if (string.IsNullOrEmpty(queryParams.Search))
                return;

            // The #ids columns must match spTicketSearch's result set for INSERT … EXECUTE to
            // work. KeepOrder is not set, so BuildQuery does not select #ids.TmpOrder, a column
            // this table lacks.
            queryParams.TempTable = new TempTable
            {
                UseTemplate = false,
                FillTable = $@"CREATE TABLE #ids (
                  [TicketId] [int] NOT NULL,
                  [TicketName] [nvarchar](1280) NULL,
                  [TicketRequester] [nvarchar](255) NULL,
                  [TicketRequesterPortraitHash] [varchar](40) NULL,
                  [TicketSolver] [nvarchar](255) NULL,
                  [TicketSection] [nvarchar](1024) NULL,
                  [TicketApproving] [int] NULL,
                  [TicketCustomWorkflow] [int] NULL,
                  [TicketUserId] [int] NULL,
                  [TicketState] [nvarchar](64) NULL,
                  [TileType] [int] NULL,
                  [ImgId] [int] NULL,
                  [BackgroundColor] [int] NULL,
                  [SolverAccount] [nvarchar](255) NULL,
                  [RequesterAccount] [nvarchar](255) NULL,
                  [RequestTag] [nvarchar](255) NULL,
                  [OnlyRequester] [int] NULL,
                  [Operator] [int] NULL
              );
              INSERT #ids EXECUTE spTicketSearch @search, @personId, 100000, null;
              INSERT #ids (TicketId)
                SELECT id
                FROM ftCommaListToTableIds({similarTicketIds}) AS Ids
                LEFT JOIN #ids AS t ON t.TicketId = Ids.id
                WHERE t.TicketId IS NULL;
              ",
                DropTable = "DROP TABLE #ids;",
                IdColumnName = "TicketId",
            };
        }

        /// <summary>
        /// Empty text when no temp table is configured, so the interpolated batch simply has no
        /// setup step.
        /// </summary>
        private string TempTableFill(IQueryParams queryParams) => queryParams.TempTable?.FillTable ?? string.Empty;

        /// <summary>
        /// Emits the drop that belongs with TempTableFill, so the search table is removed at the
        /// end of the batch.
        /// </summary>
        private string TempTableDrop(IQueryParams queryParams) => queryParams.TempTable?.DropTable ?? string.Empty;

        /// <summary>
        /// Loads co-requesters, the people in TicketRequestParticipant, for all given tickets in
        /// one query and groups them by ticket id. ticketIds must be distinct, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private async Task<IDictionary<int, IEnumerable<UserBase>>> GetCoRequestersForTickets(IEnumerable<int> ticketIds)
        {
            // The temp table is created, filled, read and dropped inside one batch.
            var command = $@"{SqlQueryHelper.CreateAndFillTempTable("ticketIds", ticketIds)}
                    SELECT TicketId, iPersonId as Id, sPerson as Name, sPersonDepartment as Department, sPersonEmail as Email, p.Email2, sPersonMobile as MobilePhone, sPersonOffice as Office, mPersonContact as OtherContacts, p.Phone2, sPersonPhone as Phone, sPersonWorkPosition as WorkPosition, a.sAccount as Organization FROM #ticketIds ids
                    JOIN TicketRequestParticipant trp ON ids.id = trp.TicketId
                    JOIN tPerson p ON p.iPersonId = trp.PersonId
                    LEFT JOIN tAccount a on p.liAccountId = a.iAccountId;

                    DROP TABLE #ticketIds
                ";

            using (var scope = dbContext.GetScope())
            {
                // splitOn "Id" divides each row into the leading TicketId int and a UserBase that
                // starts at the Id column.
                var all = await scope.Connection.QueryAsync<int, UserBase, (int ticketId, UserBase user)>(command, (ticketId, user) => MapCoRequesters(ticketId, user), transaction: scope.Transaction, splitOn: "Id");

                var result = new Dictionary<int, IEnumerable<UserBase>>();
                foreach (var ticketId in ticketIds)
                {
                    // Every requested id gets an entry, even one without co-requesters, whose
                    // sequence is then empty. Each entry is a deferred filter over the already
                    // buffered rows.
                    result.Add(ticketId, all.Where(r => r.ticketId == ticketId).Select(r => r.user));
                }
                return result;
            }
        }

        /// <summary>
        /// Pairs the split parts of a row so that GetCoRequestersForTickets can group them by
        /// ticket.
        /// </summary>
        private (int ticketId, UserBase user) MapCoRequesters(int arg1, UserBase arg2)
        {
            return (arg1, arg2);
        }

        public string GetLastSeenTicketsQuery()
        {
            return $@"select TicketId, ROW_NUMBER() over (order by LastDisplayed desc) from PersonTicketDisplay ptd
                     where LastDisplayed is not null and ptd.PersonId=@personId";
        }

        public string GetRecentCommunicationQuery()
        {
            return $@"
                SELECT T.iHdTicketId, ROW_NUMBER() OVER (ORDER BY LastReaction DESC, T.iHdTicketId DESC) AS RowNumber
                FROM
	                (	SELECT
			                A.liActHdTicketId,
			                MAX(A.dAct) LastReaction
		                FROM
			                tAct A
		                WHERE
			                A.dActRemoved IS NULL AND
			                A.dAct > DATEADD(MONTH,-1, GETUTCDATE()) AND
			                (
			                A.liActFromPersonId = @senderPersonId OR
			                A.liActToPersonId = @senderPersonId
			                 OR 
			                (LOWER(A.sActFrom) LIKE '%' + LOWER(@senderEmail) + '%' AND (
					                A.sActFrom LIKE '%[^a-z0-9.!-_]' + @senderEmail + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					                A.sActFrom LIKE @senderEmail + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					                A.sActFrom LIKE '%[^a-z0-9.!-_]' + @senderEmail ESCAPE '!' OR
					                A.sActFrom = @senderEmail
				                )) OR
                            LOWER(A.sActFromEmail) = LOWER(@senderEmail) OR
                            (LOWER(A.sActTo) LIKE '%' + LOWER(@senderEmail) + '%' AND (
					                A.sActTo LIKE '%[^a-z0-9.!-_]' + @senderEmail + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					                A.sActTo LIKE @senderEmail + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					                A.sActTo LIKE '%[^a-z0-9.!-_]' + @senderEmail ESCAPE '!' OR
					                A.sActTo = @senderEmail
				                )) OR 
			                LOWER(A.sActToEmail) = LOWER(@senderEmail) OR
                            (LOWER(A.sActCc) LIKE '%' + LOWER(@senderEmail) + '%' AND (
					                A.sActCc LIKE '%[^a-z0-9.!-_]' + @senderEmail + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					                A.sActCc LIKE @senderEmail + '[^a-z0-9.!-_]%' ESCAPE '!' OR
					                A.sActCc LIKE '%[^a-z0-9.!-_]' + @senderEmail ESCAPE '!' OR
					                A.sActCc = @senderEmail
				                ))
			                 )
		                GROUP BY A.liActHdTicketId
	                ) AS CommunicationTickets
                    INNER JOIN tHdTicket AS T ON CommunicationTickets.liActHdTicketId = T.iHdTicketId
                    JOIN vHdTicketPersonRead rights on rights.liHdTicketId=T.iHdTicketId and rights.liPersonId=@personId
                WHERE
	                T.dHdTicketRemoved IS NULL AND
	                T.sHdTicketMessageTag IS NOT NULL
                ORDER BY
	                LastReaction DESC,
	                T.iHdTicketId DESC";
        }

        /// <summary>
        /// Returns ticket states with their custom items, gated by the read right. Given ticketId,
        /// it returns the states that ftTicketStateListIncResolved offers for that one ticket.
        /// Otherwise, it returns the states of the readable tickets in ticketIds, one row per
        /// ticket. In both forms the vHdTicketPersonRead join removes tickets the person cannot
        /// read.
        /// </summary>
        private async System.Threading.Tasks.Task<IEnumerable<T>> GetTicketStates<T>(IEnumerable<int> ticketIds, int? ticketId, int localeId, int personId, System.Threading.CancellationToken cancellationToken) where T : TicketState
        {
            var singleTicket = ticketId.HasValue;
            // The two flags are 1 when the localized notification template contains the literal
            // [$CommentForRequester$] or [$CommentForApprover$] placeholder; the approver flag
            // also requires an approval state that starts automatically. Backslash escapes the
            // brackets in LIKE.
            string query = $@"SELECT TS.id as Id, TS.[Order], TS.TicketStateBehaviorId as Behavior, TState.LocalizedState as Name, 
                    case when notification.SendNotificationForRequester = 1 and notification.LocalizedNotificationForRequesterTemplate like N'%\[$CommentForRequester$\]%' escape '\'  then 1 else 0 end as IsCommentForRequestersRequired,
                    case when TState.IsApprovalState = 1 and TState.ApprovalAutoStart = 1 and notification.LocalizedMessageForApproverTemplate like N'%\[$CommentForApprover$\]%' escape '\' then 1 else 0 end as IsCommentForApproversRequired,
		            0 as Separator
                    {SqlQueryHelper.GetCachedCustomItemsString<TicketState>("TicketStateCust", "customItems", columnRepository)},
                    0 as Separator, cast ((case when (r.OnlyRequester = 1 and AA.liApprovalAuthorityPersonId is null) then 0 else 1 end) as bit) as hasRightToReadCustomItems

                    {(singleTicket ? "FROM ftTicketStateListIncResolved(@ticketId) TS join tHdTicket T on T.iHdTicketId = @ticketId" : "FROM TicketState TS left join tHdTicket T on TS.id = T.TicketStateId ")}
                    JOIN TicketStateCust {"customItems"} on TS.id = {"customItems"}.TicketStateId 
                    JOIN vHdTicketPersonRead r on r.liHdTicketId = T.iHdTicketId and liPersonId = @personId
                    LEFT JOIN vApprovalAuthority AA ON NOT T.ApprovalId IS NULL AND AA.liApprovalAuthorityHdTicketId=T.iHdTicketId AND AA.liApprovalAuthorityPersonId=@personId
                    LEFT JOIN vTicketStateLoc TState ON TState.id = TS.id AND TState.TicketStateLocaleId = @localeId
                    LEFT JOIN vTicketStateLoc notification on TS.id=notification.id and notification.TicketStateLocaleId=@localeId 
                    {(singleTicket ? string.Empty : "where T.iHdTicketId in @ticketIds")}
                    ORDER BY TS.[Order] ASC ";

            using (var scope = this.dbContext.GetScope())
            {
                // Three Separator groups: the state, its custom items, and the read right, which
                // use the same gating as MapResults. Dapper expands @ticketIds into an IN list.
                // The query's localeId is the current person's locale.
                var result = await scope.Connection.QueryAsync<T, dynamic, dynamic, T>(new CommandDefinition(query, new { ticketIds, ticketId, localeId = PersonPrincipal.CurrentPersonLocaleOrDefault, personId }, scope.Transaction, cancellationToken: cancellationToken), 
                    (state, customItemsDynamic, hasRightToReadCustomItemsDynamic) =>
                {
                    return MapStatesResults(state, customItemsDynamic, hasRightToReadCustomItemsDynamic, PersonPrincipal.CurrentPersonTimezone, Mimerex.RestApi.Infrastructure.Helpers.CustomItemHelper.GetColumnTypeMap(columnRepository, "TicketStateCust", PersonPrincipal.CurrentPersonLocaleOrDefault, true));
                }, splitOn: "Separator");

                // As with tickets, all columns of the state custom table are applied to the mapped
                // states.
                var allColumns = this.columnRepository.GetAll(PersonPrincipal.CurrentPersonLocaleOrDefault, "TicketStateCust", true);
                result = CustomItemHelper.PrepareCustomColumns(result, allColumns);
                return result;
            }
        }

        public async Task<IEnumerable<NextTicketState>> GetNextStatesForTicket(int ticketId, int localeId, int personId, System.Threading.CancellationToken cancellationToken)
        {
            // Uses the single-ticket form of GetTicketStates, so the result holds the states
            // available for this ticket.
            var states = await this.GetTicketStates<NextTicketState>(null, ticketId, localeId, personId, cancellationToken);
            // Deferred: the required-column query runs once per state each time the returned
            // sequence is enumerated.
            return states.Select(s => GetRequiredColumnsForState(s));
        }

        /// <summary>
        /// State counterpart of MapResults. Without the read right, the state gets an empty
        /// custom-item wrapper instead of its values.
        /// </summary>
        T MapStatesResults<T>(T state, dynamic customItemsDynamic, dynamic hasRightToReadCustomItemsDynamic, TimeZoneInfo currentPersonTimezone, IReadOnlyDictionary<string, string> customSchema) where T : TicketState
        {
            var customItemsDictionary = (IEnumerable<KeyValuePair<string, dynamic>>)customItemsDynamic;
            var hasRightToReadCustomItemsDictionary = (IEnumerable<KeyValuePair<string, dynamic>>)hasRightToReadCustomItemsDynamic;

            var hasRightToReadCustomItems = hasRightToReadCustomItemsDictionary.Where(t => t.Key == "hasRightToReadCustomItems").FirstOrDefault().Value as bool?;

            ((TicketState)state).CustomItems = new CustomItemWrapper(hasRightToReadCustomItems.GetValueOrDefault() ? customItemsDictionary : Array.Empty<KeyValuePair<string, dynamic>>(), currentPersonTimezone, new List<string>() { "TicketStateId" }, CustTableName, customSchema);
            return state;
        }

        /// <summary>
        /// Loads the columns that the status-transition form marks as required for this state, with
        /// localized titles, and stores them on the same instance, which it also returns.
        /// </summary>
        private NextTicketState GetRequiredColumnsForState(NextTicketState state)
        {
            using (var scope = this.dbContext.GetScope())
            {
                var result = scope.Connection.Query<Column>(@"
                    select c.iColumnId as Id, c.sColumn as DbName, c.sTable as DbTable, LocalizedDescription as Description, bUseColumnValue as HasValueList, MaxLength, LocalizedTitle as Name, Type 
                    from TicketStatusTransitionFormColumn rc join vColumnLoc c on rc.ColumnId=c.iColumnId where rc.StatusId=@stateId and rc.[Required]=1 and c.ColumnLocaleId=@localeId", new { stateId = state.Id, localeId = PersonPrincipal.CurrentPersonLocaleOrDefault }, scope.Transaction);

                state.RequiredColumns = result.ToList();
            }
            return state;
        }

        /// <summary>
        /// Finds the ticket holding a non-removed act whose message id equals internetMessageId,
        /// bare or wrapped in angle brackets. The act must be dated strictly within one day either
        /// side of dateTimeCreated. The newest matching act wins. When nothing matches,
        /// ExecuteScalarAsync&lt;int&gt; gives 0.
        /// </summary>
        public async Task<int> GetIdFromInternetMessageIdAsync(string internetMessageId, DateTime dateTimeCreated, System.Threading.CancellationToken cancellationToken)
        {
            using (var scope = this.dbContext.GetScope())
            {
                var result = await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
                    SELECT TOP 1 iHdTicketId from tHdTicket T
                    LEFT JOIN tAct A ON T.iHdTicketId = A.liActHdTicketId
                    WHERE 
                        T.dHdTicketRemoved is null and A.dActRemoved is null
                        and (A.sActMessageId = @internetMessageId or A.sActMessageId = '<'+@internetMessageId+'>') 
                    	and A.dAct > DATEADD(day, -1, @dateTimeCreated) and A.dAct < DATEADD(day, 1, @dateTimeCreated)
                    ORDER BY A.dAct desc, A.iActId desc
                ", new { internetMessageId, dateTimeCreated }, scope.Transaction, cancellationToken: cancellationToken));
                return result;
            }
        }

        /// <summary>
        /// True when the ticket has a non-removed act with the message id, bare or in angle
        /// brackets. No matching row yields false.
        /// </summary>
        public async Task<bool> CheckForMessageInTicketAsync(int ticketId, string internetMessageId, System.Threading.CancellationToken cancellationToken)
        {
            using (var scope = this.dbContext.GetScope())
            {
                var result = await scope.Connection.ExecuteScalarAsync<bool>(new CommandDefinition(@"
                    SELECT TOP 1 1 from tHdTicket T
                    LEFT JOIN tAct A ON T.iHdTicketId = A.liActHdTicketId
                    WHERE 
                        T.iHdTicketId = @ticketId and A.dActRemoved is null
                        and (sActMessageId = @internetMessageId or sActMessageId = '<'+@internetMessageId+'>')
                ", new { ticketId, internetMessageId }, scope.Transaction, cancellationToken: cancellationToken));
                return result;
            }
        }

        /// <summary>
        /// Returns the person who created the ticket's starting act, or 0 when there is no such
        /// ticket or value.
        /// </summary>
        public async Task<int> GetCreatorId(int ticketId)
        {
            using (var scope = this.dbContext.GetScope())
            {
                var result = await scope.Connection.ExecuteScalarAsync<int>(@"select a.CreatedByPersonId from tHdTicket t 
                    join tAct a on t.liHdTicketStartingActId=a.iActId
                    where iHdTicketId=@ticketId", new { ticketId }, scope.Transaction);
                return result;
            }
        }
    }
}
