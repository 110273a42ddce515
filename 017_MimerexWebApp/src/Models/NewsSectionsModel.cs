/*
 * Section picker model for news that fills a NewsHdSectionList grid with the given section ids
 * preselected, then calls SetGrid.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    public class NewsSectionsModel : SectionsListModel
    {
        public override string GridType { get; set; } = "News";

        public NewsSectionsModel(string sectionsIds)
        {
            SectionsGrid = new NewsHdSectionList();
            SelectedIDs = sectionsIds;
            SetGrid();
        }
    }
}
