using System.Net;
using System.Text.RegularExpressions;
using Mimerex.WebApp.Controllers.Admin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// What the administration lists' command handlers stand on: the selected row's key is the record's
/// id (the pages pass it as the record to open, and the grid keeps its selection by it).
/// </summary>
public class AdminSdCommandsTests
{
    [Theory]
    [InlineData("Slas", "iSlaId")]
    [InlineData("Users", "iPersonId")]
    [InlineData("Organizations", "iAccountId")]
    public async Task RecordsList_EachRowsKeyIsItsRecordsId(string list, string idColumn)
    {
        using var site = FreshSiteRecordsTests.Registered();

        var html = list switch
        {
            "Slas" => await site.RenderAsync<SlasController>(c => c.Index()),
            "Users" => await site.RenderAsync<UsersController>(c => c.Index()),
            _ => await site.RenderAsync<OrganizationsController>(c => c.Index(0)),
        };
        var rows = Regex.Matches((string)(await GridPage.FirstSelectAsync(site, html))["rowsHtml"]!, "<tr( data-key=\"([^\"]*)\")? data-row=\"([^\"]*)\"");

        Assert.NotEmpty(rows);
        foreach (Match row in rows)
        {
            var values = JObject.Parse(WebUtility.HtmlDecode(row.Groups[3].Value));
            Assert.Equal((string)values[idColumn]!, row.Groups[2].Value);
        }
    }
}
