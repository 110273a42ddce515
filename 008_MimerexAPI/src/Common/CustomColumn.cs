using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;
/// <summary>
/// Static entry points for custom column values. Each call resolves ICustomColumnsService through
/// ActionInvoker and returns its result.
/// </summary>
public static partial class CustomColumn
{
    public static void UpdateValues(CustomColumnsModel customColumns, bool auditLogChanges = false, bool callAddTicketChangedEvent = true, int ticketId = 0, int currentPersonId = 0, bool recalculateParam = true)
    {
        ActionInvoker<ICustomColumnsService>.InvokeAction(Service => Service.UpdateValues(customColumns, auditLogChanges, callAddTicketChangedEvent, ticketId, currentPersonId, recalculateParam));
    }

    public static IEnumerable<ColumnValue> GetAll(string customTableName, int entityId)
    {
        return ActionInvoker<ICustomColumnsService>.InvokeAction(Service => Service.GetAll(customTableName, entityId));
    }
}
