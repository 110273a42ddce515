/*
 * A table or subquery source attached with a join keyword and an optional ON condition, rendered
 * only when IsRendered holds.
 */
namespace Mimerex.API.Utils.SqlBuilder;


public class JoinDefinition : TableSource
{

    public string OnCondition { get; set; } = string.Empty;

    public JoinType JoinType { get; set; }

    public HashSet<ColumnSource> DependsOn { get; set; } = [];

    private static readonly string[] JoinStrings = ["INNER JOIN", "LEFT JOIN", "RIGHT JOIN", "FULL JOIN", "CROSS JOIN", "CROSS APPLY", "OUTER APPLY"];

    public string GetJoinString(string indent)
    {
        // Unrendered joins give an empty string, so the caller can drop them.
        if (!IsRendered)
            return string.Empty;

        // JoinType is used as an index into JoinStrings, so the enum order must match this array.
        string joinString = JoinStrings[(int)JoinType];

        // An empty condition leaves out ON, as CROSS JOIN and APPLY need.
        string onConditionString = string.IsNullOrEmpty(OnCondition) ? string.Empty : " ON " + OnCondition;

        if (SubQuery != null)
        {
            // A subquery is built two spaces deeper and wrapped in parentheses before its alias.
            return $"{indent}{joinString} (\n{SubQuery.Build(indent + "  ")}\n{indent}) AS {Alias}{onConditionString}";
        }

        return $"{indent}{joinString} {SelectBuilder.GetIndentedExpression(TableNameOrExpression, indent)} AS {Alias}{onConditionString}";
    }

    public override string ToString()
    {
        return $"{JoinType} {Alias}";
    }
}
