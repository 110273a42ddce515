/*
 * A FROM or JOIN source, either a table or a subquery, that owns columns under one alias.
 * IsRendered tells the builder whether the source must appear in the SQL.
 */
namespace Mimerex.API.Utils.SqlBuilder;

public class ColumnSource
{
    public SelectBuilder Parent { get; set; } = null!;

    public SelectBuilder SubQuery { get; set; } = null!;

    public string Alias { get; set; } = string.Empty;

    public List<Column> Columns { get; } = [];

    /// <summary>
    /// Sets the column's back-reference and indexes it by alias or name; a repeated alias replaces
    /// the dictionary entry while the list keeps both columns.
    /// </summary>
    internal void AddColumn(Column column)
    {
        column.Source = this;

        Columns.Add(column);

        ColumnsByAlias[column.AliasOrName] = column;
    }

    public Dictionary<string, Column> ColumnsByAlias { get; } = [];

    public HashSet<ExpressionColumn> DependentExpressions { get; } = [];

    public HashSet<JoinDefinition> DependentJoins { get; } = [];

    public bool IsRequired { get; set; }

    public bool IsRendered
    {
        get
        {
            // A source is rendered if it is required, any column or dependent expression is used,
            // or any join that depends on it is rendered.
            if (IsRequired || Columns.Any(c => c.IsUsed) || DependentExpressions.Any(e => e.IsUsed) || DependentJoins.Any(j => j.IsRendered))
                return true;

            return false;
        }
    }

    public virtual string GetColumnString(string indent)
    {
        return indent;
    }

    public override string ToString()
    {
        return Alias ?? "";
    }
}
