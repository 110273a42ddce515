/*
 * Grid sort direction; None is 0, so an unset value reads as None.
 */
namespace Mimerex.WebApp.Models.Grid;

public enum SortDirection
{
    None,
    Ascending,
    Descending
}
