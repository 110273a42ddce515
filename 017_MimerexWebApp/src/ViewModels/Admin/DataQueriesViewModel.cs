/*
 * Page model for the data queries list, holding a grid that its constructor creates up front.
 */
using Mimerex.WebApp.Models.Admin.DataQueries;

namespace Mimerex.WebApp.ViewModels.Admin;

public class DataQueriesViewModel
{
    public DataQueriesGrid Grid { get; set; }

    public DataQueriesViewModel()
    {
        this.Grid = new DataQueriesGrid();
    }
}
