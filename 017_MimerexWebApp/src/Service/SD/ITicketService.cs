/*
 * Declares ticket operations: creating a ticket from a catalog or a recorded-ticket view model,
 * reading and searching its log, cached details and read-access checks, cancelling approvals, and
 * listing child tickets. Both creation overloads return an int, and several reads take the
 * requesting person.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.ViewModels.SD.Ticket;

namespace Mimerex.WebApp.Service.SD;

public interface ITicketService
{
    void CancelApproval(int ticketId, IEnumerable<int> approvalItemIds);
    IEnumerable<TicketTagType> GetTicketTagTypes(tPerson person);
    int CreateTicket(NewTicketFromCatalogViewModel viewModel, CustomColumns customColumns);
    int CreateTicket(RecordTicketViewModel viewModel, CustomColumns customColumnsl);
    /// <summary>
    /// The top argument is optional and defaults to null.
    /// </summary>
    IEnumerable<object> GetLog(int id, int? actId, bool includeRemoved, int start, DetailTabMode logMode, tPerson person, int? top = null);
    int GetObjectCount(int ticketId);
    IEnumerable<object> SearchLog(int ticketId, string query, int start, tPerson person);
    string FormatTicketTranslatedMessageForCKE(string message, string infoText);
    string GetAccessibleObjectIds(string objectIdsString);
    TicketDetailsModel GetTicketDetailCached(int id, tPerson person);
    bool CanPersonReadTicketCached(int ticketId, int personId);
    /// <summary>
    /// This is the only asynchronous member here, and the cancellation token may be omitted.
    /// </summary>
    Task<IEnumerable<ChildTicketModel>> GetChildTicketsAsync(int ticketId, CancellationToken cancellationToken = default);
}
