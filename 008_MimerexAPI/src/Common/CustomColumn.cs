using System.Globalization;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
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

    /// <summary>
    /// One custom column's value of an entity, as text. The flags pick the form: person name or
    /// id, bit as number or text, formatted doubles, localized text.
    /// </summary>
    public static string GetValue(string tableName, string columnName, int id, CultureInfo locale, string timeZone, bool returnPersonName = true, bool returnBitAsNumber = true, bool formatDouble = false, bool localize = true)
    {
        return ActionInvoker<ICustomColumnsService>.InvokeAction(Service => Service.GetValueForEntity(tableName, columnName, id, locale, timeZone, null, returnPersonName, returnBitAsNumber, formatDouble, localize))?.Value?.ToString();
    }

    public static IEnumerable<tColumn> GetAllColumns(string customTableName)
    {
        return ActionInvoker<ICustomColumnsService>.InvokeAction(Service => Service.GetAllColumns(customTableName));
    }
}
