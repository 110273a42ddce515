/*
 * Sets up an example data query that starts hidden, with its name, description and SQL text taken
 * from localized resources and item totals shown.
 */
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.DataQueries.Examples
{
    public class SigninLogExample : DataQuery
    {
        public SigninLogExample() : base()
        {
            Name = Localization.SigninLogName;
            Description = Localization.SigningLogDescription;
            SqlQuery = Localization.SigninLogSqlScript;
            Hidden = true;
            ShowItemsInTotal = true;
        }
    }
}
