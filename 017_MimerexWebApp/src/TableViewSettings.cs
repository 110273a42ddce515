/*
 * Reads and stores, in the person's profile, whether a grid is shown as a table or as tiles. Each
 * key is the grid name plus a suffix that separates mobile or OA use from desktop use, so a person
 * can keep a different mode for each.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Grid;
using Mimerex.API.Common.Model;

namespace Mimerex.WebApp
{
    public static class TableViewSettings
    {
        /// <summary>
        /// Applies the callback's tiles choice to the grid at once, but writes it to the profile
        /// only when it differs from the stored mode and the grid allows compact mode.
        /// </summary>
        public static void UpdateSettings(CallbackModel model, TicketsGrid grid)
        {
            grid.DisplayOptions.ShowTiles = model.showTiles;
            // For a grid named "Tickets" on a desktop this gives the key
            // "Tickets_desktop_show_in_compact_mode".
            string sPersProp_compact = (Infrastructure.ContextParameters.IsMobileDevice || Infrastructure.ContextParameters.UsedByOA) ? "_mobile_show_in_compact_mode" : "_desktop_show_in_compact_mode";
            string currentTableProperty = grid.FullName + sPersProp_compact;
            var tableDisplayMode = model.showTiles ? TableDisplayMode.Tiles : TableDisplayMode.Table;
            if (ProfileValue.GetTableDisplayMode(WebApp.Infrastructure.PersonPrincipal.CurrentPersonId, currentTableProperty) != tableDisplayMode && grid.AllowCompactMode)
            {
                ProfileValue.SetTableDisplayMode(WebApp.Infrastructure.PersonPrincipal.CurrentPersonId, currentTableProperty, tableDisplayMode);
            }
        }

        public static TableDisplayMode GetDisplaySettings(string name)
        {
            string sPersProp_compact = (Infrastructure.ContextParameters.IsMobileDevice || Infrastructure.ContextParameters.UsedByOA) ? "_mobile_show_in_compact_mode" : "_desktop_show_in_compact_mode";
            string currentTableProperty = name + sPersProp_compact;
            var displayMode = ProfileValue.GetTableDisplayMode(WebApp.Infrastructure.PersonPrincipal.CurrentPersonId, currentTableProperty);
            return displayMode;
        }

        public static void SetDisplaySettings(string name, TableDisplayMode mode)
        {
            string sPersProp_compact = (Infrastructure.ContextParameters.IsMobileDevice || Infrastructure.ContextParameters.UsedByOA) ? "_mobile_show_in_compact_mode" : "_desktop_show_in_compact_mode";
            string currentTableProperty = name + sPersProp_compact;
            ProfileValue.SetTableDisplayMode(WebApp.Infrastructure.PersonPrincipal.CurrentPersonId, currentTableProperty, mode);
        }
    }
}
