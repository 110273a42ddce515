/*
 * Manages stored SQL data queries: creating and updating them, deleting them, granting and
 * removing role and person permissions, and enabling or disabling them, writing an audit record
 * for most of these changes. A query's text can be split by the start and end tags into an init
 * section (before the start tag), a query section and a cleaning section (after the end tag).
 * Execute and GetDataQueryColumns hand these sections to the repository together with a declare
 * statement built from the variables found in the init section. Enabling a query and changing its
 * SQL both drop the cached column list and re-run the query, and any column error blocks enabling
 * or disables the query. CreateExample does its work inside one connection-scope transaction: it
 * saves the example under a unique name, grants system roles, writes default grid layouts for the
 * default-settings users and then tries to enable the query.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.DataQueries;
using Mimerex.WebApp.Models.Admin.DataQueries.Examples;
using static Mimerex.WebApp.Models.GroupMembers;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static Mimerex.API.Common.AuditLog;
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using static Mimerex.WebApp.Infrastructure.CacheIdUtils;
using static Mimerex.WebApp.Infrastructure.DataQueryHelper;
using static Mimerex.WebApp.Models.Admin.DataQueries.DataQueryExecuteGrid;

namespace Mimerex.WebApp.Service.Common
{
    public class DataQueryService : IDataQueryService
    {
        /// <summary>
        /// BASIC TAG
        /// </summary>
        const string QUERY_START = "[$query start$]";
        /// <summary>
        /// END TAG
        /// </summary>
        const string QUERY_END = "[$query end$]";

        /// <summary>
        /// Used by most methods here for persistence, permissions and execution of queries.
        /// </summary>
        private IDataQueryRepository dataQueryRepository;
        /// <summary>
        /// Used only to find the users who receive default grid layouts for new example queries.
        /// </summary>
        private IPersonRepository personRepository;
        public DataQueryService(IDataQueryRepository dataQueryRepository, IPersonRepository personRepository)
        {
            this.dataQueryRepository = dataQueryRepository;
            this.personRepository = personRepository;
        }
        /// <inheritdoc />
        public void AddPermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds)
        {
            // The query's id and name head the audit record, and pairs for each role and person
            // are appended after them.
            var dataQuery = dataQueryRepository.GetById(id);
            var logAuditRecord = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Query Id", dataQuery.id.ToString()),
                new KeyValuePair<string, string>("Query name", dataQuery.Name),
            };

            bool isGrantPermissions = false;
            if (roleIds != null)
            {
                // Zero ids are skipped only when building the audit details; the repository still
                // receives the full roleIds collection.
                foreach (var roleId in roleIds.Where(x => x != 0))
                {
                    var role = API.Common.Role.GetById(roleId);
                    logAuditRecord.Add(new KeyValuePair<string, string>("Group", role.sRole));
                    logAuditRecord.Add(new KeyValuePair<string, string>("Group Id", role.iRoleId.ToString()));
                }

                dataQueryRepository.AddPermissionRole(id, roleIds);
                isGrantPermissions = true;
            }
            if (personIds != null)
            {
                foreach (var personId in personIds.Where(x => x != 0))
                {
                    var person = API.Common.Person.GetById(personId);
                    logAuditRecord.Add(new KeyValuePair<string, string>("Person", person.sPerson));
                    logAuditRecord.Add(new KeyValuePair<string, string>("Person Id", person.iPersonId.ToString()));
                }

                dataQueryRepository.AddPermissionPerson(id, personIds);
                isGrantPermissions = true;
            }
            // An audit record is written whenever either collection was non-null, even if it was
            // empty. For example, roleIds = [] and personIds = null logs a record holding only the
            // query id and name.
            if (isGrantPermissions)
            {
                API.Common.AuditLog.LogAuditRecord(MessageType.DataQueryAccessGranted, logAuditRecord);

            }
        }

        /// <inheritdoc />
        public void CreateOrUpdate(API.Common.Model.Database.DataQuery model)
        {
            // The length check runs before any repository call, so a 256-character name is
            // rejected for both new and existing queries.
            if (model.Name.Length > 255)
            {
                throw new ArgumentOutOfRangeException(string.Format(Localization.StringMaxLength, Localization.Name, 255));
            }

            // Id 0 marks an unsaved query; it goes to Create, which also writes the creation audit
            // record.
            if (model.id == 0)
            {
                Create(model);
            }
            else
            {
                // The check receives the query's own id along with the name.
                if (dataQueryRepository.IsNameAlreadyUsed(model.id, model.Name))
                    throw new InvalidOperationException(Localization.DataQueryNameExists);

                // Only these five fields are copied onto the stored entity; the SQL text and
                // enabled state keep their stored values and are changed through UpdateQuery and
                // EnableOrDisable.
                var dataQuery = dataQueryRepository.GetById(model.id);
                dataQuery.Name = model.Name;
                dataQuery.Description = model.Description;
                dataQuery.Hidden = model.Hidden;
                dataQuery.ErrorMessage = model.ErrorMessage;
                dataQuery.ShowItemsInTotal = model.ShowItemsInTotal;

                dataQueryRepository.Update(dataQuery);
            }
        }
        private void Create(DataQuery model)
        {
            dataQueryRepository.Create(model);
            // Logging comes after the repository call, so the audit record reads model.id as it
            // stands once Create returns.
            LogNewDataQuery(model);
        }

        private void LogNewDataQuery(DataQuery model)
        {
            var logAuditRecord = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Query Id", model.id.ToString()),
                new KeyValuePair<string, string>("Query name", model.Name),
            };
            API.Common.AuditLog.LogAuditRecord(MessageType.DataQueryCreated, logAuditRecord);
        }

        /// <inheritdoc />
        public void Delete(IEnumerable<int> ids)
        {
            // Each id is handled on its own; ids with no stored query are skipped without an error
            // or audit record.
            foreach (int id in ids)
            {
                var dataQuery = dataQueryRepository.GetById(id);
                if (dataQuery != null)
                {
                    var logAuditRecord = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("Query Id", dataQuery.id.ToString()),
                        new KeyValuePair<string, string>("Query name", dataQuery.Name),
                    };
                    // Permissions are read including removed ones (the default), split by IsGroup
                    // into role ids and person ids, and deleted before the query itself.
                    var permissionsMembers = GetPermissions(id);
                    dataQueryRepository.DeletePermission(id, permissionsMembers.Where(x => x.IsGroup).Select(c => c.Id), permissionsMembers.Where(x => !x.IsGroup).Select(c => c.Id));

                    dataQueryRepository.Delete(id);
                    Mimerex.API.Common.AuditLog.LogAuditRecord(MessageType.DataQueryDeleted, logAuditRecord);
                }
            }
        }

        /// <inheritdoc />
        public void DeletePermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds)
        {
            var dataQuery = dataQueryRepository.GetById(id);
            var logAuditRecord = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Query Id", dataQuery.id.ToString()),
                new KeyValuePair<string, string>("Query name", dataQuery.Name),
            };
            // Zero ids are left out of the audit details, but the full collections are passed to
            // the repository afterwards.
            foreach (var roleId in roleIds.Where(x => x != 0))
            {
                var role = API.Common.Role.GetById(roleId);
                logAuditRecord.Add(new KeyValuePair<string, string>("Group", role.sRole));
                logAuditRecord.Add(new KeyValuePair<string, string>("Group Id", role.iRoleId.ToString()));
            }
            foreach (var personId in personIds.Where(x => x != 0))
            {
                var person = API.Common.Person.GetById(personId);
                logAuditRecord.Add(new KeyValuePair<string, string>("Person", person.sPerson));
                logAuditRecord.Add(new KeyValuePair<string, string>("Person Id", person.iPersonId.ToString()));
            }
            // The audit record is written before the permissions are removed.
            API.Common.AuditLog.LogAuditRecord(MessageType.DataQueryAccessDeleted, logAuditRecord);

            dataQueryRepository.DeletePermission(id, roleIds, personIds);
        }


        /// <inheritdoc />
        public void EnableOrDisable(IEnumerable<int> ids, bool enable)
        {
            // Errors are collected across all ids so that one failing query does not stop the rest
            // from being processed.
            bool queryCannotBeEnabled = false;

            foreach (int id in ids)
            {
                bool error = false;
                if (enable)
                {
                    // Enabling re-validates the stored SQL: the cached columns are dropped, the
                    // query is executed, and any column with HasError blocks enabling this id.
                    var dataQuery = dataQueryRepository.GetById(id);

                    CacheUtil.RemoveItem(DataQueryColumns(id));

                    var columns = Execute(id, dataQuery.SqlQuery);
                    error = columns.Any(x => x.HasError);
                }
                // Disabling is always applied; enabling is applied only when execution produced no
                // error.
                if (!enable || !error)
                {
                    dataQueryRepository.EnableOrDisable(id, enable);
                }
                queryCannotBeEnabled |= error;
            }

            // The exception comes after the loop, so queries that validated stay enabled. Example:
            // ids [1, 2] where 2 fails leaves 1 enabled, 2 unchanged, then throws.
            if (queryCannotBeEnabled)
            {
                throw new InvalidOperationException(Localization.QueryCannotBeEnabled);
            }
        }

        /// <inheritdoc />
        public DataQuery GetById(int id)
        {
            return dataQueryRepository.GetById(id);
        }
        /// <inheritdoc />
        public IEnumerable<Members> GetPermissions(int id, bool withRemoved = true)
        {
            return dataQueryRepository.GetPermissions(id, withRemoved);
        }
        /// <inheritdoc />
        public IEnumerable<DataQuery> GetQueriesForUser(int personId)
        {
            return dataQueryRepository.GetQueriesForUser(personId);
        }
        /// <inheritdoc />
        public bool IsNameAlreadyUsed(int? id, string name)
        {
            // Both null and empty names raise ArgumentNullException before the repository is
            // asked.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            return dataQueryRepository.IsNameAlreadyUsed(id, name);
        }
        /// <inheritdoc />
        public IEnumerable<ColumnTypes> UpdateQuery(int id, string query)
        {
            // Cached columns for this id are dropped before the new text is executed.
            CacheUtil.RemoveItem(DataQueryColumns(id));

            var columns = Execute(id, query);
            var errors = columns.Where(x => x.HasError);

            string errorsAsString = null;
            if (errors.Any())
            {
                // Error messages are joined with CRLF and stored as the query's error text; the
                // value stays null when execution succeeded.
                errorsAsString = string.Join("\r\n", errors.Select(c => c.ErrorMessage));
                dataQueryRepository.EnableOrDisable(id, false); //disable query if is not correct, other queries are called in context of saving
            }

            // The stored entity is read before UpdateQuery so the audit record can hold the old
            // SQL next to the new one.
            var oldDataQuery = dataQueryRepository.GetById(id);
            dataQueryRepository.UpdateQuery(id, query, errorsAsString);

            //audit log
            var logAuditRecord = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Query Id", oldDataQuery.id.ToString()),
                new KeyValuePair<string, string>("Query name", oldDataQuery.Name),
                new KeyValuePair<string, string>("Old query", oldDataQuery.SqlQuery),
                new KeyValuePair<string, string>("New query", query),
                new KeyValuePair<string, string>("Error", errorsAsString)
            };
            API.Common.AuditLog.LogAuditRecord(MessageType.DataQueryCriteriaChanged, logAuditRecord);

            // Only the columns flagged as errors are returned, so an empty result means the query
            // ran cleanly.
            return errors;
        }

        /// <summary>
        /// Runs a query text for validation. Empty text becomes a single error column without
        /// touching the repository. Otherwise the grid builds its select, default variables are
        /// substituted into it and it is passed as the "query" parameter, while the init section
        /// (with defaults substituted), its declare string and the cleaning section go to the
        /// repository separately.
        /// </summary>
        private IEnumerable<ColumnTypes> Execute(int id, string query)
        {
            try
            {
                if (string.IsNullOrEmpty(query))
                    throw new InvalidExpressionException(Localization.QueryIsNotDefined);
                var grid = new DataQueryExecuteGrid(query, id);
                var search = new DataQuerySaveSelectResponse(grid);
                search.BuildQuery();

                string initSection = EditQueryWithDefaultVariables(search.Query);
                search.WhereParameters.Add("query", initSection, DbType.String);
                var initialParameters = EditQueryWithDefaultVariables(ExtractInitSection(query));
                return dataQueryRepository.Execute(initialParameters, FormatVariablesIntoDeclare(initialParameters), ExtractCleaningSection(query), search.WhereParameters);
            }
            catch (InvalidExpressionException ex)
            {
                return new List<ColumnTypes>() { new ColumnTypes() { ErrorMessage = ex.Message, HasError = true } };
            }
        }

        /// <summary>
        /// Save example query into DB, insert data into audit log table, add roles (IT admin and source employee approver, or IT support) and then enabled it
        /// </summary>
        /// <param name="model"></param>
        public int CreateExample(DataQuery model)
        {
            // All steps share one connection-scope transaction, and the commit is reached only
            // after every step has returned.
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                // When examples with the same name exist, the count plus one is appended. Example:
                // two existing "X" examples make the new one "X 3"; a count of 0 leaves the name
                // unchanged.
                int iWithSameName = dataQueryRepository.ExampleCountWithSameName(model.Name);
                if (iWithSameName > 0)
                {
                    iWithSameName++;
                    model.Name = string.Format("{0} {1}", model.Name, iWithSameName.ToString());
                }

                dataQueryRepository.CreateNewExample(model);
                LogNewDataQuery(model);

                List<int> listOfSystemRoleIds = new List<int>();
                // Which system roles are granted depends on whether the final name contains the
                // localized HW or SW scan detail names.
                if (model.Name.Contains(Localization.HWScanDetails) || model.Name.Contains(Localization.SwScanDetails))
                {
                    listOfSystemRoleIds.Add(API.Common.Role.GetSystemRole(BehaviorId.ITAdmin).iRoleId);
                    listOfSystemRoleIds.Add(API.Common.Role.GetSystemRole(BehaviorId.ApproverSourceEmployee).iRoleId); //HW A SW scan are only example available for source employee;
                }
                else
                {
                    listOfSystemRoleIds.Add(API.Common.Role.GetSystemRole(BehaviorId.ITSupport).iRoleId);
                }

                // Person ids are null, so only the role branch of AddPermission runs and its audit
                // record is written.
                AddPermission(model.id, listOfSystemRoleIds, null);
                // Default grid layouts are written only for object log and diagnostics log
                // examples; each example class supplies the extra attributes for specific columns.
                if (model.Name.Contains(Localization.ObjectLogName))
                {
                    IEnumerable<ColumnTypes> cls = GetDataQueryColumns(model.SqlQuery, model.id);
                    SaveDefaultStateString(model.id, cls, ObjectLogExample.ColumnAttributesForDefaultStateString(cls));
                }
                else if (model.Name.Contains(Localization.DiagnosticsLogName))
                {
                    IEnumerable<ColumnTypes> cls = GetDataQueryColumns(model.SqlQuery, model.id);
                    SaveDefaultStateString(model.id, cls, DiagnosticsLogExample.ColumnAttributesForDefaultStateString(cls));
                }
                // A failure to enable is swallowed so the example is still committed, left
                // disabled with its execution errors.
                try { EnableOrDisable(new List<int>() { model.id }, true); } catch (InvalidOperationException) { }

                scope.CommitTransaction();
                return model.id;
            }
        }

        /// <summary>
        /// The state string is composed once and then written for each user returned as a
        /// default-settings user.
        /// </summary>
        private void SaveDefaultStateString(int queryId, IEnumerable<ColumnTypes> columns, Dictionary<ColumnTypes, string> columnSpecialAttributes)
        {
            string stateString = ComposeStateString(ColumnString(columns, columnSpecialAttributes));
            var users = personRepository.GetDefaultSettingsUsers();
            users.ToList().ForEach(u => SaveDefaultStateString(queryId, stateString, u.iPersonId));
        }
        /// <summary>
        /// Wraps the column markup in a fixed grid state template whose view is named after
        /// Localization.Basic. The escape sequences must stay exactly as written, since
        /// ColumnString emits the same ones.
        /// </summary>
        public string ComposeStateString(string columnString)
        {
            string viewContent = $"<View View=/q{Localization.Basic}/q Filter=/q1/q>{columnString}<//View>";
            string defaultState = $"#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0,33/q AutoRefresh=/q0/q AutoRefreshPeriod=/q30/q FindFlags=/q1/q><Tree Tree=/qBasic tree/q TreeTemplateId=/q0/q Selected=/q1/q //>{viewContent}<//GridCtrl><//State>;";
            return defaultState;
        }
        /// <summary>
        /// The same state is written under two profile names, so the result grid and the execute
        /// grid start with identical layouts.
        /// </summary>
        private void SaveDefaultStateString(int queryId, string stateString, int personId)
        {
            CreateDefaultStateString(queryId, "Admin\\DataQueryResultGrid", stateString, personId);
            CreateDefaultStateString(queryId, "Admin\\DataQueryExecuteGrid", stateString, personId);
        }
        private void CreateDefaultStateString(int queryId, string profileName, string stateString, int personId)
        {
            // The profile key ends with the profile name and query id, e.g. query 7 gives
            // ...\Layout\Admin\DataQueryResultGrid_7.
            API.Common.Model.Database.ProfileValue.InsertOrUpdate(personId, $@"Software\ALC\Service Desk\Layout\{profileName}_{queryId}", stateString, null, false);
        }

        private string ColumnString(IEnumerable<ColumnTypes> queryColumns, Dictionary<ColumnTypes, string> columnSpecialAttributes)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ColumnTypes q in queryColumns)
            {
                // NVarChar columns get width 200 and all others 100; ColumnId comes from the
                // column's Order.
                int width = q.DbType == SqlDbType.NVarChar ? 200 : 100;
                // The lookup uses the ColumnTypes instance as the key, so a match depends on how
                // ColumnTypes compares for equality.
                if (columnSpecialAttributes.TryGetValue(q, out string specialAttribute))
                {
                    sb.Append($"<Column ColumnId=/q{q.Order}/q Visible=/q1/q Width=/q{width}/q {specialAttribute}//>");
                }
                else
                {
                    sb.Append($"<Column ColumnId=/q{q.Order}/q Visible=/q1/q Width=/q{width}/q//>");
                }
            }

            return sb.ToString();
        }
        /// <summary>
        /// The init and query sections are rewritten by EditedQueryForColumns using the query id;
        /// the cleaning section is passed unchanged, and the declare string is built from the
        /// rewritten init section.
        /// </summary>
        public IEnumerable<ColumnTypes> GetDataQueryColumns(string customQuery, int customId)
        {
            string initSection = EditedQueryForColumns(ExtractInitSection(customQuery), customId);
            string query = EditedQueryForColumns(ExtractQuerySection(customQuery), customId);
            string queryClean = ExtractCleaningSection(customQuery);
            return dataQueryRepository.GetDataQueryColumns(initSection, FormatVariablesIntoDeclare(initSection), query, queryClean);
        }

        /// <summary>
        /// extract a query section from in between [$query start$] and [$query end$]
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public string ExtractQuerySection(string query)
        {
            if (string.IsNullOrEmpty(query))
                return query;
            // Example: "declare @a int [$query start$] select @a [$query end$] drop" yields
            // "select @a". If a tag is missing or the end tag comes before the start tag, the
            // whole text is returned.
            int startIndex = query.IndexOf(QUERY_START);
            int endIndex = query.IndexOf(QUERY_END);
            if (startIndex >= 0 && endIndex > startIndex)
            {
                return query.Substring(startIndex + QUERY_START.Length, endIndex - (startIndex + QUERY_START.Length)).Trim();
            }
            return query;
        }
        /// <summary>
        /// extract a init section which is before a tag [$query start$]
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public string ExtractInitSection(string query)
        {
            if (string.IsNullOrEmpty(query))
                return query;
            // Without a start tag the init section is empty, while ExtractQuerySection then
            // returns the whole text.
            int startIndex = query.IndexOf(QUERY_START);
            if (startIndex >= 0)
            {
                return query.Substring(0, startIndex).Trim();
            }
            return string.Empty;
        }
        /// <summary>
        /// extract a clean section which is next to the tag [$query end$]
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public string ExtractCleaningSection(string query)
        {
            if (string.IsNullOrEmpty(query))
                return query;
            // Everything after the first end tag, trimmed, is the cleaning section; without the
            // tag it is empty.
            int endIndex = query.IndexOf(QUERY_END);
            if (endIndex >= 0)
            {
                return query.Substring(endIndex + QUERY_END.Length).Trim();
            }
            return string.Empty;
        }
        public string FormatVariablesIntoDeclare(string initSection)
        {
            // Matches @name followed by whitespace, an optional "as", and a type word with an
            // optional parenthesised size such as nvarchar(50).
            Regex regex = new Regex(@"@(?<name>\w+)\s+(?:as\s+)?(?<type>\w+(?:\([^)]+\))?)",
                RegexOptions.IgnoreCase);

            MatchCollection matches = regex.Matches(initSection);

            // With no variables an empty string is returned instead of a declare statement.
            if (matches.Count == 0)
                return string.Empty;

            List<string> variables = new List<string>();
            List<string> declarations = new List<string>();

            foreach (Match match in matches)
            {
                var name = match.Groups["name"].Value;
                var type = match.Groups["type"].Value;

                // Only the first occurrence of each name is kept (compared case-sensitively),
                // along with the type found there.
                if (!variables.Contains(name))
                {
                    variables.Add(name);
                    declarations.Add($"@{name} {type}");
                }
            }

            // Example: "@from datetime, @top as int" gives "declare @params nvarchar(max) =
            // N'@from datetime,@top int';".
            return $"declare @params nvarchar(max) = N'{string.Join(",", declarations)}';";
        }
    }
}
