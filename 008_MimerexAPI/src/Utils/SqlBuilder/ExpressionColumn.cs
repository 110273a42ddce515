/*
 * A column whose SELECT text is a raw SQL expression aliased with its bracketed alias.
 */
namespace Mimerex.API.Utils.SqlBuilder;

public class ExpressionColumn(string expression, string alias) : Column("", alias)
{
    public string Expression { get; set; } = expression;

    public override string GetColumnExpression()
    {
        return Expression + " AS [" + Alias + "]";
    }
}
