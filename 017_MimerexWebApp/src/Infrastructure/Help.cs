using Mimerex.API.Common;
using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Infrastructure;

public class Help
{
    /// <summary>
    /// Builds helpUrl/lang/major-version/relativePath, for example major version 5 gives
    /// ".../en/5/page".
    /// </summary>
    public static string GetUrl(string relativePath)
    {
        string helpUrl = DbProperty.ContextHelpUrl;
        string langCode = PersonPrincipal.CurrentPerson.GetHelpLangCode();
        var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
        string version = $"{assemblyVersion.Major}";
        var appUrl = DbProperty.WebAppUrl;
        // Only an https URL on this domain, with an optional trailing slash, yields a subdomain;
        // any other app URL adds no query.
        var regex = new Regex(@"^https:\/\/(.+?)\.onalvao\.com\/?$");
        var match = regex.Match(appUrl);

        // 2. If it has a "SubDomain" (group 1 exists), use it as a query parameter "?domain=SubDomain"
        //    else, leave the query param empty
        string queryParam = "";
        if (match.Success)
        {
            // e.g. "?domain=SubDomain"
            queryParam = $"?domain={match.Groups[1].Value}";
        }

        return $"{helpUrl}/{langCode}/{version}/{relativePath}{queryParam}";
    }
}
