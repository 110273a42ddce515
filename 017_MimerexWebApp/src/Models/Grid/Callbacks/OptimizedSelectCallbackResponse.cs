/*
 * Base for grid callbacks that build SQL in two layers with SelectBuilder. Subclasses fill
 * _innerSelect with tables, columns and base conditions. WrapQuery then wraps it as
 * "OriginalQuery" in an outer select that adds column filters, visible columns, sorting and either
 * paging or a row count. WrapQueryForPossibleValues wraps the same inner select to list the
 * distinct values of one filter column. Both store the final SQL in _query and collect parameters
 * in _whereParameters.
 */
using Mimerex.API.Utils.SqlBuilder;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.WebApp.Models.Grid.Callbacks
{
    public abstract class OptimizedSelectCallbackResponse : SelectCallbackResponse
    {
        /// <summary>
        /// Shared between the subclass query setup and the wrap methods, so it must be filled
        /// before either wrap runs.
        /// </summary>
        protected SelectBuilder _innerSelect = new SelectBuilder();

        public OptimizedSelectCallbackResponse(WebGrid grid) : base(grid) { }

        public OptimizedSelectCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid) { }

        /// <summary>
        /// Left empty because filters are applied in AddWhere while wrapping.
        /// </summary>
        protected override void PrepareWhere()
        {
        }

        /// <summary>
        /// No hints by default. A subclass override applies its hints to every outer query built
        /// here.
        /// </summary>
        protected virtual IEnumerable<string> QueryHints => [];
        protected void AddQueryHints(SelectBuilder builder)
        {
            foreach (var hint in QueryHints)
            {
                builder.QueryHint(hint);
            }
        }

        protected override void PrepareWhereForPossibleValues()
        {
        }

        protected override void WrapQuery()
        {
            var outerSelect = new SelectBuilder();

            // Count mode returns one row with the number of filtered inner rows, and optionally
            // the unread count, in place of the data.
            if (_getCountOnly)
            {
                var visibleColumns = new List<string>() { "TotalRowCount" };

                outerSelect.From(_innerSelect, "OriginalQuery");
                outerSelect.AddExpression("COUNT(*)", "TotalRowCount");

                if (UnreadTicketsCountEnabled)
                {
                    // Counts the rows whose TicketDisplayed value is 0.
                    outerSelect.AddExpression("SUM(CASE WHEN OriginalQuery.[TicketDisplayed] = 0 THEN 1 ELSE 0 END)", "UnreadTicketsCount");
                    visibleColumns.Add("UnreadTicketsCount");
                }

                AddWhere(outerSelect);

                outerSelect.SetVisibleColumns(visibleColumns);
            }
            else
            {
                AddColumns(outerSelect);
                AddWhere(outerSelect);
                SetOrderBy(outerSelect);
            }

            if (!_grid.QueryAll && !_getCountOnly)
            {
                // StartRow and one row more than RecordsPerSelect are requested. For example, a
                // RecordsPerSelect of 50 asks for 51 rows from StartRow. Count queries and
                // QueryAll grids are never paged.
                outerSelect.Page(StartRow, RecordsPerSelect + 1, 60);
            }

            AddQueryHints(outerSelect);

            var built = outerSelect.Build();

            if (!built.IsSuccess)
            {
                // A failed build throws, with the builder's result text in the message.
                throw new Exception($"Errors in SELECT query:\n{built}");
            }

            // Parameters created by the outer builder are copied to _whereParameters so they
            // travel with the query.
            foreach (var parameter in outerSelect.Parameters)
            {
                _whereParameters.Add(parameter.Key, parameter.Value);
            }

            _query = built.Value;
        }

        protected override void WrapQueryForPossibleValues()
        {
            var filterColumn = GetFilterColumn();

            var column = filterColumn.DisplayDbColumn;

            var outerSelect = new SelectBuilder();

            // String values get '|' appended and a binary collation before DISTINCT. This keeps
            // values that differ in case, accent or trailing spaces apart and turns NULL into an
            // empty string. The outer select strips the last character: 'ab ' becomes 'ab |', LEN
            // gives 4, and SUBSTRING 1..3 returns 'ab '.
            if(filterColumn.DbType == DbType.String)
            {
                SelectBuilder innerQuery = new SelectBuilder()
                    .Distinct()
                    .From(_innerSelect, "OriginalQuery")
                    .AddExpression("ISNULL(CAST(OriginalQuery.[" + column + "] AS NVARCHAR(MAX)), '') + '|' COLLATE Latin1_General_BIN2", "Value");
                // The column's own filter is skipped so the value list is not narrowed by itself.
                AddWhere(innerQuery, column);

                outerSelect.From(innerQuery, "NumberedQuery")
                    .AddExpression("SUBSTRING(CAST(NumberedQuery.[Value] AS NVARCHAR(MAX)), 1, LEN(NumberedQuery.[Value]) - 1) COLLATE Latin1_General_CI_AI", "Value");
            } else
            {
                outerSelect.From(_innerSelect, "OriginalQuery", [$"{column} Value"]);
                AddWhere(outerSelect, column);
            }

            // At most 2001 distinct values come back, sorted by Value.
            outerSelect.Distinct()
                .Top(2001)
                .SetVisibleColumns(["Value"]);

            outerSelect.OrderBy("Value");

            AddQueryHints(outerSelect);

            var built = outerSelect.Build();

            if (!built.IsSuccess)
            {
                throw new Exception($"Errors in SELECT query:\n{built}");
            }

            _query = built.Value;
        }

        /// <summary>
        /// Adds each filtered view column's condition to the builder that can see that column. If
        /// view filtering is off, nothing is added.
        /// </summary>
        protected virtual void AddWhere(SelectBuilder builder, string? skipColumnName = null)
        {
            if (!RequestedView.FilterActive)
            {
                return;
            }

            foreach (var column in RequestedView.Columns)
            {
                // Columns with no filter text, and the column named by skipColumnName, are
                // skipped.
                if (string.IsNullOrEmpty(column.Filter) || column.Definition.DisplayDbColumn == skipColumnName)
                {
                    continue;
                }

                // A ValuesFilter of 1 turns on exact matching in the parser.
                var filterExactMatch = column.ValuesFilter == 1;
                var parser = new WebApp.Models.Grid.Filter.Parser(column.Definition, column.Filter, filterExactMatch, AdditionalParameters);

                var filterBuilder = builder;
                // NameForFilter depends on where the column comes from. If the outer column wraps
                // an expression, the filter uses the outer name on this builder. If it maps to an
                // inner column, the filter goes to that column's own builder. Otherwise it refers
                // to OriginalQuery.[column].
                var outerColumn = builder.GetColumnByAlias(column.Definition.DisplayDbColumn);
                var innerColumn = outerColumn?.InnerColumn;

                if (outerColumn?.InnerColumn is ExpressionColumn) // Expression sloupce neprojdou skrz InnerColumn
                {
                    column.Definition.NameForFilter = outerColumn.GetFilterColumnName();
                }
                else if (innerColumn != null)
                {
                    column.Definition.NameForFilter = innerColumn.GetFilterColumnName();
                    filterBuilder = innerColumn.Parent;
                }
                else
                {
                    column.Definition.NameForFilter = "OriginalQuery." + EscapeColumnName(column.Definition.DisplayDbColumn);
                }

                // The parser adds any values it needs to _whereParameters. An empty result adds no
                // condition.
                var filter = parser.Parse(_whereParameters);

                column.Definition.NameForFilter = null; // Nastaveno kvůli fungování parseru, ale konkrétně name pro filter těchto filtrů je v každém callbacku jiné, tak to tady nemůže být searealizované

                if (!string.IsNullOrEmpty(filter))
                {
                    filterBuilder.Where(filter);
                }
            }
        }

        /// <summary>
        /// Sets the outer select's columns from the view's selectable columns. Plain columns pass
        /// through from the inner select, and columns with an Expression are calculated in the
        /// outer select.
        /// </summary>
        protected void AddColumns(SelectBuilder builder)
        {
            // Sestavení sloupců pro select
            var innerColumns = new List<API.Utils.SqlBuilder.Column>();
            var calculatedColumns = new List<ColumnDefinition>();
            var finalDefinitions = new List<ColumnDefinition>();

            var viewColumns = RequestedView.SelectableColumns;
            // ToDictionary throws if two selectable columns share a DisplayDbColumn.
            var viewColumnsLookup = viewColumns.ToDictionary(c => c.Definition.DisplayDbColumn);

            foreach (var column in viewColumns)
            {
                var definition = column.Definition;

                if (definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox))
                {
                    continue;
                }

                // A child column is dropped when its parent is not in the view, unless it carries
                // either always-fetch flag.
                if (definition.ParentColumnDefinition != null &&
                    (!viewColumnsLookup.ContainsKey(definition.ParentColumnDefinition.DisplayDbColumn)
                    && !definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetch)
                    && !definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender)))
                {
                    continue;
                }

                finalDefinitions.Add(definition);

                // UnreadTicketsCount becomes the constant 0 when the unread count is disabled or
                // totals load asynchronously. It still stays in the visible set.
                if (column.Definition.DisplayDbColumn == "UnreadTicketsCount" && (!UnreadTicketsCountEnabled || API.Common.DbProperty.Grid_TotalRowCount_LoadAsync))
                {
                    builder.AddExpression("0", definition.DisplayDbColumn);
                    continue;
                }

                if (string.IsNullOrEmpty(definition.Expression))
                {
                    innerColumns.Add(new API.Utils.SqlBuilder.Column(definition.DisplayDbColumn));
                }
                else
                {
                    calculatedColumns.Add(definition);
                }
            }

            // Only plain columns are listed from OriginalQuery; the calculated ones are added
            // after it as expressions.
            builder.From(_innerSelect, "OriginalQuery", innerColumns.ToArray());

            foreach (var column in calculatedColumns)
            {
                builder.AddExpression(column.Expression, column.DisplayDbColumn);
            }

            var visibleColumns = finalDefinitions.Select(d => d.DisplayDbColumn).ToHashSet();

            if (_grid.CountTotalItems && !API.Common.DbProperty.WebApp_TableItemsCount_Disable && !API.Common.DbProperty.Grid_TotalRowCount_LoadAsync)
            {
                // The window count repeats the total on every row, so it comes back without a
                // separate count query. It is added only when the grid counts items and neither
                // setting disables it or loads it asynchronously.
                builder.AddExpression("count(*) over()", "TotalRowCount");
                visibleColumns.Add("TotalRowCount");
            }
            builder.SetVisibleColumns(visibleColumns);
        }

        /// <summary>
        /// Adds custom-table columns to the inner select. Only those visible in the view are added.
        /// Each one is either a lookup subquery or a plain column taken through a left join. The
        /// join is added only when at least one column of that table is needed. The column metadata
        /// for all tables is read inside one ConnectionScope.
        /// </summary>
        protected void AddCustomColumns(SelectBuilder builder)
        {
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();

            var viewColumns = RequestedView.VisibleColumns;

            using (ConnectionScope.Get())
            {
                foreach (var customTable in _grid.CustomTables)
                {
                    var dbColumns = Database.tColumn.CustomColumns(customTable.TableName);
                    var prefix = string.IsNullOrEmpty(customTable.Prefix) ? "" : customTable.Prefix + "_";

                    var leftJoinColumns = new List<string>();
                    var localizedColumns = new List<ExpressionColumn>();

                    foreach (var column in dbColumns)
                    {
                        var columnAlias = prefix + column.sColumn;

                        //Toto testuje, jestli je potřeba založit hodnotu custom sloupce
                        if (!viewColumns.Any(x => x.Definition.DisplayDbColumn == columnAlias))
                        {
                            continue;
                        }

                        // A ']' in the column name is doubled so it stays inside the bracketed
                        // identifier.
                        var customColumnName = $"{customTable.Prefix}.[{column.sColumn.Replace("]", "]]")}]";
                        var definition = string.Empty;
                        if (column.bUseColumnValue && column.Type == "int")
                        {
                            // An int that points to a value list shows the value's text. When the
                            // column is localized, the text is the translation for the current
                            // locale.
                            definition = column.Localize ? "(SELECT ColumnValue FROM ColumnValueLoc WHERE LocaleId = " + localeId + " AND ColumnValueId = " + customColumnName + ")" : "(SELECT mColumnValue FROM tColumnValue WHERE iColumnValueId = " + customColumnName + ")";
                        }
                        else if (column.bUseColumnValue && column.Type == "nvarchar" && column.Localize)
                        {
                            // For localized text values, the translation is found by column and
                            // stored value. If there is none, the stored value itself is shown.
                            definition = @$"
ISNULL(
    (
        SELECT TOP 1 cvl.ColumnValue
        FROM ColumnValueLoc cvl
        INNER JOIN tColumnValue cv ON cv.iColumnValueId = cvl.ColumnValueId
        WHERE cvl.LocaleId = {localeId} AND cvl.ColumnId = {column.iColumnId} AND cv.mColumnValue = {customColumnName}
    ),
    {customColumnName}
)
";
                        }
                        else if (column.Type == "user")
                        {
                            // A user column shows the person's name for the stored id.
                            definition = "(SELECT TOP 1 sPerson FROM tPerson WHERE iPersonId = " + customColumnName + ")";
                        }
                        else
                        {
                            // Any other column is selected through the join as "name alias".
                            leftJoinColumns.Add(column.sColumn + " " + columnAlias);
                        }

                        if (!string.IsNullOrEmpty(definition))
                        {
                            localizedColumns.Add(new ExpressionColumn(definition, columnAlias));
                        }
                    }

                    // A table whose columns are all hidden adds no join.
                    if (leftJoinColumns.Count > 0 || localizedColumns.Count > 0)
                    {
                        builder.LeftJoin(customTable.TableName, customTable.Prefix, customTable.JoinCondition, leftJoinColumns);
                    }

                    foreach (var column in localizedColumns)
                    {
                        builder.AddExpression(column.Expression, column.Alias);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by the view's sorted columns in their Sort.Order sequence. With none, the grid's
        /// default sort expression is parsed instead.
        /// </summary>
        protected virtual void SetOrderBy(SelectBuilder builder)
        {
            // Sestavení sort string
            var columnsWithSorting = RequestedView.Columns
                .Where(c => { return c.Sort.Order > -1 && c.Sort.Direction != SortDirection.None; })
                .OrderBy(c => c.Sort.Order);

            if (!columnsWithSorting.Any())
            {
                string defaultSortExpression = _grid.DefaultSortExpression();
                builder.ParseOrderBy(defaultSortExpression);
            }
            else
            {
                foreach (var col in columnsWithSorting)
                {
                    // A column's OrderBy may list several expressions separated by commas, and
                    // each gets the column's direction. For example, "A, B" sorted descending
                    // becomes A DESC, B DESC. Date and DateTime columns, and columns marked
                    // OrderNullLast, put NULLs last.
                    var orders = col.Definition.OrderBy.Split(',');
                    foreach (var o in orders)
                    {
                        var column = o.Trim();
                        var orderNullsLast = col.Definition.Type == SqlDbType.DateTime || col.Definition.Type == SqlDbType.Date || col.Definition.OrderNullLast;
                        builder.OrderBy(column, col.Sort.Direction == SortDirection.Ascending, orderNullsLast);
                    }
                }

                // Pridame vzdy sort podle klice
                if (_grid.KeyColumn != null && !string.IsNullOrEmpty(_grid.KeyColumn.DisplayDbColumn) && _grid.KeyColumn.KeyInDefaultSort)
                {
                    // The key column is added only when the view has its own sort, the key column
                    // has a name and it is marked KeyInDefaultSort.
                    builder.OrderBy(_grid.KeyColumn.DisplayDbColumn);
                }
            }
        }
    }
}
