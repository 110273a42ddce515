/*
 * Declares reads of one custom column's value, chosen by column name, for a ticket, person,
 * section, SLA, account or ticket state. The ticket read can be localized by locale id or typed as
 * a nullable DateTime. GetValues reads the given column definitions for one entity, and
 * UpdateValues writes values to a named table's entity and returns a string-keyed dictionary of
 * nullable objects.
 */
using Mimerex.API.Utils;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Exceptions;
using Mimerex.Context.DB;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Text;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface ICustomItemRepository
{
    object GetTicketValue(string columnName, int ticketId, int localeId);

    DateTime? GetTicketDateTimeValue(string columnName, int ticketId);

    object GetPersonValue(string columnName, int personId);

    object GetSectionValue(string columnName, int sectionId);

    object GetSlaValue(string columnName, int slaId);

    object GetAccountValue(string columnName, int accountId);

    object GetTicketStateValue(string columnName, int stateId);

    IDictionary<string, object?> UpdateValues(IEnumerable<ColumnValue> columns, string tableName, int entityId, bool outputOldValues);

    IEnumerable<ColumnValue> GetValues(IEnumerable<tColumn> columns, int entityId);
}
