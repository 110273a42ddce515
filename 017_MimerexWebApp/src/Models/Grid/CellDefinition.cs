namespace Mimerex.WebApp.Models.Grid
{
    /// <summary>
    /// Views of the grid's cells, by the kind of value they show.
    /// </summary>
    public static class CellDefinition
    {
        public const string CELL_DEFINITION_LINK = "~/Views/Shared/Grid/Cells/LinkCell.cshtml";
        public const string CELL_DEFINITION_STRING = "~/Views/Shared/Grid/Cells/StringCell.cshtml";
        public const string CELL_DEFINITION_FABRIC_ICON = "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml";
    }
}
