/*
 * Declares ticket reads: counts per SLA, section or process, child tickets, approval counts,
 * lookups by tag or id, details, unread position, the log and solver history. The counts are
 * synchronous. The rest are async and, except GetLogAsync, require a CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Models.SD.Ticket.Detail;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface ITicketRepository
{
	int GetCountWithSla(int slaId);
	int GetCountInSection(int sectionId);
	int GetCountWithProcess(int processId);

	Task<IEnumerable<ChildTicketModel>> GetChildTicketsAsync(int ticketId, int localeId, CancellationToken cancellationToken);

	Task<int> GetApprovalsCountAsync(int ticketId, CancellationToken cancellationToken);
	Task<tHdTicket> GetByTagAsync(string tag, CancellationToken cancellationToken);

	/// <summary>
	/// whereCondition and orderBy are passed as strings. limit is int?, so the caller may leave the
	/// row count unset.
	/// </summary>
	Task<IEnumerable<object>> GetSuggestionsAsync(string searchText, IEnumerable<int> similarTicketIds, int personId,
		int localeId, bool ftsEnabled, string whereCondition, string orderBy, int? limit, CancellationToken cancellationToken);

	Task<TicketDetailsModel> GetDetailsAsync(int id, tPerson person, CancellationToken cancellationToken);
	Task<tHdTicket> GetByIdAsync(int id, CancellationToken cancellationToken);

	Task<TicketUnreadInfo> GetLastUnreadActPositionAsync(int ticketId, int personId, DetailTabMode tabMode, int localeId, CancellationToken cancellationToken);

	/// <summary>
	/// Only ftsConditions, query, top, includeTotal and the token have defaults. tabMode and person
	/// must always be given, as they must in GetLastUnreadActPositionAsync and GetDetailsAsync.
	/// </summary>
	Task<IEnumerable<object>> GetLogAsync(int id, int? actId, bool includeRemoved, int start, DetailTabMode tabMode,
		tPerson person, string ftsConditions = null, string query = null, int? top = null, bool includeTotal = false, CancellationToken cancellationToken = default);
	Task<IEnumerable<TicketSolverHistoryModel>> GetSolverHistoryAsync(int ticketId, CancellationToken cancellationToken);
}
