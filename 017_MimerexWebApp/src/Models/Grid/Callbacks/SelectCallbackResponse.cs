using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Grid.Callbacks;

/// <summary>
/// Loads one page of a grid's rows. A grid's response writes its query in FormatQuery
/// (_query, _whereParameters); this class wraps it in an outer select over "OriginalQuery" with the
/// view's columns, filters, order and paging, runs it and renders each row's cells.
/// </summary>
public abstract class SelectCallbackResponse : CallbackResponse
{
    private const int DefaultRecordsPerSelect = 60;
    private const int PossibleValuesLimit = 2001;

    protected internal string _query;
    protected internal DynamicParameters _whereParameters = new DynamicParameters();
    protected string _whereExpression = "";
    protected int _archiveMonths;
    protected bool _archiveFromModel;
    protected bool _getCountOnly;

    /// <summary>
    /// The values a column can be filtered by, after ExecuteForPossibleValuesAsync.
    /// </summary>
    [JsonIgnore] public IEnumerable<object> possibleValues;

    public int RowCount { get; protected set; }
    public int? TotalRowCount { get; protected set; }
    public int? UnreadTicketsCount { get; protected set; }
    public bool HasMoreRows { get; protected set; }
    public string Html { get; protected set; }
    public List<string> HtmlRowsList { get; protected set; } = new List<string>();

    protected int StartRow => Math.Max(_model?.startRow ?? 0, 0);

    protected int RecordsPerSelect => _model != null && _model.recordsPerSelect > 0 ? _model.recordsPerSelect : DefaultRecordsPerSelect;

    protected bool UnreadTicketsCountEnabled =>
        _grid.ViewOptions.AllowedUnreadTicketsCount > 0 && RequestedView != null && RequestedView.UnreadTicketsCountEnabled;

    protected SelectCallbackResponse(WebGrid grid) : this(null, grid)
    {
    }

