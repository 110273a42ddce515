namespace Mimerex.WebApp.Models.Sections
{
    /// <summary>
    /// Tile record bound by MVC; properties are public with setters so model binding can fill them.
    /// </summary>
    public class SectionTile
    {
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
