/*
 * Assembles a T-SQL SELECT statement from fluent calls: From and Join register column sources and
 * their columns, the clause methods record WHERE, GROUP BY, ORDER BY, TOP, DISTINCT, paging and
 * hints, and Build renders the text. Problems are collected in an error list instead of thrown,
 * tagged with a counter that each tracked call bumps so an error points to the call that caused
 * it. Build first runs Parse, which scans expressions, join conditions and where conditions for
 * alias.[column] references and links columns and sources to their users. Nested SelectBuilders
 * act as subqueries and are built recursively.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Mimerex.API.Utils.SqlBuilder;

public partial class SelectBuilder
{
    /// <summary>
    /// Every registered source, the FROM source and each join, in the order added; Parse looks
    /// references up here by alias.
    /// </summary>
    internal readonly List<ColumnSource> _columnSources = new();
    private readonly List<JoinDefinition> _joins = new();
    /// <summary>
    /// Builder-wide index of output and expression column aliases, so no two visible columns share
    /// an alias across sources.
    /// </summary>
    private readonly Dictionary<string, Column> _columnsByAlias = new();
    private readonly List<WhereCondition> _whereConditions = new();
    private readonly List<OrderByClause> _orderByClauses = new();
    private readonly List<Column> _groupByColumns = new();
    /// <summary>
    /// Source aliases already taken; AddSource rejects a second source with the same alias.
    /// </summary>
    private readonly HashSet<string> _usedAliases = new();
    private readonly List<ExpressionColumn> _expressions = new();

    private string _contextMethodName = string.Empty;

    /// <summary>
    /// Incremented by SetContext on each tracked public call, so the first From call is 1, the next
    /// tracked call 2, and so on; AddError stamps errors with it.
    /// </summary>
    private int _contextMethodNumber;
    private readonly List<ParseError> _errors = new();
    private readonly List<string> _queryHints = new();

    /// <summary>
    /// When true, a bracketed reference in an expression or condition to a column not declared on
    /// its source adds that column as a hidden internal column instead of recording an error.
    /// </summary>
    public bool AutoAddInternalColumns { get; set; } = true;
    public List<Column> Columns { get; } = new();

    public TableSource FromSource { get; private set; } = new();
    public Dictionary<string, object> Parameters { get; } = new();
    private int? _top;
    private int? _pageOffset;
    private int? _pageSize;
    private int? _pageOptimizeFor;
    public IReadOnlyList<ParseError> Errors => _errors;
    private bool HasErrors => _errors.Count > 0;
    private bool _isDistinct;

    /// <summary>
    /// Column names may carry an alias after a space, e.g. "Name DisplayName"; internal names are
    /// registered but kept out of the select list.
    /// </summary>
    public SelectBuilder From(string tableNameOrExpression, string alias, IEnumerable<string>? outputColumnNames = null, IEnumerable<string>? internalColumnNames = null)
    {
        SetContext(nameof(From), true);
        FromSource = new TableSource { Parent = this, TableNameOrExpression = tableNameOrExpression, Alias = alias, IsRequired = true };
        IEnumerable<Column> outputColumns = GetColumnsFromNames(outputColumnNames);
        AddSource(FromSource, outputColumns, internalColumnNames);
        return this;
    }

    public SelectBuilder From(string tableNameOrExpression, string alias, params Column[] outputColumns)
    {
        SetContext(nameof(From), true);
        FromSource = new TableSource { Parent = this, TableNameOrExpression = tableNameOrExpression, Alias = alias, IsRequired = true };
        AddSource(FromSource, outputColumns, Array.Empty<string>());
        return this;
    }

    /// <summary>
    /// The subquery is not built here; TableSource.GetFromString builds it when this builder is
    /// built.
    /// </summary>
    public SelectBuilder From(SelectBuilder subQuery, string alias, IEnumerable<string> outputColumnNames)
    {
        SetContext(nameof(From), true);
        FromSource = new TableSource { SubQuery = subQuery, Alias = alias, IsRequired = true };
        var outputColumns = GetColumnsFromNames(outputColumnNames);
        AddSource(FromSource, outputColumns, Array.Empty<string>());
        return this;
    }

    public SelectBuilder From(SelectBuilder subQuery, string alias, params Column[] outputColumns)
    {
        SetContext(nameof(From), true);
        FromSource = new TableSource { SubQuery = subQuery, Alias = alias, IsRequired = true };
        AddSource(FromSource, outputColumns, Array.Empty<string>());
        return this;
    }

    /// <summary>
    /// Linear search over sources by exact alias; returns null when no source has it.
    /// </summary>
    public ColumnSource? GetColumnSource(string alias)
    {
        return _columnSources.FirstOrDefault(s => s.Alias == alias);
    }

    public Column? GetColumnByAlias(string alias)
    {
        _columnsByAlias.TryGetValue(alias, out var result);
        return result;
    }

    public SelectBuilder Join(JoinType joinType, string tableNameOrExpression, string alias,
        string joinCondition, IEnumerable<string>? outputColumnNames = null, IEnumerable<string>? internalColumnNames = null)
    {
        SetContext(nameof(Join), true);
        var outputColumns = GetColumnsFromNames(outputColumnNames);
        return AddJoin(tableNameOrExpression, joinType, joinCondition, alias, outputColumns, internalColumnNames);
    }

    public SelectBuilder Join(JoinType joinType, string tableNameOrExpression, string alias, string joinCondition,
        params Column[] outputColumns)
    {
        SetContext(nameof(Join), true);
        return AddJoin(tableNameOrExpression, joinType, joinCondition, alias, outputColumns, Array.Empty<string>());
    }

    public SelectBuilder Join(JoinType joinType, SelectBuilder subquery, string alias, string joinCondition,
        params Column[] outputColumns)
    {
        SetContext(nameof(Join), true);
        return AddJoin(subquery, joinType, joinCondition, alias, outputColumns);
    }

    public SelectBuilder InnerJoin(string tableNameOrExpression, string alias, string joinCondition,
        IEnumerable<string>? outputColumns = null, IEnumerable<string>? internalColumnNames = null)
    {
        return Join(JoinType.Inner, tableNameOrExpression, alias, joinCondition, outputColumns, internalColumnNames);
    }

    public SelectBuilder LeftJoin(string tableNameOrExpression, string alias, string joinCondition,
        IEnumerable<string>? outputColumns = null, IEnumerable<string>? internalColumnNames = null)
    {
        return Join(JoinType.Left, tableNameOrExpression, alias, joinCondition, outputColumns, internalColumnNames);
    }

    /// <summary>
    /// CROSS APPLY has no ON condition, so an empty condition string is passed.
    /// </summary>
    public SelectBuilder CrossApply(string tableNameOrExpression, string alias, IEnumerable<string>? outputColumns,
        IEnumerable<string>? internalColumnNames = null)
    {
        return Join(JoinType.CrossApply, tableNameOrExpression, alias, string.Empty, outputColumns, internalColumnNames);
    }

    /// <summary>
    /// The alias shares one namespace with output columns; a clash records an error and leaves the
    /// builder unchanged.
    /// </summary>
    public SelectBuilder AddExpression(string expression, string alias)
    {
        SetContext(nameof(AddExpression), true);
        if (_columnsByAlias.TryGetValue(alias, out var existing))
        {
            AddError($"Column alias '{alias}' already exists in '{existing.Source?.Alias}.{existing.AliasOrName}'");
            return this;
        }
        var column = new ExpressionColumn(expression, alias)
        {
            Parent = this,
            IsVisible = true,
        };
        Columns.Add(column);
        _columnsByAlias.Add(alias, column);
        _expressions.Add(column);
        return this;
    }

    /// <summary>
    /// Blank conditions and exact duplicate strings are ignored; conditions render joined with AND,
    /// each in parentheses.
    /// </summary>
    public SelectBuilder Where(string condition)
    {
        SetContext(nameof(Where), true);
        if (string.IsNullOrWhiteSpace(condition) || _whereConditions.Any(c => c.Expression == condition))
            return this;

        _whereConditions.Add(new WhereCondition { Expression = condition });
        return this;
    }

    /// <summary>
    /// An unresolved name records an error through GetColumnByExpression and adds nothing.
    /// </summary>
    public SelectBuilder GroupBy(string columnName)
    {
        SetContext(nameof(GroupBy), true);
        var column = GetColumnByExpression(columnName);
        if (column != null)
            _groupByColumns.Add(column);

        return this;
    }

    public SelectBuilder OrderBy(string columnName, bool ascending = true, bool sortNullLast = false)
    {
        SetContext(nameof(OrderBy), true);
        return OrderByInternal(columnName, ascending, sortNullLast);
    }

    /// <summary>
    /// Rendered as TOP(n) right after SELECT and DISTINCT.
    /// </summary>
    public SelectBuilder Top(int top)
    {
        _top = top;
        return this;
    }

    public SelectBuilder Distinct()
    {
        _isDistinct = true;
        return this;
    }

    public SelectBuilder Page(int offset, int size, int? optimizeFor = null)
    {
        _pageOffset = offset;
        _pageSize = size;
        _pageOptimizeFor = optimizeFor;
        return this;
    }

    public SelectBuilder QueryHint(string hint)
    {
        if (!string.IsNullOrWhiteSpace(hint) && !_queryHints.Contains(hint))
            _queryHints.Add(hint);
        return this;
    }

    /// <summary>
    /// Accepts "alias.column" or "column", with optional brackets around the column. With an alias,
    /// e.g. "p.[Id]", it looks in source p for a column whose Name is Id; without one it matches
    /// builder columns by AliasOrName. More than one dot, e.g. "a.b.c", records an error and
    /// returns null.
    /// </summary>
    private Column? GetColumnByExpression(string columnName)
    {
        Column? column = null;
        var parts = columnName.Split('.');
        if (parts.Length > 2)
        {
            AddError($"Invalid column name '{columnName}'");
            return null;
        }

        var columnSourceAlias = parts.Length > 1 ? parts[0] : string.Empty;
        var columnNameOnly = parts.Length > 1 ? parts[1].Trim('[', ']') : parts[0].Trim('[', ']');
        if (!string.IsNullOrEmpty(columnSourceAlias))
        {
            var source = _columnSources.FirstOrDefault(s => s.Alias == columnSourceAlias);
            if (source == null)
            {
                AddError($"Column source alias '{columnSourceAlias}' not found");
                return null;
            }

            column = source.Columns.FirstOrDefault(c => c.Name == columnNameOnly);
            if (column == null)
            {
                AddError($"Column '{columnNameOnly}' not found in source '{columnSourceAlias}'");
                return null;
            }
        }
        else
        {
            column = Columns.FirstOrDefault(c => c.AliasOrName == columnNameOnly);
            if (column == null)
            {
                AddError($"Column '{columnNameOnly}' not found");
                return null;
            }
        }

        return column;
    }

    /// <summary>
    /// A column already in the ORDER BY list is skipped, so the first direction given for it is
    /// kept.
    /// </summary>
    private SelectBuilder OrderByInternal(string columnName, bool ascending = true, bool sortNullLast = false)
    {
        var column = GetColumnByExpression(columnName);
        if (column != null && !_orderByClauses.Any(c => c.Column == column))
        {
            _orderByClauses.Add(new OrderByClause
            {
                Column = column,
                Ascending = ascending,
                SortNullLast = sortNullLast,
            });
        }

        return this;
    }

    /// <summary>
    /// Subqueries are reset first with no filter, making all their columns visible. Here, null
    /// makes every column visible; otherwise expression columns match by Alias and others by
    /// AliasOrName.
    /// </summary>
    public SelectBuilder SetVisibleColumns(IEnumerable<string>? columns = null)
    {
        SetContext(nameof(SetVisibleColumns), true);
        foreach (var s in _columnSources)
            s.SubQuery?.SetVisibleColumns();

        foreach (var column in Columns)
        {
            var name = column is ExpressionColumn ? column.Alias : column.AliasOrName;
            column.IsVisible = columns == null || columns.Contains(name);
        }

        return this;
    }

    public void SetWhere(params string[] conditions)
    {
        SetContext(nameof(SetWhere), true);
        // Blank and repeated entries within this call are dropped before the conditions are
        // appended.
        _whereConditions.AddRange(conditions.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().Select(c => new WhereCondition { Expression = c }));
    }

    /// <summary>
    /// Splits a comma list such as "Name ASC, Date DESC" into items and hands them to SetOrderBy.
    /// </summary>
    public void ParseOrderBy(string orderByExpression)
    {
        SetContext(nameof(ParseOrderBy), true);
        var columns = orderByExpression.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        SetOrderBy(columns);
    }

    public void SetOrderBy(params string[] columnsWithOrder)
    {
        SetContext(nameof(SetOrderBy), true);
        // Replaces any existing ORDER BY list rather than appending to it.
        _orderByClauses.Clear();
        foreach (var expr in columnsWithOrder)
        {
            var parts = expr.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (parts.Length == 0)
                continue;

            var column = parts[0];
            // Ascending unless a second word is present and is not ASC (case-insensitive): "Date"
            // and "Date asc" sort ascending, "Date DESC" descending.
            var ascending = parts.Length <= 1 || parts[1].Equals("ASC", StringComparison.CurrentCultureIgnoreCase);
            OrderByInternal(column, ascending, false);
        }
    }

    public BuildResult Build(string indent = "")
    {
        // Parse is skipped when registration already failed, and its own errors are checked right
        // after, so no SQL is produced while any error exists.
        if (!HasErrors)
            Parse();

        if (HasErrors)
            return BuildResult.Failure(_errors);

        var sb = new StringBuilder();

        // SELECT
        sb.Append($"{indent}SELECT");
        if (_isDistinct)
            sb.Append(" DISTINCT");

        if (_top.HasValue)
            sb.Append($" TOP({_top.Value})");

        sb.AppendLine();

        // Columns
        var fromColumns = FromSource.GetColumnString(indent + "  ");
        // Joins contribute columns even when they render no JOIN text; empty column strings are
        // dropped so no stray comma appears.
        var joinColumns = string.Join(",\n", _joins.Select(j => j.GetColumnString(indent + "  ")).Where(j => j != ""));
        var expressionColumns = string.Join(",\n", _expressions
            .Where(e => e.IsInSelectList)
            .Select(e => indent + "  " + e.GetColumnExpression().Replace("\n", "\n" + indent + "  ")));

        var hasColumns = false;
        if (!string.IsNullOrEmpty(fromColumns))
        {
            sb.Append(fromColumns);
            hasColumns = true;
        }

        if (!string.IsNullOrEmpty(joinColumns))
        {
            if (hasColumns)
                sb.AppendLine(",");
            sb.Append(joinColumns);
            hasColumns = true;
        }

        if (!string.IsNullOrEmpty(expressionColumns))
        {
            if (hasColumns)
                sb.AppendLine(",");
            sb.Append(expressionColumns);
            hasColumns = true;
        }

        // With no columns at all, a constant placeholder column keeps the SELECT list valid.
        if (!hasColumns)
            sb.Append(indent + "    1 AS [OneColumn]");

        sb.AppendLine();
        //FROM
        sb.AppendLine(FromSource.GetFromString(indent));

        // JOINs
        foreach (var join in _joins)
        {
            // Only joins flagged as rendered emit JOIN text.
            if (!join.IsRendered)
                continue;
            
            sb.AppendLine(join.GetJoinString(indent));
        }

        // WHERE
        if (_whereConditions.Any())
        {
            // With indent "" and conditions a and b this yields "WHERE (a)" then a new line "  AND
            // (b)"; multi-line conditions are re-indented by GetIndentedExpression.
            var conditions = string.Join($"\n  {indent}AND ", _whereConditions.Select(w => "(" + GetIndentedExpression(w.Expression, indent) + ")"));
            sb.Append($"{indent}WHERE {conditions}");
        }

        // GROUP BY
        if (_groupByColumns.Any())
        {
            sb.AppendLine();
            sb.AppendLine($"{indent}GROUP BY");
            sb.Append($"{indent}  ");
            var groupCols = string.Join(",\n" + indent + "  ", _groupByColumns.Select(c => c.GroupColumnName));
            sb.Append(groupCols);
        }

        // ORDER BY
        if (_orderByClauses.Any())
        {
            sb.AppendLine();
            sb.AppendLine($"{indent}ORDER BY");
            sb.Append($"{indent}  ");
            // Each clause renders through OrderByClause.ToString.
            var orderCols = string.Join(",\n" + indent + "  ", _orderByClauses);
            sb.Append(orderCols);
        }
        
        // OFFSET / FETCH
        var options = new List<string>();
        if (_pageOffset.HasValue && _pageSize.HasValue)
        {
            sb.AppendLine();
            sb.AppendLine($"{indent}OFFSET {_pageOffset.Value} ROWS");
            // Example: Page(20, 10, 50) gives OFFSET 20 ROWS, FETCH NEXT @pageSize ROWS ONLY,
            // Parameters["@pageSize"] = 10, and OPTION(OPTIMIZE FOR (@pageSize = 50)).
            if (_pageOptimizeFor != null)
            {
                Parameters["@pageSize"] = _pageSize.Value;
                sb.Append($"{indent}FETCH NEXT @pageSize ROWS ONLY");
                options.Add($"OPTIMIZE FOR (@pageSize = {_pageOptimizeFor.Value})");
            }
            else
            {
                sb.AppendLine($"{indent}FETCH NEXT {_pageSize.Value} ROWS ONLY");
            }
        }

        //HINTS
        options.AddRange(_queryHints);
        // OPTIMIZE FOR and query hints share one OPTION clause, comma separated.
        if (options.Count > 0)
        {
            sb.AppendLine();
            sb.Append($"{indent}OPTION({string.Join(", ", options)})");
        }
        return BuildResult.Success(sb.ToString());
    }

    /// <summary>
    /// Same as Build but throws with every error on its own line.
    /// </summary>
    public string BuildOrThrow(string indent = "")
    {
        var result = Build(indent);
        if (!result.IsSuccess)
            throw new InvalidOperationException("Found errors:" + Environment.NewLine + string.Join(Environment.NewLine, result.Errors));

        return result.Value!;
    }

    /// <summary>
    /// Matches a reference such as p.[Name]: a letter-led alphanumeric alias, a dot, then a
    /// bracketed name; unbracketed names like p.Name are not matched.
    /// </summary>
    [GeneratedRegex(@"[a-zA-Z][a-zA-Z0-9]*\.\[[^\]]+\]", RegexOptions.Compiled)]
    private static partial Regex ColumnRegex();
    private static readonly Regex columnPattern = ColumnRegex();

    private void AddError(string message)
    {
        _errors.Add(new ParseError(_contextMethodNumber, _contextMethodName, message));
    }

    /// <summary>
    /// Parse passes false for its later phases so all Build-time errors share one call number.
    /// </summary>
    private void SetContext(string context, bool updateMethodNumber = true)
    {
        _contextMethodName = context;
        if (updateMethodNumber)
            _contextMethodNumber++;
    }

    /// <summary>
    /// A duplicate alias records an error and the source and its columns are not registered at all.
    /// </summary>
    private SelectBuilder AddSource(TableSource source, IEnumerable<Column> outputColumns, IEnumerable<string>? internalColumnNames)
    {
        if (_usedAliases.Contains(source.Alias))
        {
            AddError("Alias '" + source.Alias + "' already used");
            return this;
        }
        _columnSources.Add(source);
        // Joins are also kept separately because Build renders them after the FROM line.
        if (source is JoinDefinition jd)
            _joins.Add(jd);

        _usedAliases.Add(source.Alias);
        SetColumns(source, outputColumns, internalColumnNames);
        return this;
    }

    /// <summary>
    /// Only inner joins are marked required.
    /// </summary>
    private SelectBuilder AddJoin(string tableNameOrExpression, JoinType joinType, string onCondition, string alias,
        IEnumerable<Column>? outputColumns, IEnumerable<string>? internalColumnNames)
    {
        var join = new JoinDefinition
        {
            Parent = this,
            TableNameOrExpression = tableNameOrExpression,
            Alias = alias,
            JoinType = joinType,
            OnCondition = onCondition,
            IsRequired = joinType == JoinType.Inner,
        };

        AddSource(join, outputColumns, internalColumnNames);
        return this;
    }

    private SelectBuilder AddJoin(SelectBuilder subQuery, JoinType joinType, string onCondition, string alias, Column[] outputColumns)
    {
        var join = new JoinDefinition
        {
            Parent = this,
            SubQuery = subQuery,
            Alias = alias,
            JoinType = joinType,
            OnCondition = onCondition,
            IsRequired = joinType == JoinType.Inner,
        };

        AddSource(join, outputColumns, Array.Empty<string>());
        return this;
    }

    /// <summary>
    /// Each entry is split on whitespace: "Name DisplayName" becomes column Name with alias
    /// DisplayName, and a single word becomes a column with no alias. A null list yields no
    /// columns.
    /// </summary>
    private IEnumerable<Column>? GetColumnsFromNames(IEnumerable<string>? columnNames)
    {
        if (columnNames == null)
            yield break;

        foreach (var c in columnNames)
        {
            var parts = c.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            var name = parts[0];
            if (parts.Length > 1)
            {
                var alias = parts[1];
                yield return new Column(name, alias);
            }
            else
            {
                yield return new Column(c, null);
            }
        }
    }

    /// <summary>
    /// Links each expression, join condition and where condition to the sources it references, then
    /// copies each ORDER BY direction onto its column.
    /// </summary>
    private void Parse()
    {
        SetContext("Build.Expressions", true);
        foreach (var e in _expressions)
        {
            e.DependsOn = GetDependsOn(e.Expression, expressionColumn: e);
        }

        SetContext("Build.Joins", false);
        foreach (var j in _joins)
        {
            j.DependsOn = GetDependsOn(j.OnCondition, joinDefinition: j);
        }

        SetContext("Build.WhereConditions", false);
        foreach (var j in _whereConditions)
        {
            j.DependsOn = GetDependsOn(j.Expression, whereCondition: j);
        }

        foreach (var o in _orderByClauses)
        {
            if (o.Column != null)
                o.Column.SortDirection = o.Ascending ? Sort.Asc : Sort.Desc;
        }
    }

    /// <summary>
    /// For each alias.[column] match it resolves the source and column, auto-adding the column as
    /// internal when allowed, then records back links from source and column to the expression,
    /// join or condition that uses them. Unknown aliases or columns record an error and are
    /// skipped.
    /// </summary>
    private HashSet<ColumnSource> GetDependsOn(string expression, ExpressionColumn? expressionColumn = null, JoinDefinition? joinDefinition = null, WhereCondition? whereCondition = null)
    {
        var dependsOn = new HashSet<ColumnSource>();
        var matches = columnPattern.Matches(expression);

        // Aliases are unique because AddSource rejects duplicates, so the dictionary cannot hit a
        // key clash.
        var sourceLookup = _columnSources.ToDictionary(s => s.Alias);

        foreach (Match match in matches)
        {
            var fullRef = match.Value;
            var parts = fullRef.Split('.');
            // A bracketed name that holds a dot, e.g. p.[a.b], splits into three parts and is
            // reported here.
            if (parts.Length != 2)
            {
                AddError($"Invalid column reference '{fullRef}'");
                continue;
            }

            var sourceAlias = parts[0];
            var columnName = parts[1].Trim('[', ']');

            if (!sourceLookup.TryGetValue(sourceAlias, out var source))
            {
                AddError($"Source {sourceAlias} not found");
                continue;
            }

            var column = source.Columns.FirstOrDefault(c => c.Name == columnName);

            if (column == null && AutoAddInternalColumns)
            {
                column = AddInternalColumn(source, columnName);
            }

            if (column == null)
            {
                AddError($"Column '{columnName}' not found in source '{sourceAlias}'");
                continue;
            }

            dependsOn.Add(source);

            if (expressionColumn != null)
            {
                source.DependentExpressions.Add(expressionColumn);
                column.UsedInColumns.Add(expressionColumn);
            }

            // A join that refers to its own columns in its ON condition is not recorded as
            // depending on itself.
            if (joinDefinition != null && source != joinDefinition)
            {
                source.DependentJoins.Add(joinDefinition);
                column.UsedInJoins.Add(joinDefinition);
            }

            if (whereCondition != null)
            {
                whereCondition.DependsOn.Add(source);
                column.UsedInWhereConditions.Add(whereCondition);
            }
        }

        return dependsOn;
    }

    /// <summary>
    /// Internal columns are added first, then output columns, then any remaining non-internal
    /// subquery columns as hidden internal columns linked to their inner column.
    /// </summary>
    private void SetColumns(ColumnSource source, IEnumerable<Column> outputColumns, IEnumerable<string>? internalColumnNames)
    {
        internalColumnNames ??= Array.Empty<string>();
        outputColumns ??= Array.Empty<Column>();

        foreach (var internalName in internalColumnNames)
            AddInternalColumn(source, internalName);

        foreach (var column in outputColumns)
            AddOutputColumn(source, column);

        // add all vissible inner query columns as internal column
        if (source.SubQuery != null)
        {
            foreach (var innerQueryColumn in source.SubQuery.Columns.Where(c => !c.IsInternal))
            {
                // Columns already declared on this source by the caller are not added twice.
                if (!source.ColumnsByAlias.ContainsKey(innerQueryColumn.AliasOrName))
                {
                    var column = new Column(innerQueryColumn.AliasOrName) { IsInternal = true, Parent = this, InnerColumn = innerQueryColumn };
                    innerQueryColumn.UsedInColumns.Add(column);
                    source.AddColumn(column);
                    Columns.Add(column);
                }
            }
        }
    }

    /// <summary>
    /// Returns null with an error when the source already has a column by that name or alias; a
    /// subquery column that cannot be found still gets added, with an error recorded.
    /// </summary>
    private Column? AddInternalColumn(ColumnSource source, string name)
    {
        if (source.ColumnsByAlias.TryGetValue(name, out var existing))
        {
            AddError($"Column '{source.Alias}.{name}' already exists in '{existing.Name} AS {existing.Alias}'");
            return null;
        }

        var column = new Column(name)
        {
            Parent = this,
            IsInternal = true,
            IsVisible = false,
        };
        if (source.SubQuery != null)
        {
            column.InnerColumn = source.SubQuery.Columns.FirstOrDefault(c => c.AliasOrName == column.Name);
            if (column.InnerColumn == null)
            {
                AddError($"Column name '{source.Alias}.{column.Name}' not found in subquery");
            }
        }

        source.AddColumn(column);
        return column;
    }

    /// <summary>
    /// Two uniqueness checks apply: within the source and across the whole builder. On failure
    /// nothing is registered and false is returned.
    /// </summary>
    private bool AddOutputColumn(ColumnSource source, Column column)
    {
        var key = column.AliasOrName;
        if (source.ColumnsByAlias.ContainsKey(key))
        {
            AddError($"Column '{source.Alias}.{key}' already exists in {source.Alias}");
            return false;
        }

        if (_columnsByAlias.TryGetValue(key, out var existing))
        {
            AddError($"Column alias '{source.Alias}.{key}' already exists in '{existing.Source?.Alias}.{existing.AliasOrName}'");
            return false;
        }

        column.Parent = this;
        column.DependsOn.Add(source);
        column.IsVisible = true;

        // Expression columns have no counterpart inside the subquery, so only plain columns are
        // linked to an inner column.
        if (source.SubQuery != null && column is not ExpressionColumn)
        {
            column.InnerColumn = source.SubQuery.Columns.FirstOrDefault(c => c.AliasOrName == column.Name);
            if (column.InnerColumn == null)
            {
                AddError($"Column name '{source.Alias}.{column.Name}' not found in subquery");
            }
            else
            {
                column.InnerColumn.UsedInColumns.Add(column);
            }
        }

        source.AddColumn(column);
        Columns.Add(column);
        _columnsByAlias.Add(key, column);
        return true;
    }

    /// <summary>
    /// Continuation lines get the indent prefix: "a\nb" with indent "  " becomes "a\n  b".
    /// </summary>
    internal static string GetIndentedExpression(string expression, string indent)
    {
        if (string.IsNullOrWhiteSpace(expression))
            return expression;

        var lines = expression.Split('\n');
        return string.Join("\n" + indent, lines);
    }

    #region subclasses

    /// <summary>
    /// One ORDER BY item; its ToString produces the text Build joins into the clause.
    /// </summary>
    private class OrderByClause
    {
        public Column? Column { get; set; }
        public bool Ascending { get; set; }
        public bool SortNullLast { get; set; }

        public override string ToString()
        {
            if (Column == null)
                return string.Empty;

            var columnName = Column.SortColumnName;
            var direction = Ascending ? "ASC" : "DESC";

            if (!SortNullLast)
                return $"{columnName} {direction}";

            // Nulls-last sorting adds a 0/1 key before the column; the key is always ascending, so
            // the 1 for nulls sorts last.
            return $"(CASE WHEN {columnName} IS NULL THEN 1 ELSE 0 END) ASC, {columnName} {direction}";
        }
    }

    #endregion
}
