/*
 * Reads help-desk ticket data with Dapper, through stored procedures or inline SQL. Every method
 * takes its connection and current transaction from ConnectionScope.Get and disposes the returned
 * scope when the method finishes, after the awaited query for the async ones. The repository keeps
 * no state of its own. GetSuggestionsAsync is the only method that builds SQL text at run time: it
 * assembles a WHERE clause from the search text, similar ticket IDs and a caller's condition, with
 * GetSearchCondition choosing between a full-text condition and a LIKE match.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Detail;
using Mimerex.API.Utils;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Ticket;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.SD.Implementation
{
	/// <summary>
	/// Třída reprezentující úložiště pro práci s tickety.
	/// </summary>
	public class TicketRepository : ITicketRepository
	{
		#region Public Methods

		/// <summary>
		/// Vrátí komunikaci tiketu.
		/// </summary>
		/// <param name="id">ID tiketu.</param>
		/// <param name="actId">ID aktivity.</param>
		/// <param name="includeRemoved">Příznak odstraněného komunikační aktivity.</param>
		/// <param name="start">Počátek.</param>
		/// <param name="person">Osoba.</param>
		/// <returns>Komunikace tiketu.</returns>
		public IEnumerable<dynamic> GetLog(int id, int? actId, bool includeRemoved, int start, DetailTabMode tabMode, tPerson person, string ftsConditions = null, string query = null, int? top = null)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// Rows come back as dynamic objects shaped by the procedure's result set, and the
			// command timeout is raised to 60 seconds. The person supplies both the display person
			// ID and the locale.
			return scopeInfo.Connection.Query("spRequestCommunication",
				new { id, includeRemoved, displayPersonId = person.iPersonId, start, actId, tabMode, localeId = person.LocaleId(), ftsConditions, query, top },
				scopeInfo.Transaction, commandTimeout: 60, commandType: CommandType.StoredProcedure);
		}

		public TicketUnreadInfo GetLastUnreadActPosition(int ticketId, int personId, DetailTabMode tabMode, int localeId)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// Returns null when the procedure yields no row.
			return scopeInfo.Connection.QueryFirstOrDefault<TicketUnreadInfo>("spGetUnreadActPosition",
				new { ticketId, personId, tabMode, localeId },
				scopeInfo.Transaction, commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// Vrátí počet tiketů vázaných na SLA smlouvu.
		/// </summary>
		/// <param name="slaId">ID SLA smlouvy.</param>
		/// <returns>Počet tiketů.</returns>
		public int GetCountWithSla(int slaId)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// count over a column that the WHERE clause already forces to equal @slaId counts
			// every matching row, and count always yields one row, so the result is 0 rather than
			// a missing value when nothing matches.
			return scopeInfo.Connection.QueryFirstOrDefault<int>(
				@"
            select count(liHdTicketSlaId) from tHdTicket where liHdTicketSlaId = @slaId",
				new { slaId },
				scopeInfo.Transaction);
		}

		/// <summary>
		/// Vrátí počet tiketů vázaných na HD sekci.
		/// </summary>
		/// <param name="sectionId">ID sekce.</param>
		/// <returns>Počet tiketů.</returns>
		public int GetCountInSection(int sectionId)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// Same counting pattern as GetCountWithSla, keyed on the section column.
			return scopeInfo.Connection.QueryFirstOrDefault<int>(
				@"
            select count(liHdTicketHdSectionId) from tHdTicket where liHdTicketHdSectionId = @sectionId",
				new { sectionId },
				scopeInfo.Transaction);
		}

		/// <summary>
		/// Vrátí počet tiketů vázaných na workflow.
		/// </summary>
		/// <param name="processId">ID workflow.</param>
		/// <returns>Počet tiketů.</returns>
		public int GetCountWithProcess(int processId)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// A ticket belongs to a workflow through its section, so the join keeps only tickets
			// whose section's TicketTypeId equals processId.
			return scopeInfo.Connection.QueryFirstOrDefault<int>(
				@"
            select count(t.liHdTicketHdSectionId) 
            from tHdTicket t
            join tHdSection s on s.iHdSectionId = t.liHdTicketHdSectionId and s.TicketTypeId = @processId",
				new { processId },
				scopeInfo.Transaction);
		}

		public TicketDetailsModel GetDetails(int id, tPerson person)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// Returns null when the procedure returns no row for this ticket and person.
			return scopeInfo.Connection.QueryFirstOrDefault<TicketDetailsModel>("Internal.spTicketInfo",
				new { ticketId = id, localeId = person.LocaleId(), personId = person.iPersonId },
				scopeInfo.Transaction, commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// Vrací potomky daného tiketu.
		/// </summary>
		/// <param name="parentTicketId">Id otevřeného tiketu.</param>
		/// <param name="localeId">Locale ID pro názvy sekcí.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>Čísla tiketů (ID, číslo zprávy, resolved atd.).</returns>
		public async Task<IEnumerable<ChildTicketModel>> GetChildTicketsAsync(int parentTicketId, int localeId, CancellationToken cancellationToken)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// Children are the end tickets of non-removed ParentChild relations that begin at the
			// parent. The left joins keep a child whose localized section name, solver or solver
			// group is missing, with those columns null.
			return await scopeInfo.Connection.QueryAsync<ChildTicketModel>(
				new CommandDefinition(
					"""
					select 
					    T.iHdTicketId TicketId,
					    T.sHdTicket TicketName,
					    T.dHdTicketResolved ResolvedDate,
					    T.liHdTicketSolverPersonId SolverId, 
					    T.SolverGroupRoleId SolverGroupId, 
					    T.dHdTicketDeadline DueDate,
					    SL.HdSection SectionName,
					    S.LibraryIconId SectionIconId,
					    S.TileColor TileColor,
					    S.TileType TileType,
					    P.sPerson SolverName,
					    P.PersonPortraitHash SolverPortraitHash,
					    R.sRole SolverGroupName
					from TicketRelation TR
					join tHdTicket T on TR.EndHdTicketId =  T.iHdTicketId
					join tHdSection S on T.liHdTicketHdSectionId = S.iHdSectionId
					left join HdSectionLoc SL on T.liHdTicketHdSectionId = SL.HdSectionId and SL.LocaleId = @localeId
					left join tPerson P on T.liHdTicketSolverPersonId = P.iPersonId
					left join tRole R on T.SolverGroupRoleId = R.iRoleId
					where TR.Removed is null and TR.BeginHdTicketId = @parentTicketId and TR.TicketRelationTypeId = @ticketRelationTypeId
					""",
					new { parentTicketId, localeId, ticketRelationTypeId = (int)TicketRelationTypeId.ParentChild },
					scopeInfo.Transaction,
					cancellationToken: cancellationToken)
			);
		}

		/// <summary>
		/// Pocet nedokončených approvals.
		/// </summary>
		/// <param name="ticketId">ID tiketu.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>Počet.</returns>
		public async Task<int> GetApprovalsCountAsync(int ticketId, CancellationToken cancellationToken)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// Counts approval items across every approval of the ticket whose
			// dHdTicketApprovalItem value is still null.
			return await scopeInfo.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(
				"""

				            select COUNT(*) from tHdTicketApprovalItem AI
				            JOIN tHdTicketApproval TA ON AI.liHdTicketApprovalItemHdTicketApprovalId = TA.iHdTicketApprovalId
				            WHERE TA.liHdTicketApprovalHdTicketId = @ticketId and AI.dHdTicketApprovalItem IS NULL
				""",
				new { ticketId }, scopeInfo.Transaction, cancellationToken: cancellationToken));
		}

		/// <summary>
		/// Nalezne Ticket na základě jeho ticketMessageTag.
		/// </summary>
		/// <param name="tag">RequestTag.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		public async Task<tHdTicket> GetByTagAsync(string tag, CancellationToken cancellationToken)
		{
			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// The first row matching the message tag is returned, or null when no ticket has that
			// tag.
			return await scopeInfo.Connection.QueryFirstOrDefaultAsync<tHdTicket>(new CommandDefinition(
				"SELECT * FROM tHdTicket WHERE sHdTicketMessageTag = @tag", new { tag }, scopeInfo.Transaction, cancellationToken: cancellationToken));
		}

		/// <summary>
		/// Results are limited to tickets the person can read and are not removed. With searchText
		/// "printer", similarTicketIds [5, 9] and full-text search off, the filter becomes
		/// "HDT.dHdTicketRemoved IS NULL AND ((HDT.FullTextSearch LIKE ...) OR HDT.iHdTicketId IN
		/// (5, 9))", followed by " AND (whereCondition)" when one is given.
		/// </summary>
		public async Task<IEnumerable<dynamic>> GetSuggestionsAsync(string searchText, IEnumerable<int> similarTicketIds, int personId, int localeId, bool ftsEnabled, string whereCondition, string orderBy, int? limit, CancellationToken cancellationToken)
		{
			// Text and ID matches go into one list so that they are combined with OR: a ticket
			// qualifies if either one matches.
			List<string> searchTextCondition = new List<string>();
			if (!string.IsNullOrEmpty(searchText))
				searchTextCondition.Add(GetSearchCondition(searchText, ftsEnabled));
			if (similarTicketIds != null && similarTicketIds.Any())
			{
				// The integer IDs are written directly into the SQL text. An empty or null
				// sequence adds no IN clause at all.
				searchTextCondition.Add("HDT.iHdTicketId IN (" + string.Join(", ", similarTicketIds) + ")");
			}

			// The removed-ticket filter always applies, so the joined WHERE clause is never empty.
			List<string> conditions = new List<string> { "HDT.dHdTicketRemoved IS NULL" };
			if (searchTextCondition.Count > 0)
				conditions.Add("(" + string.Join(" OR ", searchTextCondition) + ")");

			// The caller's condition is appended verbatim inside parentheses, so it must be a
			// valid SQL boolean expression over the aliases used below.
			if (!string.IsNullOrEmpty(whereCondition))
				conditions.Add("(" + whereCondition + ")");

			// Default order is newest ticket ID first. A supplied orderBy is placed verbatim after
			// ORDER BY.
			orderBy ??= "HDT.iHdTicketId DESC";
			// The table variable first collects the tickets readable by @personId together with
			// their OnlyRequester and Operator flags. The inner join then limits results to those
			// tickets. Its primary key requires the view to yield each ticket at most once per
			// person, or the insert fails.
			string queryString = $"""
				DECLARE @t TABLE (
				    id INT PRIMARY KEY,
				    OnlyRequester INT,
				    Operator INT
				)
				INSERT INTO @t (id, OnlyRequester, Operator)
				    SELECT liHdTicketId, OnlyRequester, Operator FROM vHdTicketPersonRead WHERE liPersonId = @personId

				SELECT TOP(@count)
				    HDT.iHdTicketId AS TicketId,
				    HDT.sHdTicket AS TicketName,
				    PR.sPerson AS TicketRequester,
				    PR.PersonPortraitHash as TicketRequesterPortraitHash,
				    PS.sPerson AS TicketSolver,
				    S.LocalizedSection AS TicketSection,
				    CASE WHEN HDT.ApprovalId IS NOT NULL THEN 1 ELSE 0 END AS TicketApproving,
				    CASE WHEN S.sHdSectionHdTicketCustomWorkflowUrl IS NOT NULL THEN 1 ELSE 0 END AS TicketCustomWorkflow,
				    HDT.liHdTicketUserPersonId TicketUserId, 
				    TS.LocalizedState TicketState,
				    S.TileType TileType,
				    S.LibraryIconId ImgId,
				    S.TileColor BackgroundColor,
				    ASo.sAccount SolverAccount, 
				    sHdTicketUserCompany RequesterAccount, 
				    HDT.sHdTicketMessageTag AS RequestTag,
				    r.OnlyRequester AS OnlyRequester,
				    r.Operator AS Operator
				FROM tHdTicket HDT
				inner join @t r on r.id = HDT.iHdTicketId
				    left join vHdSectionLoc S on HDT.liHdTicketHdSectionId = S.iHdSectionId and S.iHdSectionLocaleId  = @localeId 
				left join tPerson PR on HDT.liHdTicketUserPersonId = PR.iPersonId
				left join tPerson PS on HDT.liHdTicketSolverPersonId = PS.iPersonId
				left join tAccount ASo on PS.liAccountId = ASo.iAccountId
				left join vTicketStateLoc TS on HDT.TicketStateId = TS.id and TS.TicketStateLocaleId = @localeId
				WHERE {string.Join(" AND ", conditions)}
				ORDER BY {orderBy}
				""";

			using ScopeInfo scopeInfo = ConnectionScope.Get();
			// searchText is always bound as a parameter, even when the full-text branch or an
			// empty search makes no use of it. A null limit means 50 rows.
			return await scopeInfo.Connection.QueryAsync(new CommandDefinition(queryString, new { personId, localeId, searchText, count = limit ?? 50 }, scopeInfo.Transaction, cancellationToken: cancellationToken));
		}


		private static string GetSearchCondition(string expression, bool ftsEnabled)
		{
			// The full-text path builds its condition over the single FullTextSearch column
			// through SqlHelpers.
			if (ftsEnabled)
			{
				string[] columnList = new[]
				{
					"HDT.FullTextSearch"
				};
				return SqlHelpers.FTSBuildCondition(expression, columnList);
			}

			// The collation makes the match case- and accent-insensitive. Any % or _ inside the
			// search text still acts as a LIKE wildcard.
			return $"(HDT.FullTextSearch LIKE '%' + @searchText + '%' collate Latin1_General_CI_AI)";
		}

		#endregion Public Methods
	}
}
