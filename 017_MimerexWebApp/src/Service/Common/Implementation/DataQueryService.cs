/*
 * Manages stored SQL data queries: creating, renaming, deleting, enabling after a test run,
 * granting and revoking role and person permissions, and writing an audit record for each change.
 * Query text is split by two marker strings into an init section, a query section and a cleaning
 * section. Variables declared in the init section become a single declare statement, which goes to
 * the repository with the sections for execution or column discovery. CreateExample runs in one
 * transaction: it makes the name unique, grants default roles, may write a default grid layout for
 * each default-settings user, and tries to enable the query, keeping it disabled if the test run
 * fails.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.DataQueries;
using Mimerex.WebApp.Models.Admin.DataQueries.Examples;
using static Mimerex.WebApp.Models.GroupMembers;
using Mimerex.WebApp.Repository.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static Mimerex.API.Common.AuditLog;
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API.Utils;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class DataQueryService : IDataQueryService
    {
        /// <summary>
        /// Markers that bound the query section: text before QUERY_START is the init section and
        /// text after QUERY_END is the cleaning section.
        /// </summary>
        private string QUERY_START = "[$query start$]";
        private string QUERY_END = "[$query end$]";
        /// <summary>
        /// Each service instance creates its own repositories; the fields are public, so they can
        /// be reassigned after construction.
        /// </summary>
        public IDataQueryRepository dataQueryRepository = new DataQueryRepository();
        public IPersonRepository personRepository = new PersonRepository();

        /// <summary>
        /// Each non-zero role or person id adds a name and id pair to the audit record, but the
        /// repository gets the unfiltered list. Example: roleIds {0, 5} with personIds null gives
        /// one Group pair for role 5, a call to AddPermissionRole(id, {0, 5}) and one audit record.
        /// If both lists are null, nothing is stored or logged.
        /// </summary>
        public void AddPermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds)
        {
            DataQuery dataQuery = dataQueryRepository.GetById(id);
            List<KeyValuePair<string, string>> propertyValues = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Query Id", dataQuery.id.ToString()),
                new KeyValuePair<string, string>("Query name", dataQuery.Name)
            };

            bool logAuditRecord = false;
            if (roleIds != null)
            {
                foreach (int roleId in roleIds.Where(x => x != 0))
                {                    
                    tRole role = Role.GetById(roleId);
                    propertyValues.Add(new KeyValuePair<string, string>("Group", role.sRole));
                    propertyValues.Add(new KeyValuePair<string, string>("Group Id", role.iRoleId.ToString()));
                }
                dataQueryRepository.AddPermissionRole(id, roleIds);
                logAuditRecord = true;
            }
            if (personIds != null)
            {
                foreach (int personId in personIds.Where(x => x != 0))
                {
                    tPerson person = Person.GetById(personId);
                    propertyValues.Add(new KeyValuePair<string, string>("Person", person.sPerson));
                    propertyValues.Add(new KeyValuePair<string, string>("Person Id", person.iPersonId.ToString()));
                }
                dataQueryRepository.AddPermissionPerson(id, personIds);
                logAuditRecord = true;
            }
            if (logAuditRecord)
            {
                LogAuditRecord(MessageType.QueryPermissionAdded, propertyValues);
            }
        }

        /// <summary>
        /// A name over 255 characters is rejected before any lookup; id 0 selects the create path,
        /// and any other id updates the stored record.
        /// </summary>
        public void CreateOrUpdate(DataQuery model)
        {
            if (model.Name.Length > 255)
            {
                throw new ArgumentOutOfRangeException(string.Format(Resources.Localization.StringMaxLength, Resources.Localization.Name, 255));
            }

            if (model.id == 0)
            {
                Create(model);
            }
            else
            {
                if (dataQueryRepository.IsNameAlreadyUsed(model.id, model.Name))
                {
                    throw new InvalidOperationException(Resources.Localization.DataQueryNameExists);
                }
                // Only these five fields are copied onto the stored record, so the query text and
                // the enabled flag keep their stored values; the text changes through UpdateQuery.
                DataQuery dataQuery = dataQueryRepository.GetById(model.id);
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
            LogNewDataQuery(model);
        }

        private void LogNewDataQuery(DataQuery model)
        {
            List<KeyValuePair<string, string>> propertyValues = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Query Id", model.id.ToString()),
                new KeyValuePair<string, string>("Query name", model.Name)
            };
            LogAuditRecord(MessageType.DataQueryNew, propertyValues);
        }

        /// <summary>
        /// Ids with no stored query are skipped. For each found query, all its group and person
        /// permissions are removed first, then the query itself, then the removal is logged.
        /// </summary>
        public void Delete(IEnumerable<int> ids)
        {
            foreach (var id in ids)
            {
                DataQuery dataQuery = dataQueryRepository.GetById(id);
                if (dataQuery != null)
                {
                    List<KeyValuePair<string, string>> propertyValues = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("Query Id", dataQuery.id.ToString()),
                        new KeyValuePair<string, string>("Query name", dataQuery.Name)
                    };

                    var members = GetPermissions(id);
                    dataQueryRepository.DeletePermission(id, members.Where(x => x.IsGroup).Select(c => c.Id), members.Where(x => !x.IsGroup).Select(c => c.Id));

                   
                    dataQueryRepository.Delete(id);
                    LogAuditRecord(MessageType.DataQueryRemoved, propertyValues);
                }
            }
        }

        /// <summary>
        /// Both lists are enumerated without a null check, so callers must pass non-null lists,
        /// even empty ones. Unlike AddPermission, the audit record is written before the repository
        /// removes the permissions.
        /// </summary>
        public void DeletePermission(int id, IEnumerable<int> roleIds, IEnumerable<int> personIds)
        {
            DataQuery dataQuery = dataQueryRepository.GetById(id);
            List<KeyValuePair<string, string>> propertyValues = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Query Id", dataQuery.id.ToString()),
                new KeyValuePair<string, string>("Query name", dataQuery.Name)
            };
            foreach (int roleId in roleIds.Where(x => x != 0))
            {
                tRole role = Role.GetById(roleId);
                propertyValues.Add(new KeyValuePair<string, string>("Group", role.sRole));
                propertyValues.Add(new KeyValuePair<string, string>("Group Id", role.iRoleId.ToString()));
            }
            foreach (int personId in personIds.Where(x => x != 0))
            {
                tPerson person = Person.GetById(personId);
                propertyValues.Add(new KeyValuePair<string, string>("Person", person.sPerson));
                propertyValues.Add(new KeyValuePair<string, string>("Person Id", person.iPersonId.ToString()));
            }

            LogAuditRecord(MessageType.QueryPermissionDeleted, propertyValues);
            dataQueryRepository.DeletePermission(id, roleIds, personIds);
        }

        /// <summary>
        /// Disabling is applied to every id. Enabling first test-runs the stored SQL and enables
        /// only queries whose columns show no error. Every id is handled before one exception
        /// reports any failure. Example: ids {3, 4} where 4 fails: 3 is enabled, 4 stays as it was,
        /// then InvalidOperationException is thrown.
        /// </summary>
        public void EnableOrDisable(IEnumerable<int> ids, bool enable)
        {
            bool queryCannotBeEnabled = false;
            foreach (var id in ids)
            {
                bool hasError = false;
                if (enable)
                {
                    DataQuery dataQuery = dataQueryRepository.GetById(id);
                    // The cached column entry for the query is dropped before the test run;
                    // UpdateQuery does the same before executing new text.
                    CacheUtil.RemoveItem(CacheIdUtils.DataQueryColumns(id));
                    IEnumerable<ColumnTypes> columns = Execute(id, dataQuery.SqlQuery);
                    hasError = columns.Any(x => x.HasError);
                }

                if (!enable || !hasError)
                {
                    dataQueryRepository.EnableOrDisable(id, enable);
                }
                queryCannotBeEnabled |= hasError;
            }
            if (queryCannotBeEnabled)
            {
                throw new InvalidOperationException(Resources.Localization.QueryCannotBeEnabled);
            }
        }

        public DataQuery GetById(int id)
        {
            return dataQueryRepository.GetById(id);
        }

        public IEnumerable<Members> GetPermissions(int id, bool withRemoved = true)
        {
            return dataQueryRepository.GetPermissions(id, withRemoved);
        }

        public IEnumerable<DataQuery> GetQueriesForUser(int personId)
        {
            return dataQueryRepository.GetQueriesForUser(personId);
        }

        /// <summary>
        /// A null or empty name throws ArgumentNullException in both cases; id is passed on
        /// unchanged, including null.
        /// </summary>
        public bool IsNameAlreadyUsed(int? id, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            return dataQueryRepository.IsNameAlreadyUsed(id, name);
        }

        /// <summary>
        /// Runs the new text first. If any column reports an error, the messages are joined with
        /// CRLF, the query is disabled, and the joined text is stored with the new SQL. The
        /// returned sequence holds only the error columns and is empty on success; it is a deferred
        /// filter over columns.
        /// </summary>
        public IEnumerable<ColumnTypes> UpdateQuery(int id, string query)
        {
            CacheUtil.RemoveItem(CacheIdUtils.DataQueryColumns(id));
            IEnumerable<ColumnTypes> columns = Execute(id, query);
            IEnumerable<ColumnTypes> errors = columns.Where(x => x.HasError);
            string error = null;
            if (errors.Any())
            {
                error = string.Join("\r\n", errors.Select(c => c.ErrorMessage));
                dataQueryRepository.EnableOrDisable(id, false);
            }
            // Read before UpdateQuery so that SqlQuery still holds the old text for the audit
            // record's Old query entry.
            DataQuery dataQuery = dataQueryRepository.GetById(id);
            dataQueryRepository.UpdateQuery(id, query, error);

            List<KeyValuePair<string, string>> propertyValues = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Query Id", dataQuery.id.ToString()),
                new KeyValuePair<string, string>("Query name", dataQuery.Name),
                new KeyValuePair<string, string>("Old query", dataQuery.SqlQuery),
                new KeyValuePair<string, string>("New query", query),
                new KeyValuePair<string, string>("Error", error)
            };
            LogAuditRecord(MessageType.DataQueryChanged, propertyValues);
            return errors;
        }

        /// <summary>
        /// Builds the grid select from the full text, fills in default variables and passes the
        /// result as the query parameter. The edited init section, its declare statement and the
        /// unedited cleaning section go to the repository along with it. An empty query, or any
        /// InvalidExpressionException raised while building, becomes a one-item error result.
        /// </summary>
        private IEnumerable<ColumnTypes> Execute(int id, string query)
        {
            try
            {
                if (string.IsNullOrEmpty(query))
                {
                    throw new System.Data.InvalidExpressionException(Localization.QueryIsNotDefined);
                }
                var dummy = new DataQueryExecuteGrid(query, id);
                var queryCreator = new DataQueryExecuteGrid.DataQuerySaveSelectResponse(dummy);
                // BuildQuery has to run first, because _query and _whereParameters are read from
                // queryCreator right after it.
                queryCreator.BuildQuery();

                string editedSelectCommandText = DataQueryHelper.EditQueryWithDefaultVariables(queryCreator._query);
                queryCreator._whereParameters.Add("query", editedSelectCommandText, System.Data.DbType.String);

                var editedInitSection = DataQueryHelper.EditQueryWithDefaultVariables(ExtractInitSection(query));
                return dataQueryRepository.Execute(editedInitSection, FormatVariablesIntoDeclare(editedInitSection), ExtractCleaningSection(query), queryCreator._whereParameters);
            }
            catch (System.Data.InvalidExpressionException exc)
            {
                // Callers find this single column through HasError and read its ErrorMessage.
                return new List<ColumnTypes> { new ColumnTypes { ErrorMessage = exc.Message, HasError = true } };
            }
        }
        /// <summary>
        /// Everything runs inside one transaction, which is committed even when the final enable
        /// fails.
        /// </summary>
        public int CreateExample(DataQuery model)
        {
            using (var context = ConnectionScope.Get())
            {
                context.BeginTransaction();
                int count = dataQueryRepository.ExampleCountWithSameName(model.Name);
                if (count > 0)
                {
                    // The count of existing examples sets the suffix. Example: if one example
                    // named Report exists, count becomes 2 and the new name is Report 2.
                    ++count;
                    model.Name = $"{model.Name} {count.ToString()}";
                }
                dataQueryRepository.CreateNewExample(model);
                LogNewDataQuery(model);

                List<int> roleIds = new List<int>();
                // The roles depend on whether the possibly suffixed name contains one of the
                // localized scan-detail titles. Those get the Admin and ServiceDeskManager system
                // roles; every other example gets RegisteredUser.
                if (model.Name.Contains(Localization.HWScanDetails) || model.Name.Contains(Localization.SwScanDetails))
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    roleIds.Add(Role.GetSystemRole(BehaviorId.Admin).iRoleId);
#pragma warning restore CS0618 // Type or member is obsolete
#pragma warning disable CS0618 // Type or member is obsolete
                    roleIds.Add(Role.GetSystemRole(BehaviorId.ServiceDeskManager).iRoleId);
#pragma warning restore CS0618 // Type or member is obsolete
                }
                else
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    roleIds.Add(Role.GetSystemRole(BehaviorId.RegisteredUser).iRoleId);
#pragma warning restore CS0618 // Type or member is obsolete
                }
                AddPermission(model.id, roleIds, null);

                // The object-log title is tested first, so a name containing both titles gets only
                // the object-log column attributes.
                if (model.Name.Contains(Localization.ObjectLogName))
                {
                    IEnumerable<ColumnTypes> queryColumns = GetDataQueryColumns(model.SqlQuery, model.id);
                    SaveDefaultStateString(model.id, queryColumns, ObjectLogExample.ColumnAttributesForDefaultStateString(queryColumns));
                }
                else if (model.Name.Contains(Localization.DiagnosticsLogName))
                {
                    IEnumerable<ColumnTypes> queryColumns = GetDataQueryColumns(model.SqlQuery, model.id);
                    SaveDefaultStateString(model.id, queryColumns, DiagnosticsLogExample.ColumnAttributesForDefaultStateString(queryColumns));
                }

                // A failed test run leaves the example disabled; the exception is swallowed so
                // that creation still commits.
                try
                {
                    EnableOrDisable(new List<int> { model.id }, true);
                }
                catch (InvalidOperationException)
                {
                }
                context.CommitTransaction();
                return model.id;
            }
        }

        /// <summary>
        /// One state string is built from the columns and written for every default-settings user,
        /// under two grid profiles each.
        /// </summary>
        private void SaveDefaultStateString(int queryId, IEnumerable<ColumnTypes> columns, Dictionary<ColumnTypes, string> columnSpecialAttributes)
        {
            string stateString = ComposeStateString(ColumnString(columns, columnSpecialAttributes));

            IEnumerable<Mimerex.WebApp.Models.Database.tPerson> users = personRepository.GetDefaultSettingsUsers();
            users.ToList().ForEach(u => SaveDefaultStateString(queryId, stateString, u.iPersonId));
        }

        /// <summary>
        /// Puts the column markup inside a View element that follows a fixed Tree element in a
        /// fixed template. The /q and // sequences here must match those ColumnString produces.
        /// </summary>
        public string ComposeStateString(string columnString)
        {
            string view = $"<View View=/q{Localization.Basic}/q Filter=/q1/q>{columnString}<//View>";

            return @"#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0,33/q AutoRefresh=/q0/q AutoRefreshPeriod=/q30/q FindFlags=/q1/q><Tree Tree=/qBasic tree/q TreeTemplateId=/q0/q Selected=/q1/q //>" + view + @"<//GridCtrl><//State>;";
        }

        private void SaveDefaultStateString(int queryId, string stateString, int personId)
        {
            CreateDefaultStateString(queryId, @"Admin\DataQueryResultGrid", stateString, personId);
            CreateDefaultStateString(queryId, @"Admin\DataQueryExecuteGrid", stateString, personId);
        }

        private void CreateDefaultStateString(int queryId, string profileName, string stateString, int personId)
        {
            // The profile key ends with the profile name and query id, so each query keeps its own
            // layout per grid. Example: query 12 uses a key ending in
            // Admin\DataQueryResultGrid_12.
            ProfileValue.InsertOrUpdate(personId, $@"Software\ALC\Service Desk\Layout\{profileName}_{queryId}", stateString, null, false);
        }

        /// <summary>
        /// Each column becomes one visible Column element keyed by its Order. NVarChar columns are
        /// 200 wide and all others 100. Extra attributes are appended when the dictionary holds an
        /// entry for that column object.
        /// </summary>
        private string ColumnString(IEnumerable<ColumnTypes> queryColumns, Dictionary<ColumnTypes, string> columnSpecialAttributes)
        {
            StringBuilder columnBuilder = new StringBuilder();
            foreach (ColumnTypes column in queryColumns)
            {
                int columnWidth = column.DbType == System.Data.SqlDbType.NVarChar ? 200 : 100;
                if (columnSpecialAttributes.TryGetValue(column, out string attributes))
                {
                    columnBuilder.Append($"<Column ColumnId=/q{column.Order}/q Visible=/q1/q Width=/q{columnWidth}/q {attributes}//>");
                }
                else
                {
                    columnBuilder.Append($"<Column ColumnId=/q{column.Order}/q Visible=/q1/q Width=/q{columnWidth}/q//>");
                }
            }
            return columnBuilder.ToString();
        }

        /// <summary>
        /// Unlike Execute, this edits both the init and query sections with the query id and passes
        /// the query section separately. The cleaning section is passed as extracted.
        /// </summary>
        public IEnumerable<ColumnTypes> GetDataQueryColumns(string customQuery, int customId)
        {
            var editedInitSection = DataQueryHelper.EditedQueryForColumns(ExtractInitSection(customQuery), customId);
            var editedQuerySection = DataQueryHelper.EditedQueryForColumns(ExtractQuerySection(customQuery), customId);
            return dataQueryRepository.GetDataQueryColumns(editedInitSection, FormatVariablesIntoDeclare(editedInitSection), editedQuerySection, ExtractCleaningSection(customQuery));
        }

        /// <summary>
        /// Example: "init [$query start$] select 1 [$query end$] clean" gives "select 1". If either
        /// marker is missing, or the end marker comes first, the whole text is returned.
        /// </summary>
        public string ExtractQuerySection(string query)
        {
            if (string.IsNullOrEmpty(query)) return query;

            int startIndex = query.IndexOf(QUERY_START);
            int endIndex = query.IndexOf(QUERY_END);

            if (startIndex >= 0 && endIndex > startIndex)
            {
                startIndex += QUERY_START.Length;
                return query.Substring(startIndex, endIndex - startIndex).Trim();
            }

            return query;
        }

        /// <summary>
        /// Without a start marker the init section is empty. Text with no markers therefore yields
        /// an empty init, the whole text as query section and an empty cleaning section.
        /// </summary>
        public string ExtractInitSection(string query)
        {
            if (string.IsNullOrEmpty(query)) return query;

            int startIndex = query.IndexOf(QUERY_START);

            if (startIndex >= 0)
            {
                return query.Substring(0, startIndex).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Everything after the end marker, trimmed; empty when there is no end marker.
        /// </summary>
        public string ExtractCleaningSection(string query)
        {
            if (string.IsNullOrEmpty(query)) return query;

            int endIndex = query.IndexOf(QUERY_END);

            if (endIndex >= 0)
            {
                return query.Substring(endIndex + QUERY_END.Length).Trim();
            }
            return string.Empty;
        }

        public string FormatVariablesIntoDeclare(string initSection)
        {
            // PATTERN -  @name type
            var pattern = @"@(?<name>\w+)\s+(?:as\s+)?(?<type>\w+(?:\([^)]+\))?)";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);

            var matches = regex.Matches(initSection);
            if (matches.Count == 0)
            {
                return string.Empty;
            }

            List<string> usedVariableNames = new();
            List<string> declareParts = new();

            foreach (Match match in matches)
            {
                string varName = match.Groups["name"].Value;
                string varType = match.Groups["type"].Value;

                if (!usedVariableNames.Contains(varName))
                {
                    usedVariableNames.Add(varName);
                    declareParts.Add($"@{varName} {varType}");
                }
            }

            return $"declare @params nvarchar(max) = N'{string.Join(",", declareParts)}';";
        }
    }
}
