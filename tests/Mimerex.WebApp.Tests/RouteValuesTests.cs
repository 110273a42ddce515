using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.SD;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The links the site's grids give carry their record's id under the name the linked action reads
/// (Object/Index and Process/Index read <c>id</c>).
/// </summary>
public class RouteValuesTests
{
    [Fact]
    public async Task TicketObjectsTab_LinksTheObjectByItsId()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = Convert.ToInt32(site.Scalar("SELECT TOP 1 iHdTicketId FROM dbo.tHdTicket ORDER BY iHdTicketId"));
        int pc1 = Convert.ToInt32(site.Scalar("SELECT n.intNodeId FROM dbo.tblNode n JOIN dbo.NodeCust c ON c.NodeId = n.intNodeId WHERE c.Hostname = N'PC1 (Sample)'"));
        // the ticket's process has the Objects field, so its Objects tab is shown
        site.Scalar(@"INSERT dbo.TicketTypeColumn (ColumnId, TicketTypeId) SELECT c.iColumnId, s.TicketTypeId FROM dbo.tColumn c, dbo.tHdTicket t JOIN dbo.tHdSection s ON s.iHdSectionId = t.liHdTicketHdSectionId
WHERE c.sTable = N'tHdTicket' AND c.sColumn = N'Objects' AND t.iHdTicketId = @ticket; SELECT 0", ("@ticket", ticketId));
        site.Scalar("INSERT dbo.TicketNode (TicketId, NodeId, Created) VALUES (@ticket, @node, GETUTCDATE()); SELECT 0", ("@ticket", ticketId), ("@node", pc1));

        var tab = await site.RenderAsync<TicketController>(c => c.GetDetailContent(ticketId, "objects", Models.Detail.DetailTabMode.Communication, false));
        var rows = (string)(await GridPage.FirstSelectAsync(site, tab))["rowsHtml"]!;

        Assert.Matches($"/Object(/Index)?(/|\\?id=){pc1}(?![0-9])", rows);
    }

    [Fact]
    public async Task ServicesTable_LinksTheProcessByItsId()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int typeId = Convert.ToInt32(site.Scalar("SELECT TOP 1 TicketTypeId FROM dbo.tHdSection WHERE TicketTypeId IS NOT NULL AND dHdSectionRemoved IS NULL ORDER BY iHdSectionId"));

        // the services' table (the tree/table command's first switch shows the table)
        var page = await site.RenderAsync<SectionsController>(c => c.ShowSectionAsTreeOrGrid(null));
        var rows = (string)(await GridPage.FirstSelectAsync(site, page))["rowsHtml"]!;

        Assert.Matches($"/Process(/Index)?(/|\\?id=){typeId}(?![0-9])", rows);
    }
}
