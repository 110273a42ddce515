using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;

/// <summary>
/// Builds the ticket detail page: tabs, content model and commands.
/// </summary>
public interface ITicketDetailService
{
    /// <summary>
    /// Gets the active default tab or the first active tab
    /// </summary>
    string GetActualTabOrDefault(string tab, string viewBagTab);

    /// <summary>
    /// Gets detail tab name
    /// </summary>
    Task<DetailTabMode> GetDefaultTabNameAsync(DetailTabMode tabMode, bool isOutlookAddin, CancellationToken cancellationToken);

    /// <summary>
    /// Get ticket detail model
    /// </summary>
    /// <param name="id">Unique identifier of ticket</param>
    /// <param name="tab">Action log or sla</param>
    /// <returns>Ticket detail model</returns>
    Task<TicketDetailModel> GetTicketDetailModelAsync(int? id, string tab, DetailTabMode tabMode, CancellationToken cancellationToken);

    /// <summary>
    /// Gets single ticket commands or header commands
    /// </summary>
    /// <param name="tab">Active tab name</param>
    /// <param name="ticketId">Ticket id</param>
    /// <param name="ticketModel">Ticket model</param>
    /// <param name="openInPopup">Ticket header opened as popup</param>
    /// <returns>Commands model</returns>
    CommandsWrapper GetCommandsWrapper(string tab, int ticketId, object ticketModel, bool openInPopup);
}
