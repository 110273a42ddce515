using System;

namespace Mimerex.WebApp.Models.KnowledgeBase.Templates
{
    /// <summary>
    /// A row of the knowledge grid's query, under the column names (aliases) the query gives; the
    /// grid names its cells and data columns after these properties.
    /// </summary>
    public class Knowledge
    {
        public int iArticleId { get; set; }
        public string articleName { get; set; }
        public DateTime? Removed { get; set; }
        public int? LibraryIconId { get; set; }
        public string TileColor { get; set; }
        public int? TileType { get; set; }
    }
}
