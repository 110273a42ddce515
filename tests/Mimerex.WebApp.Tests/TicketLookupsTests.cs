/*
 * Each test builds a fresh database through ViewRendering and adds service 7 and a ticket with
 * TicketViewsTests.MakeTicket, whose description reads "The printer on floor 2 is jammed.". The
 * test then either renders a controller action to HTML or calls it directly, and checks the text
 * or the JSON that Newtonsoft makes of the result. Every site is disposed by its using
 * declaration, so no test sees another's records.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Detail;
using Newtonsoft.Json;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// What a ticket's screens look up in a fresh database's records: the kind of a ticket's first entry,
/// the tickets suggested for a merge, the requester's search and the priority's name on the general tab.
/// </summary>
public class TicketLookupsTests
{
    [Fact]
    public async Task ActEdit_TheTicketsFirstEntryOpensForEditing()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        // MakeTicket's description is stored as the ticket's starting act, so this id is the act
        // whose edit form must show that text.
        int actId = Convert.ToInt32(site.Scalar("SELECT liHdTicketStartingActId FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));

        var edit = await site.RenderAsync<ActController>(c => c.Edit(actId));

        Assert.Contains("action=\"/Act/Edit\"", edit);
        Assert.Contains("The printer on floor 2 is jammed.", edit);
    }

    [Fact]
    public async Task SuggestTicketForMerge_ListsAnotherMatchingTicket()
    {
        using var site = new ViewRendering();
        int first = TicketViewsTests.MakeTicket(site);
        int second = TicketViewsTests.MakeTicket(site, "Printer out of toner");

        // Both tickets contain "Printer", so both match the query. The first ticket's id is passed
        // as the last argument, and the asserts require it to be left out while the second ticket
        // is listed.
        var result = await site.Controller<TicketController>().SuggestTicketForMerge(new SuggestQueryModel { Type = "suggestion", Query = "Printer" }, CancellationToken.None, first.ToString());
        // The asserts match the serialized JSON text. The comma after the id keeps an id of 5 from
        // also matching a listed 50.
        var json = JsonConvert.SerializeObject(result.Value);

        Assert.Contains($"\"Id\":{second},", json);
        Assert.Contains("\"Name\":\"Printer out of toner\"", json);
        Assert.DoesNotContain($"\"Id\":{first},", json);
    }

    [Fact]
    public async Task RequesterSearch_FindsTheServiceByItsKeywords()
    {
        using var site = new ViewRendering();
        TicketViewsTests.MakeTicket(site);
        // Service 7 is the "IT support" section that MakeTicket seeds. It gets keywords and is
        // shown in the service catalog, so the query "cartridge" can only find it through a
        // keyword and not through its name.
        site.Scalar("UPDATE dbo.tHdSection SET Keywords = N'toner cartridge', ShowInServiceCatalog = 1 WHERE iHdSectionId = 7");

        var result = await site.Controller<RequesterSearchController>().SuggestSearchItems(new SuggestQueryModel { Type = "suggestion", Query = "cartridge" }, CancellationToken.None);

        Assert.Contains("IT support", JsonConvert.SerializeObject(result.Value));
    }

    [Fact]
    public async Task TicketGeneralTab_ShowsThePrioritysName()
    {
        using var site = new ViewRendering();
        TicketViewsTests.MakeTicket(site);
        // This reads the id of the "Very high" value of the ticket Priority column from the
        // database's own column values. The ticket stores that id, not the text.
        int high = Convert.ToInt32(site.Scalar("SELECT v.iColumnValueId FROM dbo.tColumnValue v JOIN dbo.tColumn c ON c.iColumnId = v.liColumnId WHERE c.sTable = N'tHdTicket' AND c.sColumn = N'Priority' AND v.mColumnValue = N'Very high'"));
        // MakeTicket sets no priority, so a second ticket is created in service 7 with the same
        // flags and the priority id set.
        int ticketId = site.Get<ICreateTicketService>().Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = 7, liHdTicketUserPersonId = site.PersonId, sHdTicket = "Server down", Priority = high },
            Description = new HtmlTextModel("<p>No one can log in.</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            AssignSolver = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true
        }).iHdTicketId;

        var general = await site.RenderAsync<TicketController>(c => c.GetDetailContent(ticketId, "general", DetailTabMode.Communication, false));

        // The general tab must turn the stored id back into the value's name.
        Assert.Contains("<dd>Very high</dd>", general);
    }
}
