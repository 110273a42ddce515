using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A ticket's objects: the ticket's Objects field (Database 099's tColumn row) on the Request process, and the
/// operator's new-request form, whose Objects field picks objects by name through Search/SuggestDevice and posts their ids.
/// </summary>
public class TicketObjectsTests
{
    [Fact]
    public async Task NewRequest_WithAnObjectPicked_StoresItAsTheTicketsObject()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // the field on the Request process, as the process's field picker stores it (EditTicketColumnModel)
        site.Scalar("INSERT dbo.TicketTypeColumn (TicketTypeId, ColumnId) SELECT 1, iColumnId FROM dbo.tColumn WHERE sTable = N'tHdTicket' AND sColumn = N'Objects'; SELECT 0");
        int pc2 = Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC2 (Sample)'"));

        var html = await site.RenderAsync<TicketController>(c => c.New(null, null, null, site.PersonId, null, null, 2, null, null));
        var field = Regex.Match(html, "tHdTicket\\.Objects.*?<input[^>]*name=\"Objects\"[^>]*>", RegexOptions.Singleline).Value;
        Assert.StartsWith("/Search/SuggestDevice?serviceDeskField=True", WebUtility.HtmlDecode(Regex.Match(field, "data-suggest-url=\"([^\"]*)\"").Groups[1].Value));

        var result = await site.Controller<TicketController>().New(new RecordTicketViewModel
        {
            liHdTicketHdSectionId = 2,
            liHdTicketUserPersonId = site.PersonId,
            liHdTicketSlaId = 3,
            sHdTicket = "Keyboard missing keys",
            Objects = pc2.ToString(),
            RequestDescription = "",
            RequesterContacts = new RequesterContactsViewModel(),
            Attachments = new AttachmentsModel(),
        });

        Assert.IsType<RedirectToActionResult>(result);
        Assert.Equal(pc2, Convert.ToInt32(site.Scalar("SELECT n.NodeId FROM dbo.TicketNode n JOIN dbo.tHdTicket t ON t.iHdTicketId = n.TicketId WHERE t.sHdTicket = N'Keyboard missing keys'")));
    }
}
