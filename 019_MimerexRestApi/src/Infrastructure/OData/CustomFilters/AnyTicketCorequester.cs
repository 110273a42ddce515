/*
 * Rewrites "coRequesters/any(r:r/id eq N)" to a plain "coRequesterId eq N" and also passes N as a
 * SQL parameter. Each occurrence keeps its own id in the text, but the parameter takes only the
 * first one.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mimerex.RestApi.Infrastructure.OData.CustomFilters;

public class AnyTicketCorequester : IODataCustomFilter
{
    public const string SqlParamName = "@coRequesterId";

    public void Execute(ref string filter, ref Dictionary<string, object> parameters)
    {
        var matches = Regex.Matches(filter, "coRequesters/any\\(r:r/id eq (\\d+)\\)");

        if (matches.Count > 0)
        {
            var coRequesterId = int.Parse(matches[0].Groups[1].Value);
            filter = Regex.Replace(filter, "coRequesters/any\\(r:r/id eq (\\d+)\\)", "coRequesterId eq $1");
            parameters.Add(SqlParamName, coRequesterId);
        }
    }
}
