/*
 * Static facade for ticket operations through ActionInvoker. Read-state changes go to
 * ITicketService, and SLA paused-hour recalculation goes to ISlaService, either for one section or
 * for one process.
 */
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public class Ticket
{
    public static void MarkAsRead(int ticketId)
    {
        ActionInvoker<ITicketService>.InvokeAction(s => s.MarkAsRead(ticketId));
    }

    public static void MarkAsUnread(int ticketId)
    {
        ActionInvoker<ITicketService>.InvokeAction(s => s.MarkAsUnread(ticketId));
    }

    /// <summary>
    /// This routes to ISlaService rather than ITicketService, even though it lives on Ticket.
    /// </summary>
    public static void RecalcSlaPausedHoursForSection(int sectionId)
    {
        ActionInvoker<ISlaService>.InvokeAction(Service => Service.RecalcSlaPausedHoursForSection(sectionId));
    }

    public static void RecalcSlaPausedHoursForProcess(int processId)
    {
        ActionInvoker<ISlaService>.InvokeAction(Service => Service.RecalcSlaPausedHoursForProcess(processId));
    }
}
