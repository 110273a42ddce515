namespace Mimerex.WebApp.Models.Grid;

/// <summary>
/// Names the grid column (its database column) that a member of a grid's ColumnIds enum stands for.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ColumnIdAttribute : Attribute
{
    public string ColumnId { get; }

    public ColumnIdAttribute(string columnId)
    {
        ColumnId = columnId;
    }
}
