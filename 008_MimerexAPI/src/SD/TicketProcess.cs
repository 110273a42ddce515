using System.Collections.Generic;
using System.Globalization;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;
/// <summary>
/// Static entry points for ticket processes (ticket types); each call resolves ITicketTypeService
/// through ActionInvoker and returns its result.
/// </summary>
public static class TicketProcess
{
    public static IEnumerable<TicketProcessColumnModel> GetColumns(int ticketProcessId, CultureInfo? culture = null)
    {
        return ActionInvoker<ITicketTypeService>.InvokeAction(service => service.GetColumns(ticketProcessId, culture));
    }
}
