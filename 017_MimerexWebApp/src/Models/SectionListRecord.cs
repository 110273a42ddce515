/*
 * Holds a section's list data and derives two display values from it. IconUrl builds a link to the
 * Section controller's Icon action with the icon id and a version value, so the link changes
 * whenever that version changes. Color prefixes "#" to the hex string made from TileColor.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models
{
    public record SectionListRecord(int Id, string Name, int IconId, int TileColor)
    {
        public string IconUrl
        {
            get => UrlHelper.DefaultAction("Icon", "Section",
                new
                {
                    id = this.IconId,
                    v = CacheParams.SectionIcons.Value
                });
        }

        public string Color
        {
            get => "#" + StringExtensions.GetTileColorHexaString(TileColor);
        }
    }
}
