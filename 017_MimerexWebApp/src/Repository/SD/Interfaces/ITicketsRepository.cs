/*
 * Declares a synchronous dashboard read for a person with a solver flag, and an async suggestion
 * of a requester's tickets capped by top.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Tickets;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface ITicketsRepository
{
	IEnumerable<TicketDashboard> GetDashboardData(int personId, bool solver);
	Task<IEnumerable<BaseTileModel>> SuggestRequestersTicketsAsync(string query, IEnumerable<int> ticketIds, int personId, int localeId, int top, bool mainPage, CancellationToken cancellationToken = default);
}
