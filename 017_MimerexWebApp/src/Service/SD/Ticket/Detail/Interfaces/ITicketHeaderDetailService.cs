/*
 * Declares building the header model from a loaded ticket detail and tab; custom tabs default to
 * off and useCustomWorkflow to 1.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.SD.Ticket.Detail;

namespace Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;

public interface ITicketHeaderDetailService
{
    TicketHeaderDetailModel GetHeaderDetailModel(TicketDetailsModel detailModel, string tab, int useCustomWorkflow = 1, bool loadCustomTabs = false);
}
