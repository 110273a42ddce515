/*
 * Reads and writes single column values of records in a fixed set of tables, where both the table
 * and the column are chosen by name at run time. WriteColumn and ReadColumn check their arguments
 * and then switch on the table name. Base tables are read through reflection on the entity, or
 * updated through the matching service. Custom tables go through the custom-columns service, and a
 * few foreign keys are resolved into readable names. A few probes of the database itself are also
 * exposed, and the full-text check and the database info are cached.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model.View;
using Mimerex.API.SD.Repository;
using Mimerex.API.SD.Service;
using Mimerex.API.SD.Service.Implementation;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;



namespace Mimerex.API.Common.Service.Implementation
{
    class DatabaseService : ServiceBase, IDatabaseService
    {
        /// <summary>
        /// All collaborators come in through the constructor and are readonly, so the service holds
        /// no mutable state of its own between calls.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly IPersonService personService;
        private readonly IRoleService roleService;
        private readonly ITenantLogService tenantLogService;
        private readonly Mimerex.API.SD.Service.ITicketService ticketService;
        private readonly Mimerex.API.Common.Repository.IPersonRepository personRepository;
        private readonly Mimerex.API.SD.Service.ISectionService sectionService;
        private readonly ICustomColumnsService customColumnsService;
        private readonly Mimerex.API.SD.Repository.IAccountRepository accountRepository;
        private readonly Mimerex.API.Common.Repository.IDbRepository dbRepository;
        private readonly ITicketStateService ticketStateService;

        public DatabaseService(IDbContext dbContext,
                               IPersonService personService,
                               IRoleService roleService,
                               ITenantLogService tenantLogService,
                               Mimerex.API.SD.Service.ITicketService ticketService,
                               Mimerex.API.Common.Repository.IPersonRepository personRepository,
                               Mimerex.API.SD.Service.ISectionService sectionService,
                               ICustomColumnsService customColumnsService,
                               Mimerex.API.SD.Repository.IAccountRepository accountRepository,
                               Mimerex.API.Common.Repository.IDbRepository tdbRepository,
                               ITicketStateService ticketStateService)
        {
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
            // The constructor parameter is named tdbRepository but is stored in the dbRepository
            // field used by ReadColumn and the database probes.
            this.dbRepository = tdbRepository;
            this.ticketStateService = ticketStateService;
        }

        /// <summary>
        /// Writes newValue into columnName of the record recordId in tableName, choosing the write
        /// path from the table name. Base tables are changed through their service and custom
        /// tables through customColumnsService. Any table name not matched exactly, including a
        /// difference in case, ends in an ArgumentException.
        /// </summary>
        public void WriteColumn(int recordId, string tableName, string columnName, string newValue, Database.ValueDataType newValueDataType = Database.ValueDataType.Default)
        {
            // Ids must be positive and both names non-empty, and these checks run before any
            // lookup. For example, a recordId of 0 fails here without touching the database.
            if (recordId <= 0)
                throw new ArgumentException("recordId");
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentException("tableName");
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentException("columnName");

            // The single-column model is built for every table but only the custom-table cases use
            // it. Those cases set its CustomTableName before passing it on.
            ColumnValue columnValue = new ColumnValue
            {
                ColumnName = columnName,
                Value = newValue,
                DataType = newValueDataType
            };
            CustomColumnsModel model = new CustomColumnsModel
            {
                EntityId = recordId,
                ColumnValues = [columnValue]
            };

            // this *could* work generically for any possible table, but at the moment we only need to support a few
            switch (tableName)
            {
                case "tHdTicket":
                    // The plain ticket table is handed straight to the ticket service with the raw
                    // string value. No existence check is made here, unlike the custom ticket
                    // case.
                    ticketService.UpdateColumnValue(recordId, columnName, newValue);
                    break;

                case "tHdTicketCust":
                    // The ticket must exist before its custom row is written, so a missing ticket
                    // gives the localized TicketDoesNotExist error rather than a custom-columns
                    // failure.
                    if (ticketService.GetById(recordId) == null)
                        throw new ArgumentException(Resources.Localization.TicketDoesNotExist);

                    model.CustomTableName = "tHdTicketCust";
                    customColumnsService.UpdateValues(model, false, true, recordId);
                    break;

                case "tPerson":
                    Database.tPerson person;
                    // The catch turns any failure of the lookup, including the null case thrown
                    // inside the try, into the same UserDoesNotExist error. Callers therefore
                    // cannot tell a missing user from a repository error.
                    try
                    {
                        person = personRepository.GetById(recordId) ?? throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }
                    catch
                    {
                        throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }

                    using (var scope = this.dbContext.GetScope())
                    {
                        // The audit record, the property change and the person update all run
                        // inside one transaction scope. The scope is committed only after
                        // personService.Update returns.
                        scope.BeginTransaction();
                        // The old value is read by reflection as a string. An unknown column name
                        // throws DatabaseColumnDoesNotExist here, before anything is logged or
                        // changed.
                        var oldValue = (person.GetType().GetProperty(columnName) ?? throw new ArgumentException(Resources.Localization.DatabaseColumnDoesNotExist)).GetValue(person, null)?.ToString();
                        // An audit entry is written only when the string forms differ. A null old
                        // value and an empty newValue count as different, so that case is logged.
                        if (oldValue != newValue)
                        {
                            var auditServerParameters = new List<KeyValuePair<string, string>>
                                {
                                    new KeyValuePair<string,string>("ID", recordId.ToString()),
                                    new KeyValuePair<string, string>("Property name", columnName),
                                    new KeyValuePair<string,string>("Original newValue", oldValue),
                                    new KeyValuePair<string,string>("New newValue", newValue)
                                };
                            this.tenantLogService.LogAuditRecord(Mimerex.API.Common.Model.AuditLog.MessageType.PersonChange, auditServerParameters, blockEditLock: true);
                        }
                        // ObjectPropertyValue.Set applies the new string value to the named
                        // property, and its result replaces the person reference before the
                        // update.
                        person = ObjectPropertyValue.Set(person, columnName, newValue);
                        personService.Update(person);
                        scope.CommitTransaction();
                    }
                    break;

                case "tPersonCust":
                    try
                    {
                        // Only the existence of the person matters here, so the result is
                        // discarded. A null result and a lookup failure both surface as
                        // UserDoesNotExist.
                        _ = this.personRepository.GetById(recordId) ?? throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }
                    catch
                    {
                        throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }

                    model.CustomTableName = "tPersonCust";
                    this.customColumnsService.UpdateValues(model, true, true);
                    break;

                case "tRole":
                    // Roles have no try/catch around the lookup, so repository exceptions
                    // propagate unchanged and only a null result is mapped to RoleDoesNotExist. No
                    // audit entry or transaction scope is used on this path.
                    Database.tRole role = roleService.GetById(recordId) ?? throw new ArgumentException(Resources.Localization.RoleDoesNotExist);
                    role = ObjectPropertyValue.Set(role, columnName, newValue);
                    roleService.Update(role);
                    break;

                case "TicketStateCust":
                    if (ticketStateService.GetById(recordId) == null)
                        throw new ArgumentException(Resources.Localization.TicketStateDoesNotExist);

                    model.CustomTableName = "TicketStateCust";
                    customColumnsService.UpdateValues(model, false, true);
                    break;

                default:
                    throw new ArgumentException(string.Format(Resources.Localization.UnrecognizedOrForbiddenTable,tableName));
            }
        }

        /// <summary>
        /// Returns the named column of one record as a string, using the same table-name dispatch
        /// as WriteColumn. It also accepts two pseudo tables that resolve foreign keys and
        /// tHdSection, none of which WriteColumn accepts.
        /// </summary>
        public string ReadColumn(int recordId, string tableName, string columnName)
        {
            if (recordId <= 0)
                throw new ArgumentException("recordId");
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentException("tableName");
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentException("columnName");

            Database.tPerson person;
            CultureInfo ci = null;
            string tzId = "";
            // Culture and time zone are looked up only for the three custom tables. For every
            // other table ci stays null and tzId stays empty, and neither is used.
            if (tableName == "tHdTicketCust" || tableName == "tPersonCust" || tableName == "TicketStateCust")
            {
                ci = dbRepository.GetCultureInfo();
                // Custom values are read with the UTC zone id, whatever the time zone of the
                // caller.
                tzId = TimeZoneInfo.Utc.Id;
            }

            switch (tableName)
            {
                case "tHdTicket":
                    Database.tHdTicket ticket = ticketService.GetById(recordId) ?? throw new ArgumentException(Resources.Localization.TicketDoesNotExist);
                    return GetPropertyValue(ticket, columnName, "yyyy-MM-dd HH:mm");

                case "tHdTicketCust":
                    if (ticketService.GetById(recordId) == null)
                        throw new ArgumentException(Resources.Localization.TicketDoesNotExist);
                    return customColumnsService.GetValueForEntity(tableName, columnName, recordId, ci, tzId, "yyyy-MM-dd HH:mm", false, true, false).Value.ToString();

                case "TicketForeignKeyInfo":
                    // Foreign-key info for tickets is passed to the ticket service without an
                    // existence check or column validation here.
                    return ticketService.ForeignKeyInfo(recordId, columnName);

                case "tPerson":
                    try
                    {
                        person = personRepository.GetById(recordId) ?? throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }
                    catch
                    {
                        throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }
                    return GetPropertyValue(person, columnName, "yyyy-MM-dd HH:mm");

                case "tPersonCust":
                    try
                    {
                        if (personRepository.GetById(recordId) == null)
                            throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }
                    catch
                    {
                        throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }
                    return customColumnsService.GetValueForEntity(tableName, columnName, recordId, ci, tzId, "yyyy-MM-dd HH:mm", false, true, false).Value.ToString();

                case "PersonForeignKeyInfo":
                    try
                    {
                        person = personRepository.GetById(recordId) ?? throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }
                    catch
                    {
                        throw new ArgumentException(Resources.Localization.UserDoesNotExist);
                    }

                    // Each foreign-key column maps to one related lookup. A null key on the
                    // person, or a related record that is not found, yields an empty string rather
                    // than an error.
                    switch (columnName)
                    {
                        case "AccountName":
                            var account = person.liAccountId != null ? accountRepository.GetById(person.liAccountId.Value) : null;
                            return account?.sAccount ?? string.Empty;
                        case "ManagerName":
                            var mgr = person.liPersonManagerPersonId != null ? personRepository.GetById(person.liPersonManagerPersonId.Value) : null;
                            return mgr?.sPerson ?? string.Empty;
                        case "DelegateName":
                            var del = person.liPersonDelegatePersonId != null ? personRepository.GetById(person.liPersonDelegatePersonId.Value) : null;
                            return del?.sPerson ?? string.Empty;
                        default:
                            throw new ArgumentException(string.Format(Resources.Localization.UnrecognizedOrForbiddenColumn, columnName));
                    }

                case "tHdSection":
                    // Sections are readable but not writable, since WriteColumn has no tHdSection
                    // case.
                    Database.tHdSection section = sectionService.GetById(recordId) ?? throw new ArgumentException(Resources.Localization.SectionDoesNotExist);
                    return GetPropertyValue(section, columnName, "yyyy-MM-dd HH:mm");

                case "tRole":
                    Database.tRole role = roleService.GetById(recordId) ?? throw new ArgumentException(Resources.Localization.RoleDoesNotExist);
                    return GetPropertyValue(role, columnName, "yyyy-MM-dd HH:mm");

                case "TicketStateCust":
                    if (ticketStateService.GetById(recordId) == null)
                        throw new ArgumentException(Resources.Localization.TicketStateDoesNotExist);

                    return customColumnsService.GetValueForEntity(tableName, columnName, recordId, ci, tzId, "yyyy-MM-dd HH:mm", false, true, false).Value.ToString();

                default:
                    throw new ArgumentException(string.Format(Resources.Localization.UnrecognizedOrForbiddenTable, tableName));
            }
        }

        /// <summary>
        /// Reads the public property called name by reflection and turns it into a string. The
        /// lookup is case-sensitive, so "spERSON" would not match a property named sPerson and
        /// would throw DatabaseColumnDoesNotExist.
        /// </summary>
        private string GetPropertyValue(object o, string name, string dateTimeFormat)
        {
            PropertyInfo info = o.GetType().GetProperty(name) ?? throw new ArgumentException(Resources.Localization.DatabaseColumnDoesNotExist);
            // DateTime and nullable DateTime are formatted with dateTimeFormat instead of the
            // default ToString. With "yyyy-MM-dd HH:mm" this gives a four-digit year, month, day,
            // a 24-hour hour and minutes, with no seconds.
            if (info.PropertyType == typeof(DateTime) || info.PropertyType == typeof(DateTime?))
            {
                DateTime? dateTime = (DateTime?)info.GetValue(o, null);
                // A date property that holds no value returns null, not an empty string.
                if (!dateTime.HasValue)
                    return null;
                return dateTime.Value.ToString(dateTimeFormat);
            }
            // Other types use their own ToString, and a null value returns null.
            return info.GetValue(o, null)?.ToString();
        }

        /// <summary>
        /// Reports whether full-text search works by running a test query rather than reading a
        /// setting.
        /// </summary>
        public bool IsFulltextSearchEnabled()
        {
            Log.Trace("");
            return CacheUtil.GetOrCreateCachedItem("DbIsFtsEnabled", () =>
            {
                try
                {
                    // Any exception from the probe means disabled, so a connection error also
                    // reads as false.
                    dbRepository.TestFts();
                }
                catch (Exception)
                {
                    return false;
                }
                // The result is cached under DbIsFtsEnabled with a 60-minute lifetime and the
                // LocalOnly flag. A change in full-text support is therefore seen only after the
                // cached entry is gone.
                return true;
            }, TimeSpan.FromMinutes(60), CacheUtil.SpecialCacheFlags.LocalOnly);
        }

        public Database.tDb GetInfo()
        {
            Log.Debug("GetInfo");
            // The database info is cached under DbGetInfo_cache, and the repository is called only
            // when no cached item exists.
            return Mimerex.API.Utils.CacheUtil.GetOrCreateCachedItem("DbGetInfo_cache", () => dbRepository.GetInfo(), 60);
        }

        public string GetDbHash()
        {
            Log.Trace("");
            // The hash is not cached, so every call goes to the repository.
            return dbRepository.GetDbHash();
        }
    }
}