    protected SelectCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
        _getCountOnly = model?.getCountOnly ?? false;
        _archiveFromModel = model?.archive ?? false;
    }

    /// <summary>
    /// Sets _query (with SelectCustomColumns() among its columns) and the parameters it names.
    /// </summary>
    protected abstract void FormatQuery();

    public override async Task ExecuteAsync()
    {
        UpdateRequestedView();
        if (RequestedView == null)
        {
            SetRequestedView(_grid.ActiveView ?? _grid.Views.FirstOrDefault());
        }

        // The first page of a grid that starts empty is sent without a query.
        if (_model == null && _grid.EmptyInitialSelect())
        {
            _grid.isSelectEmpty = true;
            FillRecords(Enumerable.Empty<object>());
            return;
        }

        _whereParameters = new DynamicParameters();
        FormatQuery();
        AddArchiveParameters();
        PrepareWhere();
        WrapQuery();

        var rows = await QueryAsync();
        if (rows == null)
        {
            return;
        }

        if (_getCountOnly)
        {
            var first = rows.FirstOrDefault() as IDictionary<string, object>;
            TotalRowCount = first != null && first.TryGetValue("TotalRowCount", out var total) && total != null ? Convert.ToInt32(total) : 0;
            if (first != null && first.TryGetValue("UnreadTicketsCount", out var unread) && unread != null)
            {
                UnreadTicketsCount = Convert.ToInt32(unread);
            }
            return;
        }

        FillRecords(rows);
    }

    /// <summary>
    /// The distinct values of the column named by "__columnDbName", under the other columns'
    /// filters.
    /// </summary>
    public async Task ExecuteForPossibleValuesAsync()
    {
        UpdateRequestedView();
        if (RequestedView == null)
        {
            SetRequestedView(_grid.ActiveView ?? _grid.Views.FirstOrDefault());
        }

        _whereParameters = new DynamicParameters();
        FormatQuery();
        AddArchiveParameters();
        PrepareWhereForPossibleValues();
        WrapQueryForPossibleValues();

        possibleValues = (await QueryAsync())?.ToList() ?? new List<object>();
    }

    private void AddArchiveParameters()
    {
        // No archive months means no archive: every row is listed.
        _whereParameters.Add("archiveMonths", _archiveMonths, DbType.Int32);
        _whereParameters.Add("archiveBit", _archiveFromModel || _archiveMonths <= 0, DbType.Boolean);
    }

    private async Task<IEnumerable<object>> QueryAsync()
    {
        using (var scope = ConnectionScope.Get())
        {
            try
            {
                return await scope.Connection.QueryAsync<dynamic>(new CommandDefinition(
                    _query,
                    _whereParameters,
                    scope.Transaction,
                    DbProperty.WebApp_Grid_Timeout,
                    flags: CommandFlags.Buffered,
                    cancellationToken: _grid.currentCancellationToken));
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
                if (!_grid.currentCancellationToken.IsCancellationRequested)
                    throw;
                return null;
            }
        }
    }

    #region Query

    /// <summary>
    /// The view's column filters, joined by AND into _whereExpression over OriginalQuery.
    /// </summary>
    protected virtual void PrepareWhere()
    {
        _whereExpression = BuildWhere(null);
    }

    /// <summary>
    /// As PrepareWhere, without the filter of the column whose values are listed.
    /// </summary>
    protected virtual void PrepareWhereForPossibleValues()
    {
        _whereExpression = BuildWhere(GetFilterColumn()?.DisplayDbColumn);
    }

    private string BuildWhere(string skipColumnName)
    {
        if (RequestedView == null || !RequestedView.FilterActive)
        {
            return "";
        }

        var conditions = new List<string>();
        foreach (var column in RequestedView.Columns)
        {
            if (string.IsNullOrEmpty(column.Filter) || column.Definition.DisplayDbColumn == skipColumnName)
            {
                continue;
            }

            // A ValuesFilter of 1 requests an exact value match rather than a pattern.
            var parser = new Filter.Parser(column.Definition, column.Filter, column.ValuesFilter == 1, AdditionalParameters);
            var condition = parser.Parse(_whereParameters);
            if (!string.IsNullOrEmpty(condition))
            {
                conditions.Add("(" + condition + ")");
            }
        }

        return string.Join(" AND ", conditions);
    }

    /// <summary>
    /// The columns of the outer select: each selectable column of the view, an expression column
    /// under its name; a child column only with its parent.
    /// </summary>
    protected string ColumnList
    {
        get
        {
            var columns = RequestedView.SelectableColumns;
            var names = new HashSet<string>(columns.Select(c => c.Definition.DisplayDbColumn));
            var list = new List<string>();

            foreach (var column in columns)
            {
                var definition = column.Definition;
                if (definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox) || string.IsNullOrEmpty(definition.DisplayDbColumn))
                {
                    continue;
                }

                if (definition.ParentColumnDefinition != null
                    && !names.Contains(definition.ParentColumnDefinition.DisplayDbColumn)
                    && !definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetch)
                    && !definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender))
                {
                    continue;
                }

                list.Add(string.IsNullOrEmpty(definition.Expression)
                    ? "OriginalQuery." + EscapeColumnName(definition.DisplayDbColumn)
                    : definition.Expression + " AS " + EscapeColumnName(definition.DisplayDbColumn));
            }

            if (_grid.CountTotalItems && !DbProperty.WebApp_TableItemsCount_Disable && !DbProperty.Grid_TotalRowCount_LoadAsync)
            {
                list.Add("COUNT(*) OVER() AS [TotalRowCount]");
            }

            return list.Count == 0 ? "OriginalQuery.*" : string.Join(", ", list);
        }
    }

    /// <summary>
    /// Wraps _query: the view's columns, its filters, its order, and one page of rows (one more
    /// than a page, so the browser knows whether another follows). In count mode only the totals.
    /// </summary>
    protected virtual void WrapQuery()
    {
        var where = string.IsNullOrEmpty(_whereExpression) ? "" : "WHERE " + _whereExpression;

        if (_getCountOnly)
        {
            var unread = UnreadTicketsCountEnabled
                ? ", SUM(CASE WHEN OriginalQuery.[TicketDisplayed] = 0 THEN 1 ELSE 0 END) AS [UnreadTicketsCount]"
                : "";
            _query = $@"
SELECT COUNT(*) AS [TotalRowCount]{unread}
FROM ({_query}) OriginalQuery
{where}";
            return;
        }

        // OFFSET needs an ORDER BY even when the grid names no order.
        var orderBy = string.IsNullOrWhiteSpace(RequestedView.SortExpression) ? "(SELECT NULL)" : RequestedView.SortExpression;

        var sb = new StringBuilder();
        sb.Append($@"
SELECT {ColumnList}
FROM ({_query}) OriginalQuery
{where}
ORDER BY {orderBy}");

        if (!_grid.QueryAll)
        {
            sb.Append(@"
OFFSET @StartRow ROWS FETCH NEXT @RecordsPerSelect ROWS ONLY
OPTION(OPTIMIZE FOR (@RecordsPerSelect = 60))");
            _whereParameters.Add("StartRow", StartRow, DbType.Int32);
            _whereParameters.Add("RecordsPerSelect", RecordsPerSelect + 1, DbType.Int32);
        }

        _query = sb.ToString();
    }

    /// <summary>
    /// The distinct values of the filter column, at most 2001; texts kept apart by case and
    /// trailing spaces.
    /// </summary>
    protected virtual void WrapQueryForPossibleValues()
    {
        var filterColumn = GetFilterColumn();
        if (filterColumn == null)
        {
            throw new InvalidOperationException("The grid has no column named by __columnDbName.");
        }

        var column = EscapeColumnName(filterColumn.DisplayDbColumn);
        var where = string.IsNullOrEmpty(_whereExpression) ? "" : "WHERE " + _whereExpression;

        if (filterColumn.DbType == DbType.String)
        {
            _query = $@"
SELECT TOP {PossibleValuesLimit}
    SUBSTRING(NumberedQuery.[Value], 1, LEN(NumberedQuery.[Value]) - 1) COLLATE Latin1_General_CI_AI AS [Value]
FROM (
    SELECT DISTINCT ISNULL(CAST(OriginalQuery.{column} AS NVARCHAR(MAX)), '') + '|' COLLATE Latin1_General_BIN2 AS [Value]
    FROM ({_query}) OriginalQuery
    {where}
) NumberedQuery
ORDER BY [Value] ASC";
        }
        else
        {
            _query = $@"
SELECT DISTINCT TOP {PossibleValuesLimit} OriginalQuery.{column} AS [Value]
FROM ({_query}) OriginalQuery
{where}
ORDER BY [Value] ASC";
        }
    }

    /// <summary>
    /// The column whose possible values are asked for ("__columnDbName").
    /// </summary>
    protected ColumnDefinition GetFilterColumn()
    {
        if (AdditionalParameters == null || !AdditionalParameters.TryGetValue("__columnDbName", out var dbName))
        {
            return null;
        }

        return _grid.Columns.FirstOrDefault(c => c.DisplayDbColumn == dbName);
    }

    /// <summary>
    /// ", prefix.[column] AS [prefix_column]" for each custom column the view shows; the grid's
    /// query joins the custom tables under their prefix.
    /// </summary>
    protected string SelectCustomColumns()
    {
        var sb = new StringBuilder();
        foreach (var customTable in _grid.CustomTables)
        {
            var prefix = customTable.Prefix + "_";
            foreach (var column in RequestedView.Columns.Where(c => c.Definition.DisplayDbColumn != null && c.Definition.DisplayDbColumn.StartsWith(prefix)))
            {
                var name = column.Definition.DisplayDbColumn.Substring(prefix.Length);
                sb.Append($", {customTable.Prefix}.{EscapeColumnName(name)} AS {EscapeColumnName(column.Definition.DisplayDbColumn)}");
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Adds to _query, for each node property column the view shows ("prefix" + kind id), the
    /// node's value of that property; the query gives each row's node as NodeId.
    /// </summary>
    protected void AddNodePropertiesToQuery(string prefix, bool assetCheckTable = false, int? objectId = null)
    {
        var propertyColumns = RequestedView.Columns
            .Select(c => c.Definition)
            .Where(d => d.DisplayDbColumn != null && d.DisplayDbColumn.StartsWith(prefix) && int.TryParse(d.DisplayDbColumn.Substring(prefix.Length), out _))
            .ToList();

        if (!propertyColumns.Any())
        {
            return;
        }

        var sb = new StringBuilder("SELECT NodeQuery.*");
        foreach (var definition in propertyColumns)
        {
            var kindId = int.Parse(definition.DisplayDbColumn.Substring(prefix.Length));
            var parameter = "kind" + kindId;
            var value = $"(SELECT TOP 1 np.TextValue FROM vNodeProperty np WHERE np.NodeId = NodeQuery.NodeId AND np.KindId = @{parameter} ORDER BY np.InheritedFromNodeId)";
            sb.Append($", {ConvertPropertyValue(value, definition.Type)} AS {EscapeColumnName(definition.DisplayDbColumn)}");
            _whereParameters.Add(parameter, kindId, DbType.Int32);
        }
        sb.Append($" FROM ({_query}) NodeQuery");

        _query = sb.ToString();
    }

    private static string ConvertPropertyValue(string value, SqlDbType type)
    {
        switch (type)
        {
            case SqlDbType.DateTime:
            case SqlDbType.DateTime2:
            case SqlDbType.Date:
                return $"TRY_CONVERT(datetime, {value}, 126)";
            case SqlDbType.Float:
                return $"TRY_CONVERT(float, {value})";
            case SqlDbType.Int:
            case SqlDbType.BigInt:
                return $"TRY_CONVERT(bigint, {value})";
            case SqlDbType.Bit:
                return $"TRY_CONVERT(bit, {value})";
            default:
                return value;
        }
    }

    public static string EscapeColumnName(string columnName)
    {
        return "[" + columnName.Replace("]", "]]") + "]";
    }

    #endregion

    #region Rows

    /// <summary>
    /// Renders the rows: one &lt;tr&gt; per row (the extra row of the next page only tells that
    /// more rows follow) with its key (data-key) and values (data-row, as JSON), each shown
    /// column's cell through its view.
    /// </summary>
    protected void FillRecords(IEnumerable<object> rows)
    {
        var rowList = rows.Cast<IDictionary<string, object>>().ToList();

        HasMoreRows = !_grid.QueryAll && rowList.Count > RecordsPerSelect;
        if (HasMoreRows)
        {
            rowList = rowList.Take(RecordsPerSelect).ToList();
        }

        var first = rowList.FirstOrDefault();
        if (first != null && first.TryGetValue("TotalRowCount", out var total) && total != null)
        {
            TotalRowCount = Convert.ToInt32(total);
        }

        _grid.Data = rowList;
        RowCount = rowList.Count;
        HtmlRowsList = new List<string>();

        if (_grid.GetDataOnly)
        {
            Html = "";
            return;
        }

        var viewCache = new Dictionary<string, IView>();
        var columns = RequestedView?.VisibleColumns ?? new List<Column>();
        // The columns fetched for the server alone are not sent in the row's values.
        var noClientRender = (RequestedView?.SelectableColumns ?? new List<Column>())
            .Where(c => c.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender))
            .Select(c => c.Definition.DisplayDbColumn)
            .ToHashSet();

        foreach (var row in rowList)
        {
            using (var writer = new StringWriter())
            {
                var cellHelper = new CellHelper(writer, _grid, _ctx, viewCache);

                writer.Write("<tr");
                if (_grid.KeyColumn != null && row.TryGetValue(_grid.KeyColumn.DisplayDbColumn, out var key))
                {
                    writer.Write(" data-key=\"" + System.Net.WebUtility.HtmlEncode(Convert.ToString(key)) + "\"");
                }
                // The row's values (the fetched columns by their DB names) for the page's scripts: $(tr).data('row').
                var rowValues = new Dictionary<string, object>();
                foreach (var value in row.Where(v => !noClientRender.Contains(v.Key)))
                {
                    rowValues[value.Key] = value.Value;
                }
                writer.Write(" data-row=\"" + System.Net.WebUtility.HtmlEncode(JsonConvert.SerializeObject(rowValues)) + "\"");
                var rowClass = _grid.RowClass(row);
                if (!string.IsNullOrEmpty(rowClass))
                {
                    writer.Write(" class=\"" + System.Net.WebUtility.HtmlEncode(rowClass) + "\"");
                }
                writer.Write(">");

                foreach (var column in columns)
                {
                    cellHelper.RenderCell(column, row);
                }

                writer.Write("</tr>");
                HtmlRowsList.Add(writer.ToString());
            }
        }

        Html = string.Concat(HtmlRowsList);
    }

    /// <summary>
    /// A partial view by name ("Grid/Cells/StringCell") or path ("~/Views/....cshtml").
    /// </summary>
    public static IView GetPartialView(string viewName, ActionContext context)
    {
        if (context?.HttpContext == null)
        {
            return null;
        }

        var engine = context.HttpContext.RequestServices.GetRequiredService<IRazorViewEngine>();

        var result = viewName.EndsWith(".cshtml", StringComparison.OrdinalIgnoreCase)
            ? engine.GetView(null, viewName, false)
            : engine.FindView(context, viewName, false);

        if (!result.Success)
        {
            throw new InvalidOperationException($"The view '{viewName}' was not found: {string.Join(", ", result.SearchedLocations ?? Enumerable.Empty<string>())}");
        }

        return result.View;
    }

    #endregion

    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            view = RequestedView,
            rowCount = RowCount,
            totalRowCount = TotalRowCount,
            unreadTicketsCount = UnreadTicketsCount,
            hasMoreRows = HasMoreRows,
            rowsHtml = Html,
            htmlRowsList = HtmlRowsList,
            archive = Archive,
            stateString = StateString,
            viewRestored = ViewRestored,
            viewNewNotSaved = ViewNewNotSaved,
            additional = AdditionalParameters,
            callback = Callback
        });
    }
}
