/*
 * Resolves the active tab for a ticket through the header detail service, then has the tab detail
 * factory build that tab's detail and flags whether it opens a new page. ActiveTab is set before
 * the factory call, so the model the factory receives already holds the resolved tab.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;

namespace Mimerex.WebApp.Service.SD.Ticket.Detail;

/// <summary>
/// Service class for managing ticket content detail operations, including tab view models.
/// </summary>
public class TicketContentDetailService(
        ITicketHeaderDetailService headerDetailService,
        ITicketTabDetailFactory tabDetailFactory)
    : ITicketContentDetailService
{
    private readonly ITicketHeaderDetailService _headerDetailService = headerDetailService;
    private readonly ITicketTabDetailFactory _tabDetailFactory = tabDetailFactory;

    #region Public Methods

    /// <inheritdoc />
    public async Task<TicketDetailContentModel> GetDetailContentModelAsync(
        TicketDetailsModel ticketModel,
        string tab,
        bool newPage,
        CancellationToken cancellationToken)
    {
        var detailContentModel = new TicketDetailContentModel
        {
            TicketModel = ticketModel,
            Id = ticketModel.iHdTicketId
        };

        // Custom tabs are fetched only for a prefixed tab name. The header service keeps a
        // requested tab only if it is in the built list, so an unloaded custom tab would fall back
        // to "communication". A null tab throws here, because StartsWith throws on null.
        var loadCustomTabs = tab.StartsWith(DetailBaseHeaderModel.CustomTabNamePrefix);
        var model = _headerDetailService.GetHeaderDetailModel(ticketModel, tab, 1, loadCustomTabs);
        detailContentModel.ActiveTab = model.ActiveTab;

        var tabDetail = await _tabDetailFactory.CreateTabDetailAsync(detailContentModel, cancellationToken);
        detailContentModel.TabDetail = tabDetail;
        detailContentModel.TabDetail.NewPage = newPage;

        return detailContentModel;
    }

    #endregion
}
