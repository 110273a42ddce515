/*
 * Holds the admin sections view and the selected section id. Depending on the current user's
 * AdminSectionShowedAsGrid setting, the constructor creates either the grid or the tree, and the
 * other field stays null.
 */
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Service.SD.Interfaces;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Models
{
    public class SectionsModel
    {
        public SectionsGrid grid;
        public SectionsTreeModel tree;

        public int? SelectedSectionId
        {
            get;
            set;
        }
        public SectionsModel(int? sectionId = null)
        {
            SelectedSectionId = sectionId;

            if (Infrastructure.CurrentUserSettings.AdminSectionShowedAsGrid.Value)
                this.grid = new Models.Sections.SectionsGrid();
            else
                this.tree = new Models.Sections.SectionsTreeModel(0, false, false, "", false, 0, false, 0, 0, 0);
        }
    }
}
