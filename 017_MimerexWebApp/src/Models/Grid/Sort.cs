/*
 * Sort direction and position of one column among the sorted columns.
 */
namespace Mimerex.WebApp.Models.Grid
{
    public class Sort
    {
        public SortDirection Direction { get; set; }
        public int Order { get; set; }
    }
}
