/*
 * Describes the FROM source, a table or expression or a nested SelectBuilder, and renders its
 * select-list columns and FROM line; a subquery is built recursively two spaces further indented.
 */
namespace Mimerex.API.Utils.SqlBuilder;

public class TableSource : ColumnSource
{
    public string TableNameOrExpression { get; set; } = string.Empty;
    public override string GetColumnString(string indent)
    {
        return string.Join(",\n", Columns.Where(c => c.IsInSelectList).Select(c => indent + c.GetColumnExpression()));
    }

    public override string ToString()
    {
        return "FROM " + Alias;
    }
    public string GetFromString(string indent)
    {
        if (SubQuery != null)
            return $"{indent}FROM (\n{SubQuery.Build(indent + "  ")}\n{indent}) AS {Alias}";
        else
            return $"{indent}FROM {TableNameOrExpression} AS {Alias}";
    }
}
