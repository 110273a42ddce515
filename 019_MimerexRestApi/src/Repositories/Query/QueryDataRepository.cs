/*
 * Builds and runs a read-only SQL query for a query model type and returns each row with its extra
 * custom columns. GetSql loads the stored query definition, strips its header, splices in the
 * property columns the current person may read, wraps it for the OData filter and paging, expands
 * the custom column blocks and inserts a "CustomColumnsStart" sentinel column. GetQuery then lets
 * Dapper split each row at that sentinel: columns before it fill T, and later ones go to MapResult
 * as CustomItems. GetCustomColumns records enum-backed int columns in enumKeys during GetSql.
 * After the query, GetQuery swaps those ints for text loaded by FillEnumValuesAsync, so GetSql
 * must run first.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Query;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.Query.Interfaces;
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using tblKind = Mimerex.RestApi.Models.Query.tblKind;

namespace Mimerex.RestApi.Repositories.Query
{
    internal class QueryDataRepository : BaseRepository, IQueryDataRepository
    {
        /// <summary>
        /// Seconds, as Dapper's commandTimeout expects, applied to the main query.
        /// </summary>
        private const int QueryCommandTimeout = 300;

        private readonly IQueryViewUpdaterRepository queryViewUpdaterRepository;
        private readonly IColumnRepository columnRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IPersonRightsService apiPersonRightsService;

        /// <summary>
        /// Marker where property columns and, after GetFirstCustomColumnMark, the
        /// CustomColumnsStart sentinel are placed.
        /// </summary>
        const string PropsMark = "/* object props */";
        const string PropsMarkEnd = "/* Select object properties - end */";
        const string PropsMarkStart = "/* Select object properties - start */";

        /// <summary>
        /// Filled by GetCustomColumns while SQL is built and read after the query; neither set is
        /// cleared here, so entries from earlier calls on this instance stay.
        /// </summary>
        private readonly HashSet<string> enumKeys = new();
        private readonly Dictionary<int, string> enumValues = new();

        public QueryDataRepository(
            IDbContext dbContext,
            IQueryViewUpdaterRepository queryViewUpdaterRepository,
            IColumnRepository columnRepository,
            IPersonRightsService apiPersonRightsService,
            IPropertyRepository propertyRepository)
            : base(dbContext)
        {
            this.queryViewUpdaterRepository = queryViewUpdaterRepository;
            this.columnRepository = columnRepository;
            this.apiPersonRightsService = apiPersonRightsService;
            this.propertyRepository = propertyRepository;
        }

        public async Task<IEnumerable<QueryResult<T>>> GetQuery<T>(IQueryParams prms, CancellationToken cancellationToken) where T : QueryModelBase
        {
            using var scope = dbContext.GetScope();

            var (sql, hasCustomColumns) = GetSql(typeof(T).Name, prms);
            var sqlParams = prms.SqlFilter?.Params;

            // The split on "CustomColumnsStart" hands every column from the sentinel onward to
            // MapResult as a dynamic row. Without custom columns, MapResult gets null and
            // CustomItems stays as T left it.
            var queryResult = hasCustomColumns
            ? await scope.Connection.QueryAsync<T, object, QueryResult<T>>(new CommandDefinition(sql, sqlParams, scope.Transaction, commandTimeout: QueryCommandTimeout, cancellationToken: cancellationToken), MapResult<T>, "CustomColumnsStart")
            : (await scope.Connection.QueryAsync<T>(new CommandDefinition(sql, sqlParams, scope.Transaction, commandTimeout: QueryCommandTimeout, cancellationToken: cancellationToken))).Select(r => MapResult<T>(r, null));
            var tzProperties = ObjectExtensions.GetDateTimeOffsetProperties<T>();
            // DateTimeOffset properties of T are passed to KeepUtcTimes on each mapped record.
            queryResult.ForAll(r => r.Result.KeepUtcTimes(tzProperties));

            // replace enum values for custom columns
            if (enumKeys.Count > 0)
            {
                // Runs only when GetSql registered enum columns, so queries without them skip the
                // extra lookup.
                await FillEnumValuesAsync(cancellationToken);
                queryResult.ForAll(r => ReplaceCustomFieldEnumValues(r.Result));
            }
            return queryResult;
        }

        private void ReplaceCustomFieldEnumValues<T>(T record) where T : QueryModelBase
        {
            foreach (var k in enumKeys)
            {
                // Only values stored as int are candidates; an int with no entry in enumValues is
                // left unchanged.
                if (record != null && record.CustomItems.TryGetValue(k, out var val) && val is int intVal)
                {
                    if (enumValues.TryGetValue(intVal, out var strVal))
                    {
                        record.CustomItems[k] = strVal;
                    }                        
                }
            }
        }

        /// <summary>
        /// For each kind in the locale, the subquery looks at the read rights granted through the
        /// current person's roles. ClassId becomes null when any such right has no class, because
        /// count(*) counts null ClassIds and count(ClassId) does not. CanReadAll means a right
        /// without a class exists, CannotReadAll means no right exists, and neither flag means
        /// reading is limited to some classes.
        /// </summary>
        private const string GetPropertiesWithReadRights_sql = @"
                select kl.*,
                    kl.LocalizedName as txtName,
	                case when kr.KindId is not null and kr.ClassId is null then 1 else 0 end CanReadAll, 
	                case when kr.KindId is null then 1 else 0 end CannotReadAll
                from vKindLoc kl
                left join (
                    select
                        kr.KindId,
		                case when count(*) > count(kr.ClassId) then null else min(kr.ClassId) end ClassId
                    from KindRight kr 
                        join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
	                where CanRead = 1
                    group by kr.KindId
                ) kr on kr.KindId=kl.intKindId
                where kl.KindLocaleId = @localeId";
        private IEnumerable<tblKind> GetPropertiesWithRightToRead()
        {
            using (var scope = dbContext.GetScope())
            {
                // buffered: true loads all rows before the scope is disposed, so the returned
                // sequence does not depend on the open connection.
                var res = scope.Connection.Query<tblKind>(GetPropertiesWithReadRights_sql,
                    new { localeId = 1033, personId = PersonPrincipal.CurrentPersonId },
                    transaction: scope.Transaction, buffered: true);
                return res;
            }
        }

        private string GetPropertySelect(tblKind k)
        {
            // A fully readable kind reads its NodeCust column, or for data type 4 the joined nResp
            // name. A kind with no read right still yields a null column under the same name, so
            // the result shape does not change with rights.
            return k.CanReadAll
                ? (k.KindDataTypeId != 4
                    ? $"[{k.txtName}] = nc.[{k.ColumnName}]"
                    : $"[{k.txtName}] = nResp.txtName")
                : $"null as [{k.txtName}]";
        }

        private (string Select, string LeftJoin) GetProperties()
        {
            // API administrators get every preferred property without any rights check.
            var apiAdmin = apiPersonRightsService.HaveGlobalRole(PersonPrincipal.CurrentPersonId, Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId.api_administrator, true);
            var properties = queryViewUpdaterRepository.GetPropertyKinds(propertyRepository.AM_Query_PreferredProperties.Value, 100);
            

            string select = string.Empty;
            string leftJoins = string.Empty;
            // Placeholders: {0} is the value expression, {1} the output column name and {2} the
            // kind column name, which also names the join alias p{2}. The join to PropertyRight on
            // the node's class gives a value only for nodes whose class grants the right.
            string leftJoinRights = @"left join (
				select
					n.intNodeId as lintNodeId,
					{0} as [{1}]
				from tblNode n
					join NodeCust nc on nc.NodeId=n.intNodeId
					join PropertyRight kr on kr.ClassId=n.lintClassId
					join tblKind k on k.intKindId = kr.KindId and k.ColumnName='{2}'
                    left join tblNode nResp on nResp.intNodeId = nc.PersonResponsibleForAsset and k.intKindCode = 145
			) p{2} on p{2}.lintNodeId=n.intNodeId";
            //superadmins don't check rigts
            if (!apiAdmin)
            {
                var rightToReadprops = GetPropertiesWithRightToRead();
                // Only rights for preferred property columns are kept, and duplicate display names
                // get a numeric suffix so the generated column aliases stay distinct.
                var rightProps = CorrectKindTxtNames(rightToReadprops
                        .Where(p => properties.Any(r => r.KindColumnName == p.ColumnName))).ToList();
                var allPropsSql = string.Join(", ", rightProps
                        .Where(c => c.CanReadAll || c.CannotReadAll)
                        .Select(GetPropertySelect)
                        .ToList());
                // Class-limited properties are read from their own p{ColumnName} join instead of
                // directly from nc.
                var onlyRightsPropsSql = string.Join(", ", rightProps
                        .Where(c => !(c.CanReadAll || c.CannotReadAll))
                        .Select(k => $"p{k.ColumnName}.[{k.txtName}]")
                        .ToList());

                // Empty parts are dropped, so the select list has no empty element between commas.
                select = string.Join(",", new[] { allPropsSql, onlyRightsPropsSql }.Where(s => s.Length > 0)).TrimEnd(',');
                leftJoins = string.Join(Environment.NewLine, rightProps
                        .Where(c => !(c.CanReadAll || c.CannotReadAll))
                        .Select(k => string.Format(leftJoinRights, k.KindDataTypeId != 4 ? "nc."+k.ColumnName : "nResp.txtName", k.txtName, k.ColumnName))
                        .ToList());
            }
            else
            {
                // The separator is a newline plus ", ", which puts each column on its own line.
                select = string.Join($"{"\n"}, ", CorrectColumnNames(properties)
                                        .Select(p => $"nc.[{p.KindColumnName}] as [{p.KindNameEnu}]"));
            }

            return (select, leftJoins);
        }
        private (string sql, bool hasCustomColumns) GetSql(string name, IQueryParams prms)
        {
            // Tries the definition named name + "2Enu", then name + "Enu", then the bare name, and
            // takes the first that is not null.
            string sql = queryViewUpdaterRepository.GetCurrentQueryDefinition(name + "2Enu")
                ?? queryViewUpdaterRepository.GetCurrentQueryDefinition(name + "Enu")
                ?? queryViewUpdaterRepository.GetCurrentQueryDefinition(name);

            sql = RemoveTextBetweenMarks(sql, "/*REMOVE-BEGIN*/", "/*REMOVE-END*/");

            if (sql.Contains(PropsMarkEnd))
            {
                var props = GetProperties();
                sql = sql.Replace(PropsMarkEnd, $@"{PropsMarkEnd}{PropsMark},{props.Select}");
                sql = sql.Replace("/* props joins */", $"{props.LeftJoin}");
                sql = RemoveTextBetweenMarks(sql, PropsMarkStart, PropsMarkEnd);
            }


            var sqlBuilder = new System.Text.StringBuilder(sql);

            // Drops everything up to and including the first whitespace-delimited AS, in any case,
            // so "CREATE VIEW v AS SELECT ..." becomes "SELECT ...".
            var asMatch = System.Text.RegularExpressions.Regex.Match(sql, @"\s+AS\s+", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (asMatch.Success)
            {
                sqlBuilder.Remove(0, asMatch.Index + asMatch.Length);
            }

            // Swaps the login-based person lookup for the current person's id as a literal.
            sqlBuilder.Replace("SELECT TOP 1 id FROM dbo.ftPersonFromLogin(ORIGINAL_LOGIN())", $"SELECT {PersonPrincipal.CurrentPersonId} as id");

            if (sqlBuilder.ToString().IndexOf("/*ODATAFILTER*/") != -1)
            {
                // The marked query becomes a derived table named Query. The OData filter applies
                // to its output columns, and its values travel separately as SqlFilter.Params.
                sqlBuilder.Replace("/*ODATAFILTER*/", "SELECT * FROM (");
                sqlBuilder.Append($@") Query 
                    WHERE {prms.SqlFilter?.Sql ?? "1 = 1"}");

                if (prms.Top > 0)
                {
                    orderByQueryName.TryGetValue(name, out var orderBy);
                    // CURRENT_TIMESTAMP is the same for every row, so it satisfies the ORDER BY
                    // that OFFSET/FETCH needs without setting a useful order.
                    orderBy ??= "CURRENT_TIMESTAMP";
                    var skip = prms.Skip;
                    var top = prms.Top + 1; //load 1 more record than request, with this we will know if it is more records to load
                    // Example: Skip 100 and Top 50 give OFFSET 100 ROWS FETCH NEXT 51 ROWS ONLY.
                    var continueSql = $@"
                        ORDER BY {orderBy}
                        OFFSET {skip} ROWS
                        FETCH NEXT {top} ROWS ONLY";
                    sqlBuilder.Append(continueSql);
                }
            }

            var resSql = sqlBuilder.ToString();
            if (resSql.Contains("/*REPLACE-CUSTOM-COLUMNS*/"))
            {
                resSql = ReplaceCustomColumns(resSql, "CC", "tHdTicketCust");
                resSql = ReplaceCustomColumns(resSql, "REQCC", "tPersonCust", " (requester)");
                resSql = ReplaceCustomColumns(resSql, "SOLVERCC", "tPersonCust", " (solver)");
                resSql = ReplaceCustomColumns(resSql, "SCC", "tHdSectionCust", " (service)");
                resSql = ReplaceCustomColumns(resSql, "SLACC", "tSlaCust", " (SLA)");
                resSql = ReplaceCustomColumns(resSql, "ACC", "tAccountCust", " (requesters organization)");
            }

            string firstBlock = GetFirstCustomColumnMark(resSql);
            if (firstBlock != null)
            {
                // string.Replace swaps every copy of the earliest mark for the sentinel column, so
                // all columns after it reach MapResult.
                resSql = resSql.Replace(firstBlock, ", 0 AS CustomColumnsStart");
            }

            return new(resSql, firstBlock != null);
        }

        private string GetFirstCustomColumnMark(string sql)
        {
            var sqlMarks = new List<string> { PropsMark, "/*CC*/", "/*REQCC*/", "/*SOLVERCC*/", "/*SCC*/", "/*SLACC*/", "/*ACC*/" };
            // With no mark found, FirstOrDefault returns a default tuple whose Mark is null, and
            // GetSql treats that as no custom columns.
            return sqlMarks
                .Select(m => (Mark: m, Index: sql.IndexOf(m)))
                .Where(i => i.Index > -1)
                .OrderBy(i => i.Index)
                .FirstOrDefault().Mark;
        }

        /// <summary>
        /// Sort keys used for paging, keyed by the model type name; names not listed fall back to
        /// CURRENT_TIMESTAMP.
        /// </summary>
        private readonly Dictionary<string, string> orderByQueryName = new()
        {
            { "DiskDrive", "[Object id], [Capacity (GB)]" },
            { "Document", "[Issue date]" },
            { "ExecutedSoftware", "[Computer Id], [Filename], [User]" },
            { "HdSectionRightsLog", "[TimeStamp]" },
            { "NodeParent", "[ChildNodeId], [ParentNodeId]" },
            { "NodeRightLog", "[TimeStamp]"  },
            { "Object", "[Object id]" },
            { "ObjectLastDetection", "[Object id]" },
            { "ObjectLog", "[Object id], [Record date (UTC)]" },
            { "ObjectPersonRead", "[PersonId], [ObjectId]" },
            { "ObjectRiskManagement", "[id]" },
            { "Organization", "[id]" },
            { "Person", "[id]" },
            { "Process", "[id]" },
            { "Request", "[id]" },
            { "RequestContinualResponse", "[Request number], [Date (UTC)]" },
            { "RequestChange", "[Request number], [Start (UTC)], [End (UTC)]" }, 
            { "RequestLogRecord", "[id]" },
            { "RequestObject", "[Request number], [Object id]" },
            { "RequestObjectRelation", "[RequestId], [ObjectId]" },
            { "RequestOperation", "[Request number], [Operation]" },
            { "RequestPersonRead", "[PersonId], [RequestId]" },
            { "RequestRelation", "[RequestId], [RelatedRequestId]" },
            { "RequestReopen", "[Request number], [Date (UTC)]" },
            { "RequestState", "[id]" },
            { "RequestSubsequentResponse", "[Request number], [Date (UTC)]" },
            { "RoleMembershipLog", "[TimeStamp]" },
            { "SearchLog", "[Search date (UTC)]" },
            { "Section", "[id]" },
            { "Sla", "[id]" },
            { "SlaRightsLog", "[TimeStamp], [Sla]" },
            { "Software", "[ComputerNodeId], [Product]" },
            { "SwInstallation", "[Object id], [Product found (UTC)]" },
            { "SwLicense", "[License name]" },
            { "UserLogonLog", "[TimeStamp]" }
        };

        private QueryResult<T> MapResult<T>(T requestModelCommon, dynamic customColumns) where T : QueryModelBase
        {
            if (customColumns != null)
            {
                foreach (var p in customColumns)
                {
                    // The sentinel column exists only to mark the split and is not exposed.
                    if (p.Key != "CustomColumnsStart")
                    {
                        // Null values are skipped, so a custom column that is null for a row is
                        // absent from that row's CustomItems.
                        if (p.Value != null)
                        {
                            // add new row custom filter column items
                            try
                            {
                                // The key is built the same way as enumKeys in GetCustomColumns,
                                // which lets ReplaceCustomFieldEnumValues find it.
                                requestModelCommon.CustomItems.Add(ODataHelper.EncodeODataSpecialChars(SanitizeCustomColumnName(p.Key)), p.Value);
                            }
                            catch (System.ArgumentException)
                            {
                                // ignore same named columns
                            }
                        }
                    }
                }
            }

            return new QueryResult<T> { Result = requestModelCommon };
        }
        private string SanitizeCustomColumnName(string input)
        {
            // Example: "Cost.Center@" becomes "CostCenter".
            return input.Replace(":", "").Replace(".", "").Replace("@", "");
        }


        private async Task FillEnumValuesAsync(CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();

            // Loads every column value; a repeated key keeps the last row read.
            var enumValuesResults = await scope.Connection.QueryAsync(
                new CommandDefinition(
                    commandText: "SELECT iColumnValueId AS [Key], mColumnValue AS [Value] FROM tColumnValue",
                    transaction: scope.Transaction,
                    commandTimeout: 300,
                    cancellationToken: cancellationToken));

            foreach (var result in enumValuesResults)
            {
                enumValues[result.Key] = result.Value;
            }
        }

        /// <summary>
        /// Removes each span from a start mark through its end mark, with both marks included.
        /// Example: "A&lt;s&gt;B&lt;e&gt;C&lt;s&gt;D", with no second end mark, returns "AC",
        /// because a start mark with no end mark drops the rest of the text.
        /// </summary>
        private static string RemoveTextBetweenMarks(string text, string startMark, string endMark) {
            string res = string.Empty;
            string remStr = text;
            int pos = remStr.IndexOf(startMark);
            while(pos >= 0) {
                res += remStr.Substring(0, pos);
                int end = remStr.IndexOf(endMark, pos + startMark.Length);
                remStr = end >= 0 ? remStr.Substring(end + endMark.Length) : String.Empty;
                pos = remStr.IndexOf(startMark);
            }
            return res + remStr;
        }

        private string ReplaceCustomColumns(string sql, string alias, string tableName, string columnSuffix = null)
        {
            string mark = "/*" + alias + "*/";
            int pos = sql.IndexOf(mark);
            if (pos < 0)
            {
                return sql;
            }

            // Keeps the mark itself in the SQL so GetFirstCustomColumnMark can still find it.
            pos += mark.Length;
            int end = sql.IndexOf("\n", pos);
            if (end < 0)
            {
                end = sql.Length - 1;
            }

            string cc = GetCustomColumns(alias, tableName, columnSuffix);
            return sql.Substring(0, pos) + cc + sql.Substring(end);
        }

        private string GetCustomColumns(string alias, string tableName, string columnSuffix = null)
        {
            var columns = columnRepository.GetAll(tableName, true);

            var sb = new System.Text.StringBuilder();

            // Right brackets are doubled so the suffix stays inside the bracketed alias.
            var suffix = string.IsNullOrEmpty(columnSuffix) ? string.Empty : columnSuffix.Replace("]", "]]");
            foreach (var column in columns)
            {
                sb.Append(", ");
                sb.Append(alias);
                sb.Append(".[");
                sb.Append(column.sColumn.Replace("]", "]]"));
                sb.Append("] AS [");
                // The title is cut so that the escaped title plus the suffix fits in 128
                // characters. Example: a 130-character title with no ']' and the suffix " (SLA)"
                // is cut to 122 characters, giving 128.
                sb.Append(column.sTitle[..System.Math.Min(column.sTitle.Length, 128 - suffix.Length - column.sTitle.Count(c => c == ']'))].Replace("]", "]]"));
                sb.Append(suffix);
                sb.Append("]");

                if (column.bUseColumnValue && column.Type == "int")
                {
                    // Repeats the alias computation, then sanitizes and encodes it like MapResult,
                    // so the key matches the CustomItems entry for this column.
                    enumKeys.Add(ODataHelper.EncodeODataSpecialChars(SanitizeCustomColumnName(column.sTitle[..System.Math.Min(column.sTitle.Length, 128 - suffix.Length - column.sTitle.Count(c => c == ']'))] + columnSuffix)));
                }
            }

            return sb.ToString();
        }

        private IEnumerable<T> CorrectDuplicateNames<T>(IEnumerable<T> properties, System.Func<T, string> nameSelector, System.Func<T, string, T> nameSetter)
        {
            var res = Enumerable.Empty<T>();
            var currentNames = Enumerable.Empty<string>();

            foreach (var property in properties)
            {
                var currentProperty = property;
                string propertyName = nameSelector(property);
                // Counts earlier final names equal to this one, ignoring case, and uses the count
                // as the suffix. Example: "Owner", "owner" becomes "Owner", "owner (1)".
                int index = currentNames.Count(n => string.Equals(n, propertyName, System.StringComparison.OrdinalIgnoreCase));
                if (index > 0)
                {
                    currentProperty = nameSetter(property, $"{propertyName} ({index})");
                }

                res = res.Append(currentProperty);
                // Records the name after renaming, so later comparisons use the suffixed form.
                currentNames = currentNames.Append(nameSelector(currentProperty));
            }

            return res;
        }

        private IEnumerable<tblKind> CorrectKindTxtNames(IEnumerable<tblKind> properties)
            => CorrectDuplicateNames(properties, p => p.txtName, (p, newName) => { p.txtName = newName; return p; });

        private IEnumerable<KindStruct> CorrectColumnNames(IEnumerable<KindStruct> properties)
            => CorrectDuplicateNames(properties, p => p.KindNameEnu, (p, newName) => { p.KindNameEnu = newName; return p; });
    }
}
