/*
 * Carries the section-tree view state: the current selection, copy and paste details including
 * whether the subtree is copied, and visibility flags for removed sections and the grid.
 */
namespace Mimerex.WebApp.Models
{
    public class SectionsHelper
    {
        public bool SectionRemoved { get; set; }
        public bool HideRemoved { get; set; }
        public bool Paste { get; set; }
        public bool HomePage { get; set; }
        public bool Folder { get; set; }
        public int? SelectedSectionId { get; set; }
        public int SelectedCount { get; set; }
        public int CopiedSectionId { get; set; }
        public bool CopyWithSubTree { get; set; }
        public int[] SelectedIds { get; set; }
        /// <summary>
        /// Null means no paste target has been chosen.
        /// </summary>
        public int? TargetSectionId { get; set; } //Used during pasting

        public bool IsSectionGridVisible { get; set; }
    }
}
