using Mimerex.WebApp.Models.Database;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A ticket's history of changed fields, as a ticket's Edit records it (tHdTicket.SaveTicketChanges),
/// behind the licence check through ViewRendering on a fresh database.
/// </summary>
public class TicketHistoryTests
{
    [Fact]
    public void TicketEdit_ChangedGroupAndDeviceCode_AreRecorded()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        _ = site.Services;

        var ticket = tHdTicket.Get(ticketId);
        ticket.sHdTicketGroup = "Printers";
        ticket.sHdTicketDeviceCode = "PR-7";
        ticket.SaveTicketChanges();

        Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.TicketChange WHERE TicketId = @id AND ValueNewNvarchar IN (N'Printers', N'PR-7')", ("@id", ticketId))));
    }
}
