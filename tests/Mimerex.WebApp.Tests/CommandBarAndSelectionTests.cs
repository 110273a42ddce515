using System.Net;
using System.Text.RegularExpressions;
using Mimerex.WebApp.Controllers.Admin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// What the pages stand on: the layout shows the page's own commands (its controller's
/// ViewBag.Navigation), the ways between the areas and the administration lists, the search box and the
/// help link; and each row the grid's select callback renders carries its values (data-row), which the
/// selection's commands and handlers (wwwroot/js/commands.js, grid.js) read.
/// </summary>
public class CommandBarAndSelectionTests
{
    [Fact]
    public async Task GroupsList_TheLayoutShowsThePagesCommandsNavigationAndSearchAndEachRowCarriesItsValues()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        site.Scalar("INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) SELECT @person, iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3", ("@person", site.PersonId));
        Mimerex.API.Common.PersonRights.ClearUserRightsCache(site.PersonId);

        var html = await site.RenderAsync<GroupsController>(c => c.Index(0));

        // the bar with the page's "New group" command and the place of the selection's commands
        var bar = Regex.Match(html, "<div class=\"layout__commands\">(.*?)<div class=\"commands commands__selection\">", RegexOptions.Singleline);
        Assert.True(bar.Success, "the layout renders no command bar");
        Assert.Contains(Resources.Localization.NewGroup, bar.Groups[1].Value);
        // the ways between the areas, the administration lists, the search box (Enter goes where its quick link goes) and the help link
        Assert.Matches("<nav class=\"layout__navigation\">.*href=\"/Administration\" aria-current=\"page\"", html.Replace("\n", " "));
        Assert.Matches("<nav class=\"layout__admin-navigation\">.*href=\"/Users\".*href=\"/Groups\" aria-current=\"page\"", html.Replace("\n", " "));
        Assert.Contains("<form class=\"layout__search\" action=\"/Search/QuickSearch\"", html);
        Assert.Matches("<a class=\"layout__navbar-help\" href=\"[^\"]+\"", html);

        // the Everyone group's row: its key, and the values deleteGroup reads
        int everyone = Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE bRoleEveryone = 1"));
        var rows = (string)(await GridPage.FirstSelectAsync(site, html))["rowsHtml"]!;
        var row = Regex.Match(rows, $"<tr data-key=\"{everyone}\" data-row=\"([^\"]*)\"");
        Assert.True(row.Success, "the Everyone group's row carries no data-row");
        var values = JObject.Parse(WebUtility.HtmlDecode(row.Groups[1].Value));
        Assert.Equal(everyone, (int)values["iRoleId"]!);
        Assert.True((bool)values["bRoleEveryone"]!);
        Assert.NotNull(values["RoleBehaviorId"]);
    }
}
