/*
 * Predefined hardware scan details query with a localized name, description and SQL text. It is
 * not hidden and counts totals.
 */
using Mimerex.WebApp.Models.Database;
using SE = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples
{
    public class HWScanDetailsExample : DataQuery
    {
        public HWScanDetailsExample()
        {
            Name = SE.HWScanDetails;
            Description = SE.HwScanDetailsDescription;
            SqlQuery = SE.HwScanDetailsSqlQuery;
            Hidden = false;
            ShowItemsInTotal = true;
        }
    }
}
