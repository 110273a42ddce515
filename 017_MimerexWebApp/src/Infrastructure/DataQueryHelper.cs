/*
 * Substitutes parameter placeholders in SQL text with literal values, taken either from the
 * current person or from fixed defaults.
 */
using System;

namespace Mimerex.WebApp.Infrastructure;

public static class DataQueryHelper
{
    public static string EditedQueryForColumns(string customQuery, int customId)
    {
        return customQuery.Replace("@personId", PersonPrincipal.CurrentPersonId.ToString())
            .Replace("@localeId", PersonPrincipal.CurrentPerson.LocaleId().ToString())
            .Replace("@customId", customId.ToString());
    }
    public static string EditQueryWithDefaultVariables(string query)
    {
        // The OPTIMIZE FOR hint is removed first. Replacing @RecordsPerSelect before it would
        // change the hint text so that it no longer matches.
        return query.Replace("OPTION(OPTIMIZE FOR (@RecordsPerSelect = 60))", "").Replace("@personId", "0").Replace("@customId", "0").Replace("@localeId", "1033").Replace("@EndRec", "60").Replace("@RecordsPerSelect", "60");
    }
}
