namespace Mimerex.WebApp.Models.Sections
{
    /// <summary>
    /// Tile record bound by MVC; properties are public with setters so model binding can fill them.
    /// </summary>
    public class SectionTile
    {
        /// <summary>
        /// tHdSection.TileType; 0, the column's default, is a library or uploaded icon.
        /// </summary>
        public enum ETileType { gttLibraryOrUploaded = 0 }

        public SectionTile() { }

        /// <summary>
        /// Strings start null when a request omits them; no default is assigned.
        /// </summary>
        public string tile { get; set; }
        public bool isShortcut { get; set; }
        public bool isRemoved { get; set; }
        public int tileType { get; set; }
        public string color { get; set; }
        public string name { get; set; }
    }
}
