/*
 * Reads, writes and formats the values of per-entity custom columns kept in custom tables such as
 * tPersonCust, tHdTicketCust and NodeRelationCust. UpdateValues checks every column name against
 * the column repository, then writes through the custom item repository inside a database scope.
 * It uses the old values that the write returns to record ticket or node relation changes, write
 * person audit records and raise ticket-changed events. Reading goes the other way:
 * GetValueForEntity picks a table-specific repository read, and the private GetLocalizedValue
 * turns the raw value into display text based on its SQL type and column metadata. User-type
 * columns are resolved to person names, and their suggestions come from role members.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using static Mimerex.API.Common.AuditLog;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Mimerex.API.Common.Service
{
    internal class CustomColumnsService : ServiceBase, ICustomColumnsService
    {
        private readonly IDbContext dbContext;
        private readonly ICustomItemRepository customItemRepository;
        private readonly IPersonRepository personRepository;
        private readonly IColumnRepository columnRepository;
        private readonly IColumnValueRepository columnValueRepository;
        private readonly ITenantLogService tenantLogService;
        private readonly ITicketRepository ticketRepository;
        private readonly IWebServiceContext webServiceContext;
        private readonly IWebhookContext webhookContext;
        private readonly IRoleRepository roleRepository;
        private readonly ITicketChangeService ticketChangeService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IObjectRelationChangeService objectRelationChangeService;
        private readonly IObjectRelationRepository objectRelationRepository;

        public CustomColumnsService(IDbContext dbContext
            , ICustomItemRepository customItemRepository
            , IPersonRepository personRepository
            , IColumnRepository columnRepository
            , ITenantLogService tenantLogService
            , IColumnValueRepository columnValueRepository
            , ITicketRepository ticketRepository
            , IWebServiceContext webServiceContext
            , IWebhookContext webhookContext
            , IRoleRepository roleRepository
            , ITicketChangeService ticketChangeService
            , ICurrentPersonService currentPersonService
            , IObjectRelationChangeService objectRelationChangeService
            , IObjectRelationRepository objectRelationRepository)
        {
            this.dbContext = dbContext;
            this.customItemRepository = customItemRepository;
            this.personRepository = personRepository;
            this.columnRepository = columnRepository;
            this.tenantLogService = tenantLogService;
            this.columnValueRepository = columnValueRepository;
            this.ticketRepository = ticketRepository;
            this.webServiceContext = webServiceContext;
            this.webhookContext = webhookContext;
            this.roleRepository = roleRepository;
            this.ticketChangeService = ticketChangeService;
            this.currentPersonService = currentPersonService;
            this.objectRelationChangeService = objectRelationChangeService;
            this.objectRelationRepository = objectRelationRepository;
        }

        /// <summary>
        /// Flag behaviour: auditLogChanges only has an effect for tPersonCust. A nonzero ticketId
        /// turns on ticket change records. A positive currentPersonId replaces the current person
        /// as the author of change records. callAddTicketChangedEvent and recalculateParam can
        /// switch off event publishing and the node relation recalculation.
        /// </summary>
        public void UpdateValues(API.Common.Model.CustomColumnsModel model, bool auditLogChanges = false, bool callAddTicketChangedEvent = true, int ticketId = 0, int currentPersonId = 0, bool recalculateParam = true)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (model.EntityId < 1
                || model.ColumnValues == null || !model.ColumnValues.Any()) //parametry jsou defaultni - nic settovat nebudeme
                return;

            // Validation runs before the scope is opened and before any write. An unknown column
            // therefore throws ValidationException while nothing has been stored yet.
            Validate(model);

            // The using declaration keeps the scope open until UpdateValues returns, so it covers
            // the write and all the change records and events that follow.
            using var scope = dbContext.GetScope();
            var auditLogParam = model.CustomTableName == "tPersonCust" && auditLogChanges;
            // The last argument is true exactly for the cases that read oldValues further down:
            // audited person updates, ticket rows and node relation rows.
            var oldValues = customItemRepository.UpdateValues(model.ColumnValues, model.CustomTableName, model.EntityId
                , auditLogParam || model.CustomTableName == "tHdTicketCust"
                || model.CustomTableName == "NodeRelationCust");

            // Ticket change records need both the ticket table and a nonzero ticketId from the
            // caller. Each column present in oldValues produces one record.
            if (ticketId != 0 && model.CustomTableName == "tHdTicketCust")
            {
                foreach (var (columnName, value) in oldValues)
                {
                    // The new value is found by matching the column name against the submitted
                    // model values.
                    var newColVals = model.ColumnValues.FirstOrDefault(c => c.ColumnName == columnName);

                    // The author is currentPersonId when it is positive; otherwise it is the
                    // person returned by currentPersonService.
                    ticketChangeService.NewChange(ticketId,
                        currentPersonId > 0 ? currentPersonId : currentPersonService.Get().iPersonId,
                        "tHdTicketCust",
                        columnName,
                        value,
                        newColVals.Value
                        );
                }

            }

            // Node relation rows always get change records keyed by EntityId, whatever the value
            // of ticketId.
            if (model.CustomTableName == "NodeRelationCust")
            {
                foreach (var (columnName, value) in oldValues)
                {
                    objectRelationChangeService.NewChange(model.EntityId,
                        currentPersonId > 0 ? currentPersonId : currentPersonService.Get().iPersonId,
                        columnName,
                        value,
                        model.ColumnValues.FirstOrDefault(c => c.ColumnName == columnName).Value
                        );
                }
                // Required relation fields of this relation are recalculated after the change
                // records are written, unless recalculateParam is false.
                if (recalculateParam)
                    objectRelationRepository.RecalcRequiredRelationFields(nodeRelationId: model.EntityId);
            }

            if (auditLogParam)
                LogPersonCustomColumnsChange(model, auditLogChanges, model.ColumnValues, oldValues);

            // Event publishing for tickets does not depend on ticketId. It loads the ticket by
            // EntityId instead.
            if (model.CustomTableName.Equals("tHdTicketCust"))
            {
                // Any exception raised while loading the ticket or adding events is discarded. The
                // values written above therefore stay in place and UpdateValues returns normally.
                try
                {
                    // Each submitted column is named as table.column, for example
                    // "tHdTicketCust.Region". The web service event receives these names joined
                    // with commas, while the webhook event receives the sequence itself.
                    var newValues = model.ColumnValues.Select(cv =>
                        model.CustomTableName + "." + cv.ColumnName
                    );
                    var str = string.Join(",", newValues);
                    // The ticket is loaded even when callAddTicketChangedEvent is false.
                    var ticket = ticketRepository.GetById(model.EntityId);
                    if (callAddTicketChangedEvent)
                    {
                        webServiceContext.Events.AddTicketChangedEvent(ticket, str);
                        webhookContext.Events.AddTicketChangedEvent(ticket, newValues);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Each column name must resolve to a column id of 1 or more within the model's table. The
        /// first one that does not throws, with a message naming table.column.
        /// </summary>
        private void Validate(API.Common.Model.CustomColumnsModel model)
        {
            foreach (var colVal in model.ColumnValues)
            {
                var columnId = columnRepository.GetId(model.CustomTableName, colVal.ColumnName);
                if (columnId < 1)
                {
                    throw new ValidationException("Unknown custom item " + model.CustomTableName + "." + colVal.ColumnName);
                }
            }
        }

        /// <summary>
        /// Dispatches on the exact table name to a table-specific repository read, then formats the
        /// raw value. Only tHdTicketCust passes the column type and the localize flag. Other tables
        /// let the formatter look up the type, and their DateTime values are always converted to
        /// local time. Any other table name throws NotImplementedException.
        /// </summary>
        public API.Common.Model.ColumnValue GetValueForEntity(string tableName, string columnName, int id,
            CultureInfo locale, string timeZone, string customDateTimeFormat = null, bool returnPersonName = true, bool returnBitAsNumber = true, bool formatDouble = false, bool localize = true)
        {
            if (tableName == "tPersonCust")
            {
                var nonLocalizedvalue = customItemRepository.GetPersonValue(columnName, id);
                var localizedValue = GetLocalizedValue(nonLocalizedvalue, tableName, columnName, locale, timeZone, customDateTimeFormat, returnPersonName: returnPersonName, returnBitAsNumber: returnBitAsNumber, formatDouble: formatDouble);
                return new API.Common.Model.ColumnValue { ColumnName = columnName, Value = localizedValue };
            }
            if (tableName == "tAccountCust")
            {
                var nonLocalizedvalue = customItemRepository.GetAccountValue(columnName, id);
                var localizedValue = GetLocalizedValue(nonLocalizedvalue, tableName, columnName, locale, timeZone, customDateTimeFormat, returnPersonName: returnPersonName, returnBitAsNumber: returnBitAsNumber, formatDouble: formatDouble);
                return new API.Common.Model.ColumnValue { ColumnName = columnName, Value = localizedValue };
            }
            if (tableName == "tHdTicketCust")
            {
                // The type is needed first because Date and DateTime ticket columns are read with
                // a dedicated DateTime reader. Other columns are read with the locale's LCID.
                var columnType = columnRepository.GetDbType(tableName, columnName);

                var localizedValue = (columnType == SqlDbType.DateTime || columnType == SqlDbType.Date)
                    ? GetLocalizedValue(customItemRepository.GetTicketDateTimeValue(columnName, id), tableName, columnName, locale, timeZone, customDateTimeFormat, columnType: columnType, returnPersonName: returnPersonName, returnBitAsNumber: returnBitAsNumber, formatDouble: formatDouble, localize: localize)
                    : GetLocalizedValue(customItemRepository.GetTicketValue(columnName, id, locale.LCID), tableName, columnName, locale, timeZone, customDateTimeFormat, columnType: columnType, returnPersonName: returnPersonName, returnBitAsNumber: returnBitAsNumber, formatDouble: formatDouble);
                return new API.Common.Model.ColumnValue { ColumnName = columnName, Value = localizedValue };
            }
            if (tableName == "tHdSectionCust")
            {
                var nonLocalizedvalue = customItemRepository.GetSectionValue(columnName, id);
                var localizedValue = GetLocalizedValue(nonLocalizedvalue, tableName, columnName, locale, timeZone, customDateTimeFormat, returnPersonName: returnPersonName, returnBitAsNumber: returnBitAsNumber, formatDouble: formatDouble);
                return new API.Common.Model.ColumnValue { ColumnName = columnName, Value = localizedValue };
            }
            if (tableName == "tSlaCust")
            {
                var nonLocalizedvalue = customItemRepository.GetSlaValue(columnName, id);
                var localizedValue = GetLocalizedValue(nonLocalizedvalue, tableName, columnName, locale, timeZone, customDateTimeFormat, returnPersonName: returnPersonName, returnBitAsNumber: returnBitAsNumber, formatDouble: formatDouble);
                return new API.Common.Model.ColumnValue { ColumnName = columnName, Value = localizedValue };
            }
            if (tableName == "TicketStateCust")
            {
                var nonLocalizedvalue = customItemRepository.GetTicketStateValue(columnName, id);
                var localizedValue = GetLocalizedValue(nonLocalizedvalue, tableName, columnName, locale, timeZone, customDateTimeFormat, returnPersonName: returnPersonName, returnBitAsNumber: returnBitAsNumber, formatDouble: formatDouble);
                return new API.Common.Model.ColumnValue { ColumnName = columnName, Value = localizedValue };
            }
            throw new NotImplementedException($"Reading value from table {tableName} not implemented");
        }

        /// <summary>
        /// Formats a value taken from the model rather than from the database. Unlike the private
        /// overload, Bit values always become localized Yes/No text, Float values are always
        /// formatted with the column precision, and user columns always resolve to a name. A column
        /// that is missing from the model, or a null value, gives an empty string.
        /// </summary>
        public string GetLocalizedValue(API.Common.Model.CustomColumnsModel model, string columnName, CultureInfo locale, string timeZone)
        {
            var colId = columnRepository.GetId(model.CustomTableName, columnName);
            var column = columnRepository.GetById(colId);
            var columnType = columnRepository.GetDbType(model.CustomTableName, columnName);
            var columnValue = model.ColumnValues.Where(cv => cv.ColumnName == columnName).FirstOrDefault();
            if (columnValue == null || columnValue.Value == null)
                return string.Empty;

            // The value must be a boxed bool here; the cast does not accept the string form that
            // the private overload handles.
            if (columnType == SqlDbType.Bit)
            {
                return Localization.ResourceManager.GetString((bool)columnValue.Value ? "Yes" : "No", locale);
            }

            if (columnType == SqlDbType.DateTime)
            {
                // DateTime values are converted from UTC to timeZone and printed with the locale's
                // general "G" pattern. Date values below are printed as a short date with no
                // conversion.
                return ((DateTime)columnValue.Value).ConvertUtcDateToLocal(timeZone).ToString("G", locale);
            }

            if (columnType == SqlDbType.Date)
            {
                return ((DateTime)columnValue.Value).ToString("d", locale);
            }

            if (columnType == SqlDbType.Float)
            {
                // The value must be a boxed double, and the number of decimals comes from the
                // column's Precision.
                return ((double)columnValue.Value).ToLocalizedString(locale.LCID, column.Precision);
            }

            // User columns hold a person id. For example, a value of "42" parses to 42 and returns
            // that person's sPerson. A value that is not numeric, or a person who is not found,
            // gives an empty string.
            if (columnType == SqlDbType.Int && column.Type == "user")
            {
                int personId;
                if (int.TryParse(columnValue.Value.ToString(), out personId))
                {
                    var person = personRepository.GetById(personId);
                    return (person == null) ? string.Empty : person.sPerson;
                }
                return string.Empty;
            }

            // Enumerated columns look up their list items. Int columns match on iColumnValueId and
            // other types match on the mColumnValue text. When no item matches, the raw value is
            // returned as text.
            if (column.bUseColumnValue)
            {
                var columnValues = columnValueRepository.Get(colId);
                // The as int? cast turns a value that is not a boxed int into 0, so it can only
                // match an item whose id is 0.
                var enumItem = columnType == SqlDbType.Int
                    ? columnValues.FirstOrDefault(cv => cv.iColumnValueId == (columnValue.Value as int?).GetValueOrDefault())
                    : columnValues.FirstOrDefault(cv => cv.mColumnValue == columnValue.Value.ToString());

                if (enumItem == null)
                {
                    return string.IsNullOrEmpty(columnValue.Value.ToString())
                        ? string.Empty
                        : columnValue.Value.ToString();
                }

                // For localized columns the result is the short text for the locale's LCID, or
                // empty when that item has no translation. Otherwise the result is the stored
                // mColumnValue.
                if (column.Localize)
                {
                    return columnValueRepository.LocalizedValues(colId, locale.LCID).FirstOrDefault(lcv => lcv.iColumnValueId == enumItem.iColumnValueId)?.LocalizedColumnValueShort ?? string.Empty;
                }

                return enumItem.mColumnValue;
            }

            return columnValue.Value.ToString();
        }

        /// <summary>
        /// Only tables that are keys of CustomTables.KeyMapping are accepted. The repository loads
        /// the entity's values for every column defined on the table.
        /// </summary>
        public IEnumerable<API.Common.Model.ColumnValue> GetAll(string customTableName, int entityId)
        {
            if (!API.Common.Model.CustomTables.KeyMapping.ContainsKey(customTableName))
                throw new NotImplementedException("Table is not supported: " + customTableName);

            var columns = columnRepository.GetAll(customTableName);
            return customItemRepository.GetValues(columns, entityId);
        }

        /// <summary>
        /// For user columns, suggestions are members of the column's role whose entries match
        /// sample, at most top of them. A user column without a RoleId gets no suggestions. All
        /// other columns are answered by the column value repository.
        /// </summary>
        public IEnumerable<vColumnValueLoc> SuggestValues(int id, int? sectionId, string sample, int localeId, int top = 100)
        {
            var column = columnRepository.GetById(id);
            if (column.Type == "user")
            {
                if (column.RoleId == null)
                    return Array.Empty<vColumnValueLoc>();

                var colValues = new List<vColumnValueLoc>();
                var persons = roleRepository.GetGroupMembers(column.RoleId.Value, sample);
                var take = persons.Take(top);
                for (int i = 0; i < take.Count(); i++)
                {
                    var p = take.ElementAt(i);
                    // Each person becomes a suggestion whose id is the person id and whose text
                    // fields all hold the person's name. This matches how user columns store a
                    // person id, and nOrder counts from 1.
                    colValues.Add(new vColumnValueLoc
                    {
                        ColumnValueLocaleId = localeId,
                        ColumnValueShort = p.sPerson,
                        iColumnValueId = p.iPersonId,
                        liColumnId = id,
                        liHdSectionId = sectionId,
                        LocalizedColumnValue = p.sPerson,
                        LocalizedColumnValueShort = p.sPerson,
                        mColumnValue = p.sPerson,
                        nOrder = i + 1
                    });
                }

                return colValues;
            }

            return columnValueRepository.SuggestValues(id, sectionId, sample, localeId, top);
        }

        /// <summary>
        /// Formats a raw database value. The caller may supply columnType; when it does not, the
        /// type is looked up by table and column name. A null raw value gives an empty string.
        /// </summary>
        private string GetLocalizedValue(object nonLocalizedvalue, string tableName, string columnName, CultureInfo locale
            , string timeZone, string customDateTimeFormat, SqlDbType? columnType = null, bool returnPersonName = true
            , bool returnBitAsNumber = true, bool formatDouble = false, bool localize = true)
        {
            var colId = columnRepository.GetId(tableName, columnName);
            var column = columnRepository.GetById(colId);
            columnType ??= columnRepository.GetDbType(tableName, columnName);
            var columnValue = new API.Common.Model.ColumnValue { ColumnName = columnName, Value = nonLocalizedvalue };

            if (columnValue == null || columnValue.Value == null)
                return string.Empty;

            if (columnType == SqlDbType.Bit)
            {
                // Bit values may arrive either as a string or as a bool. As a string, only "1"
                // counts as true. returnBitAsNumber gives "1" or "0"; otherwise the result is
                // localized Yes/No text.
                bool b = columnValue.Value is string;
                bool checkboxVal = b ? columnValue.Value.ToString() == "1" : (bool)columnValue.Value;
                if (returnBitAsNumber)
                {
                    return checkboxVal ? "1" : "0";
                }

                return Localization.ResourceManager.GetString(checkboxVal ? "Yes" : "No", locale);
            }

            if (columnType == SqlDbType.DateTime)
            {
                // With localize set, the value is converted from UTC to timeZone and printed
                // either with customDateTimeFormat in the current culture or with the locale's "G"
                // pattern. Without localize, the stored value is printed with "G" and no
                // conversion, and customDateTimeFormat is ignored.
                return localize
                    ? (customDateTimeFormat == null ? ((DateTime)columnValue.Value).ConvertUtcDateToLocal(timeZone).ToString("G", locale) : ((DateTime)columnValue.Value).ConvertUtcDateToLocal(timeZone).ToString(customDateTimeFormat))
                    : (((DateTime)columnValue.Value).ToString("G", locale));
            }

            if (columnType == SqlDbType.Date)
            {
                // Date values are never shifted by time zone, only formatted.
                return customDateTimeFormat == null ? ((DateTime)columnValue.Value).ToString("d", locale) : ((DateTime)columnValue.Value).ToString(customDateTimeFormat);
            }

            // When returnPersonName is false, a user column skips this branch and falls through to
            // the checks below.
            if (columnType == SqlDbType.Int && returnPersonName && column.Type == "user")
            {
                int personId;
                if (int.TryParse(columnValue.Value.ToString(), out personId))
                {
                    var person = personRepository.GetById(personId);
                    return (person == null) ? string.Empty : person.sPerson;
                }

                return string.Empty;
            }

            if (columnType == SqlDbType.Float)
            { 
                // Floats are reformatted only when both a locale and formatDouble are given.
                // Otherwise they fall through and are returned as the raw value's text.
                if (locale != null && formatDouble)
                {
                    return (columnValue.Value.GetDoubleValue(locale.LCID)).ToLocalizedString(locale.LCID, column.Precision);
                }
            }

            // Enumerated lookup applies only to boxed int values in columns that are not NVarChar.
            // An id with no matching item is returned as its number. Unlike the public overload, a
            // column that is not localized returns ColumnValueShort.
            if (column.bUseColumnValue && columnType != SqlDbType.NVarChar && columnValue.Value is int)
            {
                var columnValues = columnValueRepository.Get(colId);
                var enumColVal = columnValues.FirstOrDefault(cv => cv.iColumnValueId == (int)columnValue.Value);
                if (enumColVal == null)
                    return columnValue.Value.ToString();

                if (!column.Localize)
                    return enumColVal.ColumnValueShort;

                return columnValueRepository.LocalizedValues(colId, locale.LCID).FirstOrDefault(lcv => lcv.iColumnValueId == enumColVal.iColumnValueId)?.LocalizedColumnValueShort ?? string.Empty;
            }

            return columnValue.Value.ToString();
        }
        /// <summary>
        /// Writes one PersonChange audit record for each submitted column whose value differs from
        /// its old value, and nothing when oldValues is empty. Every submitted column name must be
        /// a key in oldValues, because the indexer throws for a missing key.
        /// </summary>
        private void LogPersonCustomColumnsChange(API.Common.Model.CustomColumnsModel model, bool auditLogChanges, IEnumerable<API.Common.Model.ColumnValue> columns, IDictionary<string, object> oldValues)
        {
            if (!oldValues.Any())
            {
                return;
            }

            var personName = string.Empty;
            if (model.CustomTableName == "tPersonCust" && auditLogChanges)
            {
                // The name stays null when the person is not found.
                personName = personRepository.GetById(model.EntityId)?.sPerson;
            }

            foreach (var col in columns)
            {
                var originaValue = oldValues[col.ColumnName];
                var newvalue = col.Value;
                // The static object.Equals compares boxed values by type as well, so an int 1 and
                // a long 1 count as a change.
                if (!Equals(originaValue, newvalue))
                {
                    var changes = new List<KeyValuePair<string, string>>(5)
                    {
                        new KeyValuePair<string, string>("Name", personName),
                        new KeyValuePair<string, string>("ID", model.EntityId.ToString()),
                        new KeyValuePair<string, string>("Property name", $"tPersonCust.{col.ColumnName}"),
                        new KeyValuePair<string, string>("Original value", FormatValueForAuditLog(originaValue)),
                        new KeyValuePair<string, string>("New value", FormatValueForAuditLog(newvalue))
                    };

                    tenantLogService.LogAuditRecord(MessageType.PersonChange, changes);
                }
            }

            // DateTime values are written with the invariant "G" pattern, so the record does not
            // depend on the culture. A null value gives null.
            string FormatValueForAuditLog(object value)
            {
                if (value is DateTime)
                {
                    return ((DateTime)value).ToString("G", DateTimeFormatInfo.InvariantInfo);
                }

                return value?.ToString();
            }
        }

        /// <summary>
        /// Unlike GetAll, this does not check the table name against CustomTables.KeyMapping.
        /// </summary>
        public IEnumerable<tColumn> GetAllColumns(string customTableName)
        {
            Log.Trace("{CustomTableName}", customTableName);
            return columnRepository.GetAll(customTableName);
        }
    }
}
