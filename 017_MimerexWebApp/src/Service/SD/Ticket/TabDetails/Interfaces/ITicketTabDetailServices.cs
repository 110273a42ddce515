using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;

/// <summary>
/// Decides whether the approvals tab is shown for the ticket.
/// </summary>
public interface ITicketApprovalsTabDetailService : ITicketTabDetailService
{
    bool ShowTab(tHdTicket ticket);
}

/// <summary>
/// Decides whether the assistant tab is shown for the ticket.
/// </summary>
public interface ITicketAssistantTabDetailService : ITicketTabDetailService
{
    bool ShowTab(tHdTicket ticket);
}

/// <summary>
/// Decides whether the objects tab is shown for the ticket.
/// </summary>
public interface ITicketObjectsTabDetailService : ITicketTabDetailService
{
    bool ShowTab(tHdTicket ticket);
}

/// <summary>
/// Decides whether the relations tab is shown. The ticket takes no part in this decision.
/// </summary>
public interface ITicketRelationsTabDetailService : ITicketTabDetailService
{
    bool ShowTab();
}

/// <summary>
/// Creates the model for the active detail tab.
/// </summary>
public interface ITicketTabDetailFactory
{
    /// <summary>
    /// Create create tab detail model.
    /// </summary>
    /// <param name="model">TicketDetailContentModel</param>
    /// <returns>DetailBaseTabDetailModel</returns>
    Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken);
}

/// <summary>
/// Builder for one detail tab. TabName identifies which tab this builder serves.
/// </summary>
public interface ITicketTabDetailService
{
    /// <summary>
    /// Gets name of the tab which content it creates fragment for.
    /// </summary>
    string TabName { get; }

    /// <summary>
    /// Create create tab detail model.
    /// </summary>
    /// <param name="model">TicketDetailContentModel</param>
    /// <returns>DetailBaseTabDetailModel</returns>
    Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken);
}
