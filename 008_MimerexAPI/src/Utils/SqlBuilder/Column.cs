/*
 * Describes one column of a generated SELECT and records every place it is referenced: joins,
 * other columns, WHERE conditions and sorting. The builder reads IsUsed and IsInSelectList from
 * these sets to decide whether the column must be emitted. The string members render its filter,
 * select, sort and group forms.
 */
namespace Mimerex.API.Utils.SqlBuilder;

public class Column(string name, string alias = null!)
{
    public SelectBuilder Parent { get; internal set; } = null!;

    public ColumnSource Source { get; internal set; } = null!;

    public HashSet<ColumnSource> DependsOn { get; set; } = [];

    public HashSet<JoinDefinition> UsedInJoins { get; } = [];

    public HashSet<Column> UsedInColumns { get; } = [];

    public HashSet<WhereCondition> UsedInWhereConditions { get; } = [];

    public Column InnerColumn { get; set; } = null!;

    public string Name { get; set; } = name;

    /// <summary>
    /// When no alias is given, one is derived from the name, so "t.[First Name]" becomes
    /// "First_Name".
    /// </summary>
    public string Alias { get; set; } = alias ?? GetAliasFromName(name);

    public string AliasOrName => Alias ?? Name;

    public bool IsInternal { get; set; }

    public bool IsVisible { get; set; }

    /// <summary>
    /// A column belongs in the select list if it is visible, or if a used column owned by a
    /// different builder reads it, such as an outer query selecting from this subquery.
    /// </summary>
    public bool IsInSelectList => IsVisible || UsedInColumns.Any(c => c.Parent != Parent && c.IsUsed);

    public bool IsUsed
    {
        get
        {
            // The check recurses through UsedInColumns, so a column is used whenever any column
            // built on it is used.
            if (IsVisible || UsedInWhereConditions.Count > 0 || SortDirection != Sort.None || UsedInColumns.Any(c => c.IsUsed) || UsedInJoins.Any(j => j.IsRendered))
                return true;

            return false;
        }
    }

    public Sort SortDirection { get; set; }

    public static string GetAliasFromName(string name)
    {
        string alias = name;

        // The name is split only when it contains a dot; then the last part is taken and its
        // spaces and brackets are trimmed, so "dbo.Users.[Full Name]" gives "Full Name". A name
        // without a dot keeps its brackets.
        if (alias.Contains('.'))
            alias = alias.Split('.').Last().Trim([' ', '[', ']']);

        return alias.Replace(" ", "_");
    }

    public virtual string GetFilterColumnName()
    {
        // If Source is not set, a placeholder text stands where the source alias would be.
        return (Source?.Alias ?? "ParentAliasNotSet" ) + ".[" + Name + "]";
    }

    public virtual string GetColumnExpression()
    {
        var expression = GetFilterColumnName();

        // An AS clause is added only when the alias differs from the name.
        if (Alias != null && Alias != Name)
            return expression + " AS " + Quote(Alias);

        return expression;
    }

    public string SortColumnName
    {
        get
        {
            // When the alias differs from the name, ORDER BY uses the output alias; otherwise it
            // uses the source-qualified name.
            if (Alias != null && Alias != Name)
                return Quote(Alias);
            else
                return Source?.Alias + "." + Quote(Name);
        }
    }

    public string GroupColumnName
    {
        get
        {
            return Source?.Alias + "." + Quote(Name);
        }
    }

    public override string ToString()
    {
        return $"{Source?.Alias}.{Name} {Alias} ({(IsInSelectList ? "S" : "") }{(IsUsed ? "U" : "") })";
    }

    public static string Quote(string name)
    {
        // Closing brackets are doubled so the name stays inside the quotes: "a]b" becomes
        // "[a]]b]".
        return "[" + name.Replace("]", "]]") + "]";
    }
}
