/*
 * Renders the sample records of a freshly registered site through the web app's controllers and
 * checks the HTML and database rows they give. Registered builds the common starting point: a
 * signed-in administrator who is given the administrator roles, then service levels, then sample
 * data, in that order. Each test disposes of its own site with using. Grid pages are read through
 * GridPage.FirstSelectAsync, which posts the page's first select callback and returns the JSON
 * that holds the rows.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.AM.Object.Detail.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A fresh site's own records (Database/099_data.sql) under the registration's sample data, rendered
/// behind the licence check through ViewRendering: the signed-in person registered as the first
/// administrator (RegisterController: the administrators' groups, the sections' service levels, then
/// SampleData.InsertSampleData for them).
/// </summary>
public class FreshSiteRecordsTests
{
    /// <summary>
    /// Returns a site whose signed-in person holds every role id that the admin-register repository
    /// returns, then adds service levels and sample data for that person. The site is returned
    /// undisposed, so the caller owns it; FreshSiteSettingsAndDiaryTests uses it as well.
    /// </summary>
    internal static ViewRendering Registered()
    {
        var site = new ViewRendering("Ada Admin");
        // the groups AdminRegisterService.CreateAdmin gives (it adds them with no one signed in), then
        // RegisterController's AddSlasToAdmin and sample data
        foreach (int role in site.Get<IAdminRegisterRepository>().GetRoleIdsForAdmin())
            site.Scalar("INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES (@person, @role); SELECT 0", ("@person", site.PersonId), ("@role", role));
        // Clearing happens after the role rows exist and before the service levels and sample data
        // are added, as the grid fixture also does after it changes a person's roles.
        PersonRights.ClearUserRightsCache(site.PersonId);
        site.Get<IAdminRegisterService>().AddSlasToAdmin(site.PersonId);
        // Sample data goes in last, keyed to the person id, once that person already has roles and
        // service levels.
        SampleData.InsertSampleData(site.PersonId);
        return site;
    }

    [Fact]
    public async Task PortalMyRequests_ListsTheAdministratorsSampleRequests()
    {
        using var site = Registered();

        // The portal index must show its heading and list sample requests 4 and 8 by name among
        // the administrator's requests.
        var html = await site.RenderAsync<PortalController>(c => c.Index(default, null, null, false));

        Assert.Contains("My requests", html);
        Assert.Contains("Sample ticket name4", html);
        Assert.Contains("Sample ticket name8", html);
    }

    [Fact]
    public void SampleTickets_HavePrioritiesOfTheTicketsPriorityColumn()
    {
        using var site = Registered();

        // Only sample tickets whose Priority joins to a value of the column registered for
        // tHdTicket.Priority are counted. A priority that points at another column's value drops
        // out of the join and lowers the count below 8.
        Assert.Equal(8, Convert.ToInt32(site.Scalar(@"SELECT COUNT(*) FROM dbo.tHdTicket t JOIN dbo.tColumnValue v ON v.iColumnValueId = t.Priority
            JOIN dbo.tColumn c ON c.iColumnId = v.liColumnId AND c.sTable = N'tHdTicket' AND c.sColumn = N'Priority' WHERE t.IsSample = 1")));
    }

    [Fact]
    public async Task SampleComputer_IsListedAndDetailedUnderItsHostName()
    {
        using var site = Registered();
        // Finds the sample computer's node id by its host name in NodeCust, limited to class 5
        // nodes.
        int pc1 = Convert.ToInt32(site.Scalar("SELECT n.intNodeId FROM dbo.tblNode n JOIN dbo.NodeCust c ON c.NodeId = n.intNodeId WHERE n.lintClassId = 5 AND c.Hostname = N'PC1 (Sample)'"));

        var list = await site.RenderAsync<ObjectsController>(c => c.Lists(null, null, null, false, false, null, true));
        // The brackets around the name match it only as a whole cell's text, and no row may read
        // Template.
        var rows = (string)(await GridPage.FirstSelectAsync(site, list))["rowsHtml"]!;
        Assert.Contains(">PC1 (Sample)<", rows);
        Assert.DoesNotContain(">Template<", rows);

        var header = await site.RenderAsync<ObjectController>(c => c.GetDetailHeader(pc1, "property", "object", DetailTabMode.None, false));
        Assert.Contains("PC1 (Sample)", header);
        // Every Common tab of the header model is rendered in turn and must give non-blank
        // content, with the tab's name as the failure message.
        var model = await site.Get<IObjectHeaderDetailService>().GetHeaderDetailModelAsync(pc1, "property", "object", DetailTabMode.None, false, true);
        foreach (var tab in model.Tabs.Where(t => t.Type == TabType.Common))
        {
            var content = await site.RenderAsync<ObjectController>(c => c.GetDetailContent(pc1, tab.Name, "object", tab.TabMode));
            Assert.False(string.IsNullOrWhiteSpace(content), tab.Name);
        }
    }

    [Fact]
    public async Task SearchInPropertiesOnly_ListsTheObjectsWhosePropertyHoldsTheText_AndNoneForTextNoPropertyHolds()
    {
        using var site = Registered();

        // The host name as search text must list the sample computer. Text that no property holds
        // must give a rowCount of 0, not merely leave the name out.
        var found = await site.RenderAsync<ObjectsController>(c => c.Lists(null, null, "PC1 (Sample)", false, true, null, true));
        Assert.Contains(">PC1 (Sample)<", (string)(await GridPage.FirstSelectAsync(site, found))["rowsHtml"]!);

        var none = await site.RenderAsync<ObjectsController>(c => c.Lists(null, null, "Nowhere to be found", false, true, null, true));
        Assert.Equal(0, (int)(await GridPage.FirstSelectAsync(site, none))["rowCount"]!);
    }

    [Fact]
    public async Task NewRequest_ShowsItsCreationDate()
    {
        // Uses a plain site rather than Registered; the ticket comes from
        // TicketViewsTests.MakeTicket.
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);

        var general = await site.RenderAsync<TicketController>(c => c.GetDetailContent(ticketId, "general", DetailTabMode.Communication, false));

        // Only the current UTC year has to appear inside the dd that follows the Created term, so
        // any date format passes as long as it holds the year.
        Assert.Matches($@"<dt>Created</dt>\s*<dd>[^<]*{DateTime.UtcNow.Year}[^<]*</dd>", general);
    }
}
