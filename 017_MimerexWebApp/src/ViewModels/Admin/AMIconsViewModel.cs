/*
 * Page model for the icon list; its constructor creates the grid, so `Grid` is set from the start.
 */
using Mimerex.WebApp.Models.Admin.AMIcons;

namespace Mimerex.WebApp.ViewModels.Admin;

public class AMIconsViewModel
{
    public AMIconsGrid Grid { get; set; }

    public AMIconsViewModel()
    {
        this.Grid = new AMIconsGrid();
    }
}
