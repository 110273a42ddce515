/*
 * Reads or writes one column of one record, chosen by table name, column name and record id, and
 * reports some facts about the database itself. WriteColumn and ReadColumn first check their
 * arguments and then switch on the table name. Plain entity tables go through reflection over the
 * entity's properties and the matching service. Custom-column tables go through
 * customColumnsService with a single-value model. Names not handled by the switch throw.
 * Full-text-search availability and tenant info are cached through CacheUtil; the database hash
 * and SQL Server info are fetched on each call.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;


namespace Mimerex.API.Common.Service {
    /// <summary>
    /// Every field is readonly and set once in the constructor, so calls share only these injected
    /// dependencies.
    /// </summary>
    class DatabaseService : ServiceBase, IDatabaseService {


        private readonly IDbContext dbContext;
        private readonly IPersonService personService;
        private readonly IRoleService roleService;
        private readonly ITenantLogService tenantLogService;
        private readonly ITicketService ticketService;
        private readonly IPersonRepository personRepository;
        private readonly ISectionService sectionService;
        private readonly ICustomColumnsService customColumnsService;
        private readonly IAccountRepository accountRepository;
        private readonly IDbRepository dbRepository;
        private readonly ITicketStateService ticketStateService;


        /// <summary>
        /// Only stores the dependencies and traces creation; nothing is queried here.
        /// </summary>
        public DatabaseService(IDbContext dbContext, IPersonService personService, IRoleService roleService, ITenantLogService tenantLogService, ITicketService ticketService, IPersonRepository personRepository, ISectionService sectionService, ICustomColumnsService customColumnsService, IAccountRepository accountRepository, IDbRepository tdbRepository, ITicketStateService ticketStateService) {
            Log.Trace("DatabaseService created.");
            this.dbContext = dbContext;
            this.personService = personService;
            this.roleService = roleService;
            this.tenantLogService = tenantLogService;
            this.ticketService = ticketService;
            this.personRepository = personRepository;
            this.sectionService = sectionService;
            this.customColumnsService = customColumnsService;
            this.accountRepository = accountRepository;
            this.dbRepository = tdbRepository;
            this.ticketStateService = ticketStateService;
        }


        /// <summary>
        /// Writes string to specified database column. String is converted to property types before writing.
        /// </summary>
        /// <param name="recordId">ID of object in table that is being edited</param>
        /// <param name="tableName">Name of table, where is needed to perform edit</param>
        /// <param name="columnName">Name of column, where is needed to perform edit</param>
        /// <param name="newValue">String representing new value that is going to be assigned to column</param>
        /// <param name="newValueDataType">Marks data type, in which newValue string shoud be interpreted. If unmarked, default type for target column is taken.</param>
        public void WriteColumn(int recordId, string tableName, string columnName, string newValue, Database.ValueDataType newValueDataType = Database.ValueDataType.Default) {
            // Zero or negative ids are rejected before any lookup; the exception message is just
            // the parameter name.
            if (recordId <= 0)
                throw new ArgumentException("recordId");
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentException("tableName");
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentException("columnName");

            tPerson person;

            // Built for every call, but only the three custom-table branches use it, each after
            // setting CustomTableName. For example, WriteColumn(42, "tPersonCust", "Shoe", "44")
            // yields EntityId 42 with one ColumnValue, Shoe = "44", with DataType Default.
            ColumnValue customColumn = new() {
                ColumnName = columnName,
                Value = newValue,
                DataType = newValueDataType
            };
            CustomColumnsModel customRecord = new() {
                EntityId = recordId,
                ColumnValues = new List<ColumnValue>() { customColumn }
            };

            // Matching is exact and case-sensitive. tHdSection and the ForeignKeyInfo names are
            // accepted by ReadColumn but fall to the default branch here and throw.
            switch (tableName) {
                case "tHdTicket":
                    // The raw string goes straight to ticketService, with no existence check in
                    // this method and without newValueDataType.
                    ticketService.UpdateColumnValue(recordId, columnName, newValue);
                    break;
                case "tHdTicketCust":
                    // Checking existence first means a missing ticket yields the localized
                    // TicketDoesNotExist message.
                    if (ticketService.GetById(recordId) == null)
                        throw new ArgumentException(Localization.TicketDoesNotExist);
                    customRecord.CustomTableName = "tHdTicketCust";
                    customColumnsService.UpdateValues(customRecord, false, true, recordId);
                    break;
                case "tPerson":
                    // Any exception from the lookup, not only a null result, is rethrown as
                    // UserDoesNotExist, so a failed query is also reported as a missing user.
                    try { person = personRepository.GetById(recordId) ?? throw new ArgumentException(Localization.UserDoesNotExist); }
                    catch { throw new ArgumentException(Localization.UserDoesNotExist); }

                    // The audit record, property change and update share one connection scope.
                    // CommitTransaction is reached only if the property lookup, audit logging,
                    // value setting and update all succeed without throwing.
                    using (IConnectionScope connection = dbContext.GetScope()) {
                        connection.BeginTransaction();

                        // The column name must match a public property of the loaded person object
                        // exactly, or DatabaseColumnDoesNotExist is thrown before anything is
                        // logged.
                        PropertyInfo property = person.GetType().GetProperty(columnName) ?? throw new ArgumentException(Localization.DatabaseColumnDoesNotExist);
                        // The comparison is on strings: an old value of 5 and a new value of "5"
                        // are equal and produce no audit record, while a null old value and an
                        // empty new value differ and do produce one.
                        string oldValue = property.GetValue(person, null)?.ToString();
                        if (oldValue != newValue) {
                            List<KeyValuePair<string, string>> items = new() {
                                new KeyValuePair<string, string>("ID", recordId.ToString()),
                                new KeyValuePair<string, string>("Property name", columnName),
                                new KeyValuePair<string, string>("Original newValue", oldValue),
                                new KeyValuePair<string, string>("New newValue", newValue)};
                            tenantLogService.LogAuditRecord(AuditLog.MessageType.PersonChange, items, true);
                        }

                        // The value is set and saved even when it equals the old one; only the
                        // audit record is skipped in that case.
                        person = ObjectPropertyValue.Set(person, columnName, newValue);
                        personService.Update(person);
                        connection.CommitTransaction();
                    }
                    break;
                case "tPersonCust":
                    // The person is loaded only to prove the record exists; the update itself goes
                    // through the custom-column service.
                    try { person = personRepository.GetById(recordId) ?? throw new ArgumentException(Localization.UserDoesNotExist); }
                    catch { throw new ArgumentException(Localization.UserDoesNotExist); }

                    customRecord.CustomTableName = "tPersonCust";
                    // Unlike the ticket branch, no record id is passed as an extra argument here.
                    customColumnsService.UpdateValues(customRecord, true, true);
                    break;
                case "tRole":
                    // Roles are updated without a connection scope or an audit record, unlike
                    // persons.
                    tRole role = roleService.GetById(recordId);
                    if (role == null)
                        throw new ArgumentException(Localization.RoleDoesNotExist);

                    role = ObjectPropertyValue.Set(role, columnName, newValue);
                    roleService.Update(role);
                    break;
                case "TicketStateCust":
                    // A missing ticket state is reported with its own localized message before the
                    // custom value is touched.
                    if (ticketStateService.GetById(recordId) == null)
                        throw new ArgumentException(Localization.TicketStateDoesNotExist);

                    customRecord.CustomTableName = "TicketStateCust";
                    customColumnsService.UpdateValues(customRecord, false, true);
                    break;
                default:
                    // The message includes the offending table name.
                    throw new ArgumentException(string.Format(Localization.UnrecognizedOrForbiddenTable, tableName));
            }
        }


        /// <summary>
        /// Returns single column from single record of database as string.
        /// </summary>
        /// <param name="recordId">ID of target record of table</param>
        /// <param name="tableName">Name of table, from where value is requested</param>
        /// <param name="columnName">Name of column, from where value is requested</param>
        public string ReadColumn(int recordId, string tableName, string columnName) {
            if (recordId <= 0)
                throw new ArgumentException("recordId");
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentException("tableName");
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentException("columnName");

            tPerson person;
            // For non-custom tables these stay null and empty, so the database culture is fetched
            // only when a custom table will use it.
            CultureInfo cultureInfo = null;
            var timezone = "";
            // The custom tables get the database culture and UTC zone for formatting.
            if (tableName == "tHdTicketCust" || tableName == "tPersonCust" || tableName == "TicketStateCust") {
                cultureInfo = dbRepository.GetCultureInfo();
                timezone = TimeZoneInfo.Utc.Id;
            }

            switch (tableName) {
                case "tHdTicket":
                    tHdTicket ticket = ticketService.GetById(recordId) ?? throw new ArgumentException(Localization.TicketDoesNotExist);
                    // Dates lose their seconds in this format: a time of 14:05:37 comes back as
                    // 14:05.
                    return GetPropertyValue(ticket, columnName, "yyyy-MM-dd HH:mm");
                case "tHdTicketCust":
                    if (ticketService.GetById(recordId) == null)
                        throw new ArgumentException(Localization.TicketDoesNotExist);
                    // The custom-column service formats with the database culture and the UTC zone
                    // id set above.
                    return customColumnsService.GetValueForEntity(tableName, columnName, recordId, locale: cultureInfo, timeZone: timezone).Value.ToString();
                case "TicketForeignKeyInfo":
                    // A pseudo-table resolved entirely by ticketService; no existence check is
                    // made here.
                    return ticketService.ForeignKeyInfo(recordId, columnName);
                case "tPerson":
                    try { person = personRepository.GetById(recordId) ?? throw new ArgumentException(Localization.UserDoesNotExist); }
                    catch { throw new ArgumentException(Localization.UserDoesNotExist); }
                    return GetPropertyValue(person, columnName, "yyyy-MM-dd HH:mm");
                case "tPersonCust":
                    // Only existence is checked; as in the other person branches, any lookup
                    // failure becomes UserDoesNotExist.
                    try { if (personRepository.GetById(recordId) == null) throw new ArgumentException(Localization.UserDoesNotExist); }
                    catch { throw new ArgumentException(Localization.UserDoesNotExist); }
                    return customColumnsService.GetValueForEntity(tableName, columnName, recordId, locale: cultureInfo, timeZone: timezone).Value.ToString();
                case "PersonForeignKeyInfo":
                    try { person = personRepository.GetById(recordId) ?? throw new ArgumentException(Localization.UserDoesNotExist); }
                    catch { throw new ArgumentException(Localization.UserDoesNotExist); }
                    // Only these three column names are accepted. Each follows a nullable foreign
                    // key, and a null key or a missing referenced record yields an empty string
                    // rather than an error.
                    switch (columnName) {
                        case "AccountName":
                            // The cast happens only after the null check, so it cannot fail on a
                            // missing id.
                            tAccount account = person.liAccountId == null ? null : accountRepository.GetById((int)person.liAccountId);
                            return account == null ? string.Empty : account.sAccount;
                        case "ManagerName":
                            tPerson manager = person.liPersonManagerPersonId == null ? null : personRepository.GetById((int)person.liPersonManagerPersonId);
                            return manager == null ? string.Empty : manager.sPerson;
                        case "DelegateName":
                            tPerson delegateObj = person.liPersonDelegatePersonId == null ? null : personRepository.GetById((int)person.liPersonDelegatePersonId);
                            return delegateObj == null ? string.Empty : delegateObj.sPerson;
                        default:
                            throw new ArgumentException(string.Format(Localization.UnrecognizedOrForbiddenColumn, columnName));
                    }
                case "tHdSection":
                    // Sections can be read here but not written by WriteColumn.
                    tHdSection section = sectionService.GetById(recordId) ?? throw new ArgumentException(Localization.SectionDoesNotExist);
                    return GetPropertyValue(section, columnName, "yyyy-MM-dd HH:mm");
                case "tRole":
                    tRole role = roleService.GetById(recordId) ?? throw new ArgumentException(Localization.RoleDoesNotExist);
                    return GetPropertyValue(role, columnName, "yyyy-MM-dd HH:mm");
                case "TicketStateCust":
                    if (ticketStateService.GetById(recordId) == null)
                        throw new ArgumentException(Localization.TicketStateDoesNotExist);
                    return customColumnsService.GetValueForEntity(tableName, columnName, recordId, locale: cultureInfo, timeZone: timezone).Value.ToString();
                default:
                    throw new ArgumentException(string.Format(Localization.UnrecognizedOrForbiddenTable, tableName));
            }
        }


        /// <summary>
        /// Returns string representation of property value. If property is DataTime or DataTime compatible type, it is converted via ToString() using defined format.
        /// Else via ToString().
        /// </summary>
        private string GetPropertyValue(object o, string name, string dateTimeFormat) {
            // Property lookup by name is case-sensitive. Both DateTime and DateTime? use the given
            // format, and any other type uses its plain ToString. A null value of either kind
            // returns null.
            PropertyInfo p = o.GetType().GetProperty(name) ?? throw new ArgumentException(Localization.DatabaseColumnDoesNotExist);
            if (p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(DateTime?)) {
                DateTime? d = (DateTime?)p.GetValue(o, null);
                if (!d.HasValue)
                    return null;
                return d.GetValueOrDefault().ToString(dateTimeFormat);
            }
            return p.GetValue(o, null)?.ToString();
        }


        /// <summary>
        /// Returns state of Full Text Search on MSSQL Server. 
        /// </summary>
        public bool IsFulltextSearchEnabled() {
            Log.Trace("");
            // TestFts throwing any exception means false. That result is what the 60-minute cache
            // entry holds, so a single failure keeps reporting false until the entry expires.
            return CacheUtil.GetOrCreateCachedItem("DbIsFtsEnabled", () => {
                try {
                    dbRepository.TestFts();
                }
                catch (Exception) {
                    return false;
                }
                return true;

            }, TimeSpan.FromMinutes(60), CacheUtil.SpecialCacheFlags.LocalOnly);
        }

        /// <summary>
        /// Returns info about DB - tenant ID, tenant name
        /// </summary>
        public tDb GetInfo() {
            Log.Debug("GetInfo");

            // Cached under its own key with lifetime argument 60; repeated calls within that span
            // do not reach the repository.
            return CacheUtil.GetOrCreateCachedItem("DbGetInfo_cache", () => {
                return dbRepository.GetInfo();
            }, 60);
        }

        public string GetDbHash() {
            Log.Trace("");
            // Not cached, so every call goes to the repository.
            return dbRepository.GetDbHash();
        }



        /// <summary>
        /// Returns information about SQL server instance.
        /// </summary>
        public async Task<SqlServerInfo> GetSqlServerInfoAsync(CancellationToken cancellationToken) {
            Log.Trace("");
            try {
                return await dbRepository.GetSqlServerInfoAsync(cancellationToken);
            }
            catch (Exception exc) when (exc is not OperationCanceledException) {
                Log.Error(exc, "Unable to get SQL Server info.");
                return new SqlServerInfo();
            }
        }
    }
}
