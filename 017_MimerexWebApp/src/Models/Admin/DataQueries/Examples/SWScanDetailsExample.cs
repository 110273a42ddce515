/*
 * Sets up a visible example data query whose name, description and SQL text come from localized
 * resources, with item totals shown.
 */
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples
{
    public class SWScanDetailsExample : DataQuery
    {
        public SWScanDetailsExample() : base()
        {
            Name = Localization.SwScanDetails;
            Description = Localization.SwScanDetailsDescription;
            SqlQuery = Localization.SwScanDetailsSqlScript;
            Hidden = false;
            ShowItemsInTotal = true;
        }
    }
}
