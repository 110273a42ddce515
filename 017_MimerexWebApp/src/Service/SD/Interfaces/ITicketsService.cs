/*
 * Declares ticket-list operations: dashboard rows chosen by a solver flag, and setting one tag
 * type on several tickets for a person.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Tickets;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Interfaces;

public interface ITicketsService
{
    IEnumerable<TicketDashboard> GetDashboardData(bool solver);
    void SetTag(int personId, int? ticketTagTypeId, IEnumerable<int> ticketIds);
    /// <summary>
    /// Shares the query, top and minimal-additional-count shape of the other Suggest methods, with
    /// an optional ticket id added.
    /// </summary>
    Task<IEnumerable<BaseTileModel>> SuggestRequestersTicketsAsync(string query, int? ticketId, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default);
}
