/*
 * Holds a connector's base URL, access token and a string-to-string status map.
 */
using System.Collections.Generic;

namespace Mimerex.RestApi.Models.Connectors;

public class JiraServiceSettings
{
    public Dictionary<string, string> StatusMap { get; set; }
    public string AccessToken { get; set; }
    public string Url { get; set; }
}
