/*
 * Copies a data query's name and id and pairs them with a result grid.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.DataQueries;

namespace Mimerex.WebApp.ViewModels.Admin
{
    public class DataQueryResultViewModel : DataQuery
    {
        public DataQueryResultViewModel(DataQuery query, int customId = 0)
        {
            this.Name = query.Name;
            id = query.id;
            Grid = new DataQueryResultGrid(id, customId);
        }

        /// <summary>
        /// A call passing only the query binds here, not to the overload above, because C# prefers
        /// the candidate needing no default argument; the grid is then built with no id.
        /// </summary>
        public DataQueryResultViewModel(DataQuery query)
        {
            this.Name = query.Name;
            id = query.id;
            Grid = new DataQueryResultGrid();
        }

        public DataQueryResultGrid Grid { get; set; }
    }
}
