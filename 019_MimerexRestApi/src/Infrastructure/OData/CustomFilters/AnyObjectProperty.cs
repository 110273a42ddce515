/*
 * Rewrites an OData "properties/any(p:p/kindCode eq N)" clause to "_propFilter ne null" and passes
 * N as a SQL parameter. Every occurrence is replaced, but only the first match's N is used, and
 * Add throws if the parameter already exists.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mimerex.RestApi.Infrastructure.OData.CustomFilters;

public class AnyObjectProperty : IODataCustomFilter
{
    public const string SqlParamName = "@propertyFilter_kindCode";

    public void Execute(ref string filter, ref Dictionary<string, object> prms)
    {
        var pattern = "properties/any\\(p:p/kindCode eq (\\d+)\\)";
        var matches = Regex.Matches(filter, pattern);
        if (matches.Count > 0)
        {
            var propKind = int.Parse(matches[0].Groups[1].Value);
            filter = Regex.Replace(filter, pattern, "_propFilter ne null");
            prms.Add(SqlParamName, propKind);
        }
    }
}
