using Mimerex.WebApp.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;

/// <summary>
/// Builds the content part of the ticket detail page.
/// </summary>
public interface ITicketContentDetailService
{
    /// <summary>
    /// Populates detail model with ticket info - number, subject, description etc.
    /// </summary>
    /// <param name="ticketModel">Ticket model</param>
    /// <param name="tab">Action log or sla</param>
    /// <param name="newPage">Open in new page</param>
    Task<Models.SD.Ticket.Detail.TicketDetailContentModel> GetDetailContentModelAsync(TicketDetailsModel ticketModel, string tab, bool newPage, CancellationToken cancellationToken);
}
