/*
 * Holds one WHERE expression and the column sources it references.
 */
namespace Mimerex.API.Utils.SqlBuilder;

public class WhereCondition
{
    public string Expression { get; set; } = string.Empty;
    public HashSet<ColumnSource> DependsOn { get; set; } = new();
}
