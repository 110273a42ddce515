/*
 * Reads and writes custom column values of entities whose custom table is named by a string.
 * UpdateValues writes a CustomColumnsModel and has flags for audit logging, the ticket-changed
 * event and recalculation; ticketId and currentPersonId default to 0. GetValueForEntity and
 * GetLocalizedValue format a value for a culture and a time zone. SuggestValues returns at most
 * top localized values matching a sample, with top defaulting to 100.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using System.Globalization;

namespace Mimerex.API.Common.Service.Interfaces;

public interface ICustomColumnsService
{
    void UpdateValues(CustomColumnsModel customColumns, bool auditLogChanges = false, bool callAddTicketChangedEvent = true, int ticketId = 0, int currentPersonId = 0, bool recalculateParam = true);
    IEnumerable<ColumnValue> GetAll(string customTableName, int entityId);
    ColumnValue GetValueForEntity(string tableName, string columnName, int id, CultureInfo locale, string timeZone, string customDateTimeFormat = null, bool returnPersonName = true, bool returnBitAsNumber = true, bool formatDouble = false, bool localize = true);
    IEnumerable<vColumnValueLoc> SuggestValues(int id, int? sectionId, string sample, int localeId, int top = 100);
    public IEnumerable<tColumn> GetAllColumns(string customTableName);
    string GetLocalizedValue(CustomColumnsModel model, string columnName, CultureInfo locale, string timeZone);
}
