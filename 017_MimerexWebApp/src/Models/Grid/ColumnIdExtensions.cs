using System.Reflection;

namespace Mimerex.WebApp.Models.Grid;

public static class ColumnIdExtensions
{
    extension(Enum column)
    {
        /// <summary>
        /// The database column a member of a grid's ColumnIds enum names through [ColumnId], else the
        /// member's name.
        /// </summary>
        public string DatabaseName => column.GetType().GetField(column.ToString())?.GetCustomAttribute<ColumnIdAttribute>()?.ColumnId ?? column.ToString();
    }
}
