/*
 * Reads service-desk tickets for the current person through Dapper. GetByParamsAsync builds one
 * SQL batch from the query parameters and maps each row into a ticket with its total count, custom
 * columns, service and requester. It then names the custom columns and, on request, loads
 * co-requesters, linked objects and states through further queries over the returned ids. The
 * listing and recent-communication queries join a per-person read-rights view, taking person,
 * locale and time zone from PersonPrincipal. The other methods return ids of last-seen or recently
 * contacted tickets, find a ticket by e-mail message id, check whether a message belongs to a
 * ticket, and list a ticket's next states with their required columns.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Repository;
using Mimerex.Context.DB;
using Mimerex.Rest.Api.Infrastructure;
using Mimerex.Rest.Api.Infrastructure.Helpers;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using Mimerex.Rest.Api.Repositories.Common;
using Mimerex.Rest.Api.Repositories.Common.Implementation;
using Mimerex.Rest.Api.Services.AM;
using AutoMapper.Internal;
using Dapper;
using DynamicODataToSQL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD.Implementation
{
    /// <summary>
    /// The injected collaborators are only assigned in the constructor and read afterwards, and
    /// each query method opens its own scope from the base class's dbContext.
    /// </summary>
    class TicketRepository : BaseRepository, ITicketRepository
    {
        private IColumnRepository columnRepository;
        private IObjectService objectService;
        private ITicketStateRepository apiTicketStateRepository;

        public TicketRepository(IDbContext dbContext, IColumnRepository columnRepository, IObjectService objectService, ITicketStateRepository ticketStateRepository) : base(dbContext)
        {
            this.columnRepository = columnRepository;
            this.objectService = objectService;
            this.apiTicketStateRepository = ticketStateRepository;
        }

        /// <summary>
        /// Runs the built query once and turns each row into a QueryResult. Each expansion named in
        /// prms.Expand ('coRequesters', 'objects', 'state') adds a separate query over the ids of
        /// the returned tickets. An empty result still runs the requested expansions, with an empty
        /// id list.
        /// </summary>
        async Task<IEnumerable<QueryResult<Ticket>>> ITicketRepository.GetByParamsAsync(IQueryParams prms, CancellationToken cancellationToken)
        {
            var query = BuildQuery(prms);

            using (var scope = dbContext.GetScope())
            {
                // Reuses the filter's own parameter dictionary, so the keys added below go into
                // it; Add throws if the filter already holds a key named search, personId or
                // localeId.
                var parameters = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
                if (!String.IsNullOrEmpty(prms.Search))
                    parameters.Add("search", prms.Search);
                // @personId drives the read-rights join and the per-person tags, approvals,
                // subscriptions and search; @localeId selects every localized name.
                parameters.Add("personId", PersonPrincipal.CurrentPersonId);
                parameters.Add("localeId", PersonPrincipal.CurrentPersonLocaleOrDefault);

                // Read once so every row's custom-item wrapper gets the same time zone.
                var tz = PersonPrincipal.CurrentPersonTimezone;

                // Dapper splits each row at every column named Separator, and each split column
                // starts the next part: ticket columns, then Separator and Total as a dynamic row,
                // then Separator and the tHdTicketCust columns, then the service part, then the
                // requester part. A part that is not expanded holds only its Separator column.
                // Buffered reading loads all rows into memory, so results can be enumerated more
                // than once.
                var results = await scope.Connection.QueryAsync<Ticket, dynamic, dynamic, Service, UserBase, QueryResult<Ticket>>(
                    new CommandDefinition(
                        query,
                        parameters,
                        commandFlags: CommandFlags.Buffered,
                        transaction: scope.Transaction,
                        cancellationToken: cancellationToken),
                    (t, totalsDynamic, customItemsDynamic, service, requester) =>
                    {
                        return MapResults(t, totalsDynamic, customItemsDynamic, service, requester, tz);
                    },
                    splitOn: "Separator");

                // Loaded once for all tickets; each custom item is named with the LocalizedTitle
                // of the column whose sColumn equals its key, or null when none matches. The cast
                // below requires every value to be a CustomItem.
                var allColumns = columnRepository.GetAll(PersonPrincipal.CurrentPersonLocaleOrDefault, "tHdTicketCust");

                // These Select projections are deferred and run each time results is enumerated,
                // first by ForAll below. They change and return the same buffered ticket objects,
                // so a rerun only repeats the same assignments.
                results = results.Select(t =>
                {
                    t.Result.CustomItems.CustomItems = t.Result.CustomItems.CustomItems
                        .Select(i => { ((CustomItem)i.Value).Name = allColumns.FirstOrDefault(c => c.sColumn == i.Key)?.LocalizedTitle; return i; })
                        .ToDictionary(i => i.Key, i => i.Value);
                    return t;
                });
                // ForAll runs the action on each ticket immediately, forcing the projection above;
                // the UTC-to-local conversion is not part of the deferred chain, so later
                // enumerations do not repeat it.
                results.ForAll(t => t.Result.ConvertUtcDateTimeToLocal());

                if(prms.Expand?.Contains("coRequesters") ?? false)
                {
                    // The lookup holds a key for every id passed in, with an empty sequence for
                    // tickets without co-requesters.
                    var coRequesters = await GetCoRequestersForTickets(results.Select(t => t.Result.Id));
                    results = results.Select(t =>
                    {
                        // Every ticket here finds its entry, because its id went into the lookup;
                        // the Any check is false only when no ids were passed, so each ticket gets
                        // a list, possibly empty.
                        coRequesters.TryGetValue(t.Result.Id, out var res);
                        if(coRequesters.Any())
                            t.Result.CoRequesters = res.ToList();
                        return t;
                    });
                }

                if(prms.Expand?.Contains("objects") ?? false)
                {
                    var objects = await GetTicketObjects(results.Select(t => t.Result.Id));
                    results = results.Select(t =>
                    {
                        // Links are matched to tickets in memory by TicketId, and each becomes a
                        // TicketObjectLink holding only the node id.
                        var ticketObjects = objects.Where(o => o.TicketId == t.Result.Id)
                            .Select(o => new TicketObjectLink() { ObjectId = o.NodeId }).ToList();

                        // When no ticket has a visible link, Objects is left unassigned on every
                        // ticket; otherwise tickets without links get an empty list.
                        if (objects.Any()) { t.Result.Objects = ticketObjects; }
                        return t;
                    });
                }

                if (prms.Expand?.Contains("state") ?? false)
                {
                    // Rows come back per matching ticket, so a state shared by several tickets
                    // repeats.
                    var states = await GetTicketStates<TicketState>(results.Select(t => t.Result.Id), null, PersonPrincipal.CurrentPersonLocaleOrDefault, cancellationToken);
                    results = results.Select(t =>
                    {
                        // FirstOrDefault by StateId makes repeated rows harmless; a ticket whose
                        // state is not found keeps its State unchanged.
                        var state = states.FirstOrDefault(s => s.Id == t.Result.StateId);
                        if (state != null) { t.Result.State = state; }
                        return t;
                    });
                }
                return results;
            }
        }

        /// <summary>
        /// Sends one batch: SQL from SqlQueryHelper that creates and fills #ticketIds, which the
        /// select joins on its id column, followed by a select whose extra join or condition
        /// depends on the person's object rights.
        /// </summary>
        private async Task<IEnumerable<TicketNode>> GetTicketObjects(IEnumerable<int> ticketIds)
        {
            using (var scope = dbContext.GetScope())
            {
                // The three flags are evaluated in C# and pick fixed SQL fragments, so the rights
                // decision is made before the query is sent; with node rights disabled and no
                // administrator role, the 0=1 condition returns no rows.
                var showObjects = this.objectService.AreNodeRightsEnabled();
                var isInObjectManagersUser = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.ObjectManager, true);
                var isObjectAdministrator = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.ObjectAdministrator, true);

                // if the user is an admin or manager, show all linked objects
                var query = SqlQueryHelper.CreateAndFillTempTable("ticketIds", ticketIds) +
                        $@"select NodeId, t.id as TicketId from TicketNode tn
                        join #ticketIds t on tn.TicketId = t.id
                        " + (showObjects ? 
                            isInObjectManagersUser ? "" // user is object manager, show everything
                                        : $@"join vPersonNodeRight_Read r on tn.NodeId = r.liNodeId and r.liPersonId = @personId"
                            // node rights disabled, only administrators see the objects
                            : isObjectAdministrator ? "" : "where 0=1; DROP TABLE #ticketIds");
                
                // personId is bound in every case, but only the read-rights join refers to it.
                return await scope.Connection.QueryAsync<TicketNode>(query,new 
                {
                    personId = PersonPrincipal.CurrentPersonId
                }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Attaches service and requester as Dapper mapped them, reads Total from the dynamic part
        /// by key, and wraps the custom columns with the person's time zone and the column name
        /// liHdTicketId.
        /// </summary>
        private QueryResult<Ticket> MapResults(Ticket ticket, dynamic totalsDynamic, dynamic customItemsDynamic, Service service, UserBase requester, TimeZoneInfo currentPersonTimezone)
        {
            var customItems = (IEnumerable<KeyValuePair<string, dynamic>>)customItemsDynamic;
            var totals = (IEnumerable<KeyValuePair<string, object>>)totalsDynamic;

            ticket.Service = service;
            ticket.Requester = requester;
            // With Count off the query selects NULL as Total, and a missing key gives a default
            // pair with a null Value, so both leave Total null; with Count on, COUNT(*) returns an
            // int that the as int? cast keeps.
            var total = totals.Where(t => t.Key == "Total").FirstOrDefault().Value as int?;
            ticket.CustomItems = new CustomItemWrapper(customItems, currentPersonTimezone, new List<string>() { "liHdTicketId" });

            return new QueryResult<Ticket>() { Result = ticket, Total = total };
        }

        /// <summary>
        /// Builds the batch in two stages. The CTE TicketIds picks the page of ids from inner rows
        /// that already carry the output column names, so SqlFilter.Sql and OrderBy refer to those
        /// names; there priority, impact and urgency are PriorityImpactUrgencyFields enum names
        /// chosen by nOrder, e.g. priority nOrder 4 gives the High name. The final select joins
        /// each id back to its ticket and returns the raw nOrder numbers for these three, ordered
        /// by customRowOrder, with Separator columns between the parts Dapper maps.
        /// </summary>
        private string BuildQuery(IQueryParams queryParams)
        {
            // Each flag is set only when the filter has a parameter of that name; it adds a column
            // and the join it needs to the inner rows so the filter SQL can test it. These columns
            // are not in the mapped output. coRequesterId is non-null only when the person bound
            // to @coRequesterId takes part in the ticket through TicketRequestParticipant.
            var includeRequester = queryParams?.SqlFilter?.Params?.ContainsKey("@coRequesterId") ?? false;
            // toApprove is 1 when vApprovalAuthority has a row for this ticket and the current
            // person; the join is tried only for tickets with an ApprovalId.
            var includeToApprove = queryParams?.SqlFilter?.Params?.ContainsKey("@toApprove") ?? false;
            // toSolve is 1 for a ticket neither removed nor resolved when the person is an
            // operator (r.Operator = 1) and no solver is set, is the solver, or belongs to the
            // solver team role while the solver is empty or is the person.
            var includeToSolve = queryParams?.SqlFilter?.Params?.ContainsKey("@toSolve") ?? false;
            // subscribed is 1 when Subscriber has a row for this ticket and the current person.
            var includeSubscribed = queryParams?.SqlFilter?.Params?.ContainsKey("@subscribed") ?? false;

            // Paging example: Skip 20 and Top 10 skip 20 filtered rows and fetch rows 21 to 31,
            // one more than Top. COUNT(*) OVER() is evaluated before OFFSET, so Total counts every
            // filtered row. ROW_NUMBER over the same OrderBy numbers the fetched rows so the final
            // join can restore their order. CurrentTargetRemainingHours adds to the stored
            // interval sum either the time until ActualOpeningHoursEnd, or NextOpeningHoursStart
            // minus now once now is past it, else 0; the datetime difference cast to float is in
            // days, so 0.5 becomes 12 hours.
            return $@"
            {SearchQueryPart(queryParams)}
            WITH TicketIds AS 
            (
            SELECT Id, Total, ROW_NUMBER() OVER(ORDER BY {queryParams.OrderBy}) customRowOrder FROM 
	            (
	            SELECT *, {(queryParams.Count ? "COUNT(*) OVER()" : "NULL")} as Total FROM
                   (
		            SELECT iHdTicketId as Id, sHdTicketMessageTag + ' ' + sHdTicket as Name, sHdTicket as NameShort, customItems.*, liHdTicketUserPersonId as RequesterId, sHdTicketUser as RequesterName, RequestedForPersonId as RequestedForId, requestedFor.sPerson as RequestedForName,
		            liHdTicketSolverPersonId as SolverId, solver.sPerson as SolverName, t.SolverGroupRoleId as SolverTeamId, solverTeam.sRole as SolverTeamName, liHdTicketHdSectionId as ServiceId, service.LocalizedSection as ServiceName,
		            process.LocalizedType as ProcessName, liHdTicketSlaId as SlaId, sla.LocalizedSla as SlaName, TicketStateId as StateId, state.LocalizedState as StateName, dHdTicket as CreatedDate, dHdTicketResolved as ResolvedDate,
		            ClosedDate, liHdTicketStartingActId as InitialActId, dHdTicketRemoved as RemovedDate,
					CASE WHEN priorityValue.nOrder = 1 THEN '{PriorityImpactUrgencyFields.PriorityEnum.Planning}' WHEN priorityValue.nOrder = 2 THEN '{PriorityImpactUrgencyFields.PriorityEnum.Low}' WHEN priorityValue.nOrder = 3 THEN '{PriorityImpactUrgencyFields.PriorityEnum.Medium}' WHEN priorityValue.nOrder = 4 THEN '{PriorityImpactUrgencyFields.PriorityEnum.High}' WHEN priorityValue.nOrder = 5 THEN '{PriorityImpactUrgencyFields.PriorityEnum.Critical}' END as [priority],
					CASE WHEN impactValue.nOrder = 1 THEN '{PriorityImpactUrgencyFields.ImpactEnum.Low}' WHEN impactValue.nOrder = 2 THEN '{PriorityImpactUrgencyFields.ImpactEnum.Medium}' WHEN impactValue.nOrder = 3 THEN '{PriorityImpactUrgencyFields.ImpactEnum.High}'  END as impact,
					CASE WHEN urgencyValue.nOrder = 1 THEN '{PriorityImpactUrgencyFields.UrgencyEnum.Low}' WHEN urgencyValue.nOrder = 2 THEN '{PriorityImpactUrgencyFields.UrgencyEnum.Medium}' WHEN urgencyValue.nOrder = 3 THEN '{PriorityImpactUrgencyFields.UrgencyEnum.High}'  END as urgency,
                    CASE WHEN t.ApprovalId IS NULL THEN 0 ELSE 1 END AS inApproval, dHdTicketDeadline as dueDate, sHdTicketDeviceCode as deviceNumber, org.sAccount as relatedOrganization, InternalTarget as internalTarget, InternalTargetDeadline as internalTargetDate{(includeRequester ? ", TRP.PersonId as coRequesterId" : string.Empty)},
                    CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN t.InternalTarget ELSE NextActionValue.String END as CurrentTarget,
		            CASE WHEN vHdTicket.IsNextActionInternalTarget = 0 AND NextActionValue.String IS NULL THEN NULL
			            WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN t.InternalTargetDeadline ELSE CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
			            WHEN vHdTicket.SlaPause = 1 AND (sla.nSlaReactionHours IS NULL OR t.FirstReactionActId IS NOT NULL) THEN t.ShiftedDeadline
			            WHEN vHdTicket.SlaPause = 1 AND (sla.nSlaReactionHours IS NOT NULL OR t.FirstReactionActId IS NULL) THEN t.ShiftedFirstReactionDeadline
			            ELSE t.NextActionDeadline END END AS CurrentTargetDate,
		            t.SumOfAllOpeningHoursIntervalsToCurrentTarget +
		            CASE WHEN vHdTicket.IsNextActionInternalTarget = 1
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
		            END as CurrentTargetRemainingHours,
                    IsSlaPaused,
                    TTT.Color TagColor,
                    TTTL.Name TagName,
                    CASE WHEN TALE.Param1 IS NULL THEN TATL.MsgTemplateNoParams ELSE REPLACE(TATL.MsgTemplateParam1, '$1', TALE.Param1) END as Warning,
                    TASL.TicketAlertSeverity WarningSeverity,
                    LastActionDate LastActivityDate
                    {(includeToSolve ? @",case when t.dHdTicketRemoved is null and t.dHdTicketResolved is null and ((r.Operator = 1 and t.liHdTicketSolverPersonId is null) or (t.liHdTicketSolverPersonId=@personId) or (t.SolverGroupRoleId is not null and exists(select top 1 1 from tRolePerson where liRolePersonPersonId = @personId and liRolePersonRoleId = t.SolverGroupRoleId) and (t.liHdTicketSolverPersonId is null or t.liHdTicketSolverPersonId=@personId))) then 1 else 0 end toSolve" : string.Empty)}
                    {(includeToApprove ? ",CASE WHEN AA.liApprovalAuthorityPersonId IS NULL THEN 0 ELSE 1 END toApprove" : string.Empty)}
                    {(includeSubscribed ? ",CASE WHEN SBSCRBR.PersonId IS NULL THEN 0 ELSE 1 END subscribed" : string.Empty)}
		            {(string.IsNullOrEmpty(queryParams.Search) ? "FROM tHdTicket t" : "FROM #foundTickets JOIN tHdTicket t on t.iHdTicketId = #foundTickets.TicketId")}
                    JOIN vHdTicketPersonRead r on t.iHdTicketId = r.liHdTicketId and liPersonId = @personId
		            JOIN tHdTicketCust customItems on t.iHdTicketId = customItems.liHdTicketId 
		            JOIN tPerson requestedFor on requestedFor.iPersonId = t.RequestedForPersonId
		            JOIN vHdSectionLoc service on t.liHdTicketHdSectionId = service.iHdSectionId and service.iHdSectionLocaleId = @localeId
		            JOIN vTicketTypeLoc process on service.TicketTypeId = process.id and process.TicketTypeLocaleId = @localeId
		            JOIN vSlaLoc sla on sla.iSlaId = liHdTicketSlaId and sla.SlaLocaleId = @localeId
		            JOIN vTicketStateLoc state on state.id = TicketStateId and state.TicketStateLocaleId = @localeId
                    JOIN vHdTicket on t.iHdTicketId=vHdTicket.liHdTicketId
                    LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId=@localeId
		            LEFT JOIN tOpeningHours ON sla.liOpeningHoursId = tOpeningHours.iOpeningHoursId
                    LEFT JOIN tColumnValue priorityValue on t.Priority = priorityValue.iColumnValueId
					LEFT JOIN tColumnValue impactValue on t.Impact = impactValue.iColumnValueId
					LEFT JOIN tColumnValue urgencyValue on t.Urgency = urgencyValue.iColumnValueId
		            LEFT JOIN tPerson solver on solver.iPersonId = liHdTicketSolverPersonId
		            LEFT JOIN tRole solverTeam on t.SolverGroupRoleId = solverTeam.iRoleId
                    LEFT JOIN tAccount org on t.RelatedAccountId=org.iAccountId
		            LEFT JOIN TicketTag TAG ON TAG.TicketId = t.iHdTicketId and TAG.PersonId = @personId
		            LEFT JOIN TicketTagType TTT ON TTT.id = TAG.TicketTagTypeId
		            LEFT JOIN TicketTagTypeLoc TTTL ON TTTL.TicketTagTypeId = TTT.id and TTTL.LocaleId = @localeId
                    LEFT JOIN TicketAlert TALE ON TALE.id = t.TopTicketAlertId
                    LEFT JOIN TicketAlertTypeLoc TATL ON TATL.TicketAlertTypeId = TALE.TicketAlertTypeId AND TATL.LocaleId=@localeId
                    LEFT JOIN TicketAlertSeverityLoc TASL ON TASL.TicketAlertSeverityId = TALE.SeverityId AND TASL.LocaleId=@localeId
                    {(includeRequester ? "LEFT JOIN TicketRequestParticipant TRP on TRP.TicketId = t.iHdTicketId and TRP.PersonId = @coRequesterId" : string.Empty)}
                    {(includeToApprove ? "LEFT JOIN vApprovalAuthority AA ON NOT t.ApprovalId IS NULL AND AA.liApprovalAuthorityHdTicketId=t.iHdTicketId AND AA.liApprovalAuthorityPersonId=@personId" : string.Empty)}
		            {(includeSubscribed ? "LEFT JOIN Subscriber AS SBSCRBR ON SBSCRBR.TicketId = t.iHdTicketId AND SBSCRBR.PersonId = @personId" : string.Empty)}
                    ) AllRows WHERE {queryParams.SqlFilter?.Sql ?? "1=1"} 
	            ) AllRowsFiltered
	            ORDER BY {queryParams.OrderBy} OFFSET {queryParams.Skip} ROWS FETCH NEXT {queryParams.Top + 1} ROWS ONLY
            )
            SELECT iHdTicketId as Id, sHdTicketMessageTag + ' ' + sHdTicket as Name, sHdTicket as NameShort, sHdTicketMessageTag AS MessageTag, liHdTicketUserPersonId as RequesterId, sHdTicketUser as RequesterName, RequestedForPersonId as RequestedForId, requestedFor.sPerson as RequestedForName,
            liHdTicketSolverPersonId as SolverId, solver.sPerson as SolverName, t.SolverGroupRoleId as SolverTeamId, solverTeam.sRole as SolverTeamName, liHdTicketHdSectionId as ServiceId, service.LocalizedSection as ServiceName,
            process.LocalizedType as ProcessName, liHdTicketSlaId as SlaId, sla.LocalizedSla as SlaName, TicketStateId as StateId, state.LocalizedState as StateName, dHdTicket as CreatedDate, dHdTicketResolved as ResolvedDate,
            ClosedDate, liHdTicketStartingActId as InitialActId, dHdTicketRemoved as RemovedDate, priorityValue.nOrder [priority], impactValue.nOrder impact, urgencyValue.nOrder urgency,
            CASE WHEN t.ApprovalId IS NULL THEN 0 ELSE 1 END AS inApproval, dHdTicketDeadline as dueDate, sHdTicketDeviceCode as deviceNumber, org.sAccount as relatedOrganization, InternalTarget as internalTarget, InternalTargetDeadline as internalTargetDate,
            CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN t.InternalTarget ELSE NextActionValue.String END as CurrentTarget,
		    CASE WHEN vHdTicket.IsNextActionInternalTarget = 0 AND NextActionValue.String IS NULL THEN NULL
			    WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN t.InternalTargetDeadline ELSE CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
			    WHEN vHdTicket.SlaPause = 1 AND (sla.nSlaReactionHours IS NULL OR t.FirstReactionActId IS NOT NULL) THEN t.ShiftedDeadline
			    WHEN vHdTicket.SlaPause = 1 AND (sla.nSlaReactionHours IS NOT NULL OR t.FirstReactionActId IS NULL) THEN t.ShiftedFirstReactionDeadline
			    ELSE t.NextActionDeadline END END AS CurrentTargetDate,
		    t.SumOfAllOpeningHoursIntervalsToCurrentTarget +
		    CASE WHEN vHdTicket.IsNextActionInternalTarget = 1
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
		    END as CurrentTargetRemainingHours,
            IsSlaPaused,
            TTT.Color TagColor,
            TTTL.Name TagName,
            CASE WHEN TALE.Param1 IS NULL THEN TATL.MsgTemplateNoParams ELSE REPLACE(TATL.MsgTemplateParam1, '$1', TALE.Param1) END as Warning,
            TASL.TicketAlertSeverity WarningSeverity,
            LastActionDate LastActivityDate,
            0 as Separator, Total, 
            0 as Separator, customItems.*,
            0 as Separator, {(queryParams.Expand?.Contains("service") ?? false ? 
                        @"service.iHdSectionId as Id, service.LocalizedSection as Name, service.LocalizedSectionShort as NameShort, service.LocalizedSectionDesc as Description, service.bHdSectionFolder IsFolder, service.sHdSectionEmail Email, service.sHdSectionPhone Phone, service.ShowInServiceCatalog IsShownInServiceCatalogue, service.HomePage IsHomePageLinksFolder, service.TargetHdSectionId TargetServiceId, service.Keywords, service.liHdSectionParentHdSectionId ParentServiceId, service.LibraryIconId as IconId, service.TileColor, service.nHdSectionOrder [Order], service.sHdSectionNewHdTicketUrl CustomFormUrl,  "
                        : "")}
            0 as Separator {(queryParams.Expand?.Contains("requester") ?? false ? 
                        @", liHdTicketUserPersonId as Id, sHdTicketUser as Name, sHdTicketUserDepartment as Department, sHdTicketUserEmail as Email, UserEmail2 as Email2, sHdTicketUserMobile as MobilePhone, sHdTicketUserOffice as Office, mHdTicketUserContact as OtherContacts, UserPhone2 as Phone2, sHdTicketUserPhone as Phone, sHdTicketUserWorkPosition as WorkPosition, sHdTicketUserCompany as Organization" 
                        : "")}
            FROM 
	            TicketIds
	            JOIN tHdTicket t on TicketIds.Id = t.iHdTicketId 
	            JOIN tHdTicketCust customItems on t.iHdTicketId = customItems.liHdTicketId 
	            JOIN tPerson requestedFor on requestedFor.iPersonId = t.RequestedForPersonId
	            JOIN vHdSectionLoc service on t.liHdTicketHdSectionId = service.iHdSectionId and service.iHdSectionLocaleId = @localeId
	            JOIN vTicketTypeLoc process on service.TicketTypeId = process.id and process.TicketTypeLocaleId = @localeId
	            JOIN vSlaLoc sla on sla.iSlaId = liHdTicketSlaId and sla.SlaLocaleId = @localeId
	            JOIN vTicketStateLoc state on state.id = TicketStateId and state.TicketStateLocaleId = @localeId
                JOIN vHdTicket on t.iHdTicketId=vHdTicket.liHdTicketId
                LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId=@localeId
		        LEFT JOIN tOpeningHours ON sla.liOpeningHoursId = tOpeningHours.iOpeningHoursId
				LEFT JOIN tColumnValue priorityValue on t.Priority = priorityValue.iColumnValueId
				LEFT JOIN tColumnValue impactValue on t.Impact = impactValue.iColumnValueId
				LEFT JOIN tColumnValue urgencyValue on t.Urgency = urgencyValue.iColumnValueId
	            LEFT JOIN tPerson solver on solver.iPersonId = liHdTicketSolverPersonId
	            LEFT JOIN tRole solverTeam on t.SolverGroupRoleId = solverTeam.iRoleId
                LEFT JOIN tAccount org on t.RelatedAccountId=org.iAccountId
		        LEFT JOIN TicketTag TAG ON TAG.TicketId = t.iHdTicketId and TAG.PersonId = @personId
		        LEFT JOIN TicketTagType TTT ON TTT.id = TAG.TicketTagTypeId
		        LEFT JOIN TicketTagTypeLoc TTTL ON TTTL.TicketTagTypeId = TTT.id and TTTL.LocaleId = @localeId
                LEFT JOIN TicketAlert TALE ON TALE.id = t.TopTicketAlertId
                LEFT JOIN TicketAlertTypeLoc TATL ON TATL.TicketAlertTypeId = TALE.TicketAlertTypeId AND TATL.LocaleId=@localeId
                LEFT JOIN TicketAlertSeverityLoc TASL ON TASL.TicketAlertSeverityId = TALE.SeverityId AND TASL.LocaleId=@localeId
            ORDER BY customRowOrder;
            {SearchQueryPartDropTable(queryParams)}
            ";
        }

        private string SearchQueryPart(IQueryParams queryParams)
        {
            if (String.IsNullOrEmpty(queryParams.Search))
                return String.Empty;
            return @"CREATE TABLE #foundTickets (
	                [TicketId] [int] NOT NULL,
	                [TicketName] [nvarchar](1280) NULL,
	                [TicketRequester] [nvarchar](255) NULL,
	                [TicketRequesterPortraitHash] [varchar](40) NULL,
	                [TicketSolver] [nvarchar](255) NULL,
	                [TicketSection] [nvarchar](1024) NULL,
	                [TicketApproving] [int] NOT NULL,
	                [TicketCustomWorkflow] [int] NOT NULL,
	                [TicketUserId] [int] NOT NULL,
	                [TicketState] [nvarchar](64) NULL,
	                [TileType] [int] NULL,
	                [ImgId] [int] NULL,
	                [BackgroundColor] [int] NULL,
	                [SolverAccount] [nvarchar](255) NULL,
	                [RequesterAccount] [nvarchar](255) NULL
                );
                INSERT #foundTickets EXECUTE spTicketSearch @search, @personId, 100000, null;
                ";
        }

        /// <summary>
        /// Uses the same condition as SearchQueryPart, so the temp table created at the start of
        /// the batch is dropped at its end.
        /// </summary>
        private string SearchQueryPartDropTable(IQueryParams queryParams)
        {
            if(String.IsNullOrEmpty(queryParams.Search))
                return String.Empty;

            return @"DROP TABLE #foundTickets;";
        }

        /// <summary>
        /// Loads co-requesters of the given tickets from TicketRequestParticipant in one batch that
        /// fills, reads and drops #ticketIds. splitOn Id maps the leading TicketId column to the
        /// int and the columns from Id onward to UserBase.
        /// </summary>
        private async Task<IDictionary<int, IEnumerable<UserBase>>> GetCoRequestersForTickets(IEnumerable<int> ticketIds)
        {
            var query = SqlQueryHelper.CreateAndFillTempTable("ticketIds", ticketIds) + @"
                    SELECT TicketId, iPersonId as Id, sPerson as Name, sPersonDepartment as Department, sPersonEmail as Email, p.Email2, sPersonMobile as MobilePhone, sPersonOffice as Office, mPersonContact as OtherContacts, p.Phone2, sPersonPhone as Phone, sPersonWorkPosition as WorkPosition, a.sAccount as Organization FROM #ticketIds ids
                    JOIN TicketRequestParticipant trp ON ids.id = trp.TicketId
                    JOIN tPerson p ON p.iPersonId = trp.PersonId
                    LEFT JOIN tAccount a on p.liAccountId = a.iAccountId;

                    DROP TABLE #ticketIds
                ";

            using(var scope = dbContext.GetScope())
            {
                var results = await scope.Connection.QueryAsync<int, UserBase, (int, UserBase)>(
                    query,
                    (t, u) => MapCoRequesters(t, u),
                    transaction: scope.Transaction,
                    splitOn: "Id");

                // Adds an entry for each requested id, including tickets without co-requesters;
                // Add throws if ticketIds repeats an id. Each entry is a deferred Where over the
                // buffered rows.
                var coRequestersForTicket = new Dictionary<int, IEnumerable<UserBase>>();
                foreach(var ticketId in ticketIds)
                    coRequestersForTicket.Add(ticketId, results.Where(r => r.Item1 == ticketId).Select(r => r.Item2));
                
                return coRequestersForTicket;
            }
        }

        private (int, UserBase) MapCoRequesters(int arg1, UserBase arg2)
        {
            return (arg1, arg2);
        }

        /// <summary>
        /// Returns up to top ticket ids the person displayed most recently, newest first; rows
        /// without LastDisplayed are skipped.
        /// </summary>
        public async Task<IEnumerable<int>> GetLastSeenTickets(int personId, int top)
        {
            using (var scope = dbContext.GetScope())
            {
                return await scope.Connection.QueryAsync<int>(@"select top (@top) TicketId from PersonTicketDisplay ptd where LastDisplayed is not null and ptd.PersonId=@personId order by ptd.LastDisplayed desc",
                    new{personId, top}, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Returns up to top ticket ids whose non-removed acts from the last month, measured from
        /// the current UTC time, were sent to or from senderPersonId, or hold senderEmail as a
        /// whole address in From, To or Cc. Tickets must be readable by the current person, not
        /// removed and have a message tag. The newest communication comes first, with ties broken
        /// by the higher id.
        /// </summary>
        public async Task<IEnumerable<int>> GetRecentCommunication(string senderEmail, int top, int senderPersonId, CancellationToken cancellationToken)
        {
            var query = @"
                SELECT TOP (@top) T.iHdTicketId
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
                    JOIN vHdTicketPersonRead rights on rights.liHdTicketId=T.iHdTicketId and rights.liPersonId=@curPersonId
                WHERE
	                T.dHdTicketRemoved IS NULL AND
	                T.sHdTicketMessageTag IS NOT NULL
                ORDER BY
	                LastReaction DESC,
	                T.iHdTicketId DESC";

            using(var scope = dbContext.GetScope())
            {
                // curPersonId binds the current person for the rights join, apart from
                // senderPersonId, the person the communication is about.
                return await scope.Connection.QueryAsync<int>(new CommandDefinition(query, new {senderEmail, top, senderPersonId, curPersonId = PersonPrincipal.CurrentPersonId}, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Loads states with their TicketStateCust custom columns in two modes: with ticketId set,
        /// the states that ftTicketStateListIncResolved returns for that ticket; otherwise the
        /// states of the tickets in ticketIds, one row per matching ticket. Both modes sort by the
        /// state's Order, and T lets the same code produce TicketState or NextTicketState.
        /// </summary>
        private async Task<IEnumerable<T>> GetTicketStates<T>(IEnumerable<int> ticketIds, int? ticketId, int localeId, CancellationToken cancellationToken) where T : TicketState
        {
            // A comment flag is 1 when the localized template contains the literal placeholder,
            // e.g. '[$CommentForRequester$]'; escape '\' makes '\[' a plain bracket instead of a
            // LIKE character class. The approver flag also needs an approval state with automatic
            // start.
            var query = $@"SELECT TS.id as Id, TS.[Order], TS.TicketStateBehaviorId as Behavior, TState.LocalizedState as Name, 
                    case when notification.SendNotificationForRequester = 1 and notification.LocalizedNotificationForRequesterTemplate like N'%\[$CommentForRequester$\]%' escape '\'  then 1 else 0 end as IsCommentForRequestersRequired,
                    case when TState.IsApprovalState = 1 and TState.ApprovalAutoStart = 1 and notification.LocalizedMessageForApproverTemplate like N'%\[$CommentForApprover$\]%' escape '\' then 1 else 0 end as IsCommentForApproversRequired,
		            0 as Separator,
                    customItems.*
                    {(ticketId != null ? $"FROM ftTicketStateListIncResolved(@ticketId) TS" : "FROM TicketState TS left join tHdTicket T on TS.id = T.TicketStateId ")}
                    JOIN TicketStateCust customItems on TS.id = customItems.TicketStateId 
                    LEFT JOIN vTicketStateLoc TState ON TState.id = TS.id AND TState.TicketStateLocaleId = @localeId
                    LEFT JOIN vTicketStateLoc notification on TS.id=notification.id and notification.TicketStateLocaleId=@localeId 
                    {(ticketId != null ? String.Empty : "where T.iHdTicketId in @ticketIds")}
                    ORDER BY TS.[Order] ASC ";

            using(var scope = dbContext.GetScope())
            {
                // Dapper expands ticketIds into an IN list for the second mode; in ticketId mode
                // the generated SQL has no IN clause.
                var command = new CommandDefinition(query,
                    new { ticketIds, ticketId, localeId = PersonPrincipal.CurrentPersonLocaleOrDefault},
                    commandFlags: CommandFlags.Buffered, transaction: scope.Transaction, cancellationToken: cancellationToken);
                var tz = PersonPrincipal.CurrentPersonTimezone;

                // Splitting at Separator maps the state columns to T and passes the rest, starting
                // with Separator, as the dynamic custom-item row.
                var results = await scope.Connection.QueryAsync<T, dynamic, T>(command,
                    (state, customItemsDynamic) => MapResults(state, customItemsDynamic, tz), splitOn: "Separator");

                // Named as for tickets, but from the columns of TicketStateCust; unmatched keys
                // get a null name, and the projection is deferred like the ticket one.
                var allColumns = columnRepository.GetAll(PersonPrincipal.CurrentPersonLocaleOrDefault, "TicketStateCust");

                results = results.Select(s =>
                {
                    s.CustomItems.CustomItems = s.CustomItems.CustomItems
                        .Select(i => { ((CustomItem)i.Value).Name = allColumns.FirstOrDefault(c => c.sColumn == i.Key)?.LocalizedTitle; return i; })
                        .ToDictionary(i => i.Key, i => i.Value);
                    return s;
                });
                return results;
            }
        }

        /// <summary>
        /// Returns the ticket's next states, each with its required columns; the Select is
        /// deferred, so GetRequiredColumnsForState runs one query per state every time the result
        /// is enumerated.
        /// </summary>
        public async Task<IEnumerable<NextTicketState>> GetNextStatesForTicket(int ticketId, int localeId, CancellationToken cancellationToken)
        {
            var states = await GetTicketStates<NextTicketState>(null, ticketId, localeId, cancellationToken);
            return states.Select(s => { return GetRequiredColumnsForState(s); });
        }

        /// <summary>
        /// Same wrapping as the ticket mapper, but with the key column name TicketStateId.
        /// </summary>
        private T MapResults<T>(T state, dynamic customItemsDynamic, TimeZoneInfo currentPersonTimezone) where T : TicketState
        {
            var customItems = (IEnumerable<KeyValuePair<string, dynamic>>)customItemsDynamic;

            state.CustomItems = new CustomItemWrapper(customItems, currentPersonTimezone, new List<string>() { "TicketStateId" });

            return state;
        }

        /// <summary>
        /// Stores on the state the columns that must be filled for it, localized to the current
        /// person's locale, and returns the same object. The synchronous Query opens its own scope
        /// per state.
        /// </summary>
        private NextTicketState GetRequiredColumnsForState(NextTicketState state)
        {
            using(var scope = dbContext.GetScope())
            {
                var query = @"
                    select c.iColumnId as Id, c.sColumn as DbName, c.sTable as DbTable, LocalizedDescription as Description, bUseColumnValue as HasValueList, MaxLength, LocalizedTitle as Name, Type 
                    from TicketStateRequiredColumn rc join vColumnLoc c on rc.ColumnId=c.iColumnId 
                    where rc.TicketStateId=@stateId and c.ColumnLocaleId=@localeId";

                var reqColumns = scope.Connection.Query<Column>(query, new{stateId=state.Id, localeId=PersonPrincipal.CurrentPersonLocaleOrDefault}, transaction: scope.Transaction, commandType: System.Data.CommandType.Text);
                state.RequiredColumns = reqColumns.ToList();
            }
            return state;
        }

        /// <summary>
        /// Finds the ticket having a non-removed act whose message id is given bare or in angle
        /// brackets, dated strictly within one day either side of dateTimeCreated; the newest act
        /// wins, then the higher act id. Example: 'abc@host' created at noon matches an act with
        /// '&lt;abc@host&gt;' from after noon the day before until noon the day after. With no
        /// match ExecuteScalarAsync&lt;int&gt; yields 0.
        /// </summary>
        public async Task<int> GetIdFromInternetMessageId(string internetMessageId, DateTime dateTimeCreated, CancellationToken cancellationToken)
        {
            using(var scope = dbContext.GetScope())
            {
                return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
                    SELECT TOP 1 iHdTicketId from tHdTicket T
                    LEFT JOIN tAct A ON T.iHdTicketId = A.liActHdTicketId
                    WHERE 
                        T.dHdTicketRemoved is null and A.dActRemoved is null
                        and (A.sActMessageId = @internetMessageId or A.sActMessageId = '<'+@internetMessageId+'>') 
                    	and A.dAct > DATEADD(day, -1, @dateTimeCreated) and A.dAct < DATEADD(day, 1, @dateTimeCreated)
                    ORDER BY A.dAct desc, A.iActId desc
                ", new{internetMessageId,dateTimeCreated}, transaction: scope.Transaction, commandType: System.Data.CommandType.Text, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Returns true when the ticket has a non-removed act with the message id, bare or in angle
        /// brackets; SELECT TOP 1 1 yields at most one row, and no row gives false.
        /// </summary>
        public async Task<bool> CheckForMessageInTicket(int ticketId, string internetMessageId, CancellationToken cancellationToken)
        {
            using(var scope = dbContext.GetScope())
            {
                var query = @"
                    SELECT TOP 1 1 from tHdTicket T
                    LEFT JOIN tAct A ON T.iHdTicketId = A.liActHdTicketId
                    WHERE 
                        T.iHdTicketId = @ticketId and A.dActRemoved is null
                        and (sActMessageId = @internetMessageId or sActMessageId = '<'+@internetMessageId+'>')
                ";
                
                return await scope.Connection.ExecuteScalarAsync<bool>(new CommandDefinition(query, new{ticketId, internetMessageId}, transaction: scope.Transaction, commandType: System.Data.CommandType.Text, cancellationToken: cancellationToken));
            }
        }
    }
}
