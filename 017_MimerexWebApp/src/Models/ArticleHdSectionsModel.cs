/*
 * Builds a "Knowledge" sections grid model. The constructor sets the grid and the selected ids
 * before SetGrid runs.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models;

public class ArticleHdSectionsModel : SectionsListModel
{
    public override string GridType { get; set; } = "Knowledge";

    public ArticleHdSectionsModel(string sectionsIds)
    {
        this.SectionsGrid = new KnowledgeSectionsList();
        SelectedIDs = sectionsIds;
        SetGrid();
    }
}
