/*
 * Holds the sections grid and the selected ids posted with it. SetGrid expects SectionsGrid to be
 * set beforehand. It hides the grid views, loads the saved grid state and then adds the selected
 * ids to the grid's selected keys.
 */
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    public class SectionsListModel
    {
        [Display(Name = "Services", ResourceType = typeof(Localization))]
        public HdSectionList SectionsGrid { get; set; }
        public virtual string GridType { get; set; }
        public string SelectedIDs { get; set; }

        public void SetGrid()
        {
            SectionsGrid.ShowViews = false;
            SectionsGrid.LoadState();
            // SelectedIDs is a comma-separated string. For example, "3,7" adds "3" and "7" as
            // string keys, and a null or empty value adds nothing.
            if (!string.IsNullOrEmpty(SelectedIDs))
                SectionsGrid.SelectedKeyValues.AddRange(SelectedIDs.Split(','));
        }
    }
}
