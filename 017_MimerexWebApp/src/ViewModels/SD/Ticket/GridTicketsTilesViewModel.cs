/*
 * Turns grid rows into ticket tiles, each with the columns that can be selected and the row class
 * the grid computes for that row.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class GridTicketsTilesViewModel
    {

        public List<GridTicketTileViewModel> Tickets { get; set; }
        public GridTicketsTilesViewModel(IEnumerable<dynamic> data, List<Column> selectableColumns, WebGrid _grid, Controller cnt)
        {
            this.Tickets = new List<GridTicketTileViewModel>();

            foreach (var item in data)
            {
                // Each row must be usable as an IDictionary<string, object>, or this cast throws.
                var dict = (IDictionary<string, object>)item;
                string extrarowclass = _grid.RowClass(dict);
                this.Tickets.Add(new GridTicketTileViewModel(dict, selectableColumns, extrarowclass));
            }
        }
    }
}
