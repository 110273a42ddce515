namespace Mimerex.API.Utils.SqlBuilder;

/// <summary>
/// Sortable column with sorting direction
/// </summary>
public enum Sort
{
    /// <summary>
    /// Sorting is disabled
    /// </summary>
    None,

    /// <summary>
    /// Sorting from least to most
    /// </summary>
    Asc,

    /// <summary>
    /// Sorting from most to least
    /// </summary>
    Desc,
}

/// <summary>
/// Type of the JOIN statement
/// </summary>
public enum JoinType
{
    /// <summary>
    /// Join kinds; CrossApply and OuterApply cover the APPLY forms.
    /// </summary>
    Inner,
    Left,
    Right,
    Full,
    Cross,

    /// <summary>
    /// Mimics <c>CROSS APPLY</c>.
    /// </summary>
    CrossApply,

    /// <summary>
    /// Mimics <c>OUTER APPLY</c>.
    /// </summary>
    OuterApply,
}
