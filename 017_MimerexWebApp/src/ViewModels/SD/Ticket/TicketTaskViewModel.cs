/*
 * Defines a task row, a subclass that shows a child ticket in the same list together with its
 * section and portraits, and a section tile that holds an icon, a color and a tile type.
 */
using Mimerex.WebApp.Models.Common;
using System;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class TicketTaskViewModel
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public DateTime? DueDate { get; set; }
        public bool IsCompleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// Inherits Title, DueDate, IsCompleted and DisplayOrder, so child tickets can be sorted and
    /// split exactly like tasks.
    /// </summary>
    public class TicketTaskTicketViewModel : TicketTaskViewModel
    {
        public int TicketId { get; set; }
        public string SectionName { get; set; } = string.Empty;

        public SectionTileViewModel? SectionTile { get; set; }
        public PortraitModel? SolverPortrait { get; set; }
        public PortraitModel? SolverGroupPortrait { get; set; }
    }

    public class SectionTileViewModel
    {
        public SectionTileViewModel(int sectionIconId, string tileColor, int tileType)
        {
            this.IconId = sectionIconId;
            // Prefixes the given color with #, so "FF8800" becomes "#FF8800".
            this.TileColor = $"#{tileColor}";
            this.TileType = tileType;
        }
        public int IconId { get; set; }
        public string? TileColor { get; set; }
        public int TileType { get; set; }
    }
}
