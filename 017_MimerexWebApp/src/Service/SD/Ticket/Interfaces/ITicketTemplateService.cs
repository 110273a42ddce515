using System.Linq;

namespace Mimerex.WebApp.Service.SD.Ticket.Interfaces;

/// <summary>
/// Reads ticket template column attributes.
/// </summary>
public interface ITicketTemplateService
{
    /// <summary>
    /// Gets attributes value from state form items - FkColumn and Required [tt_Report_PutHd]
    /// </summary>
    /// <param name="ticketTemplateId"></param>
    /// <returns></returns>
    public object GetTicketTemplateColumns(int ticketTemplateId);
}
