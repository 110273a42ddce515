/*
 * Static wrapper that runs ticket planning for one template id through
 * ActionInvoker<ITicketPlanningService>.
 */
using Mimerex.API.Utils;

using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.Internal;

public class TicketPlanning
{
    public static void RunForTemplate(int templateId)
    {
        ActionInvoker<ITicketPlanningService>.InvokeAction(s => s.RunForTemplate(templateId));
    }
}
