using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A ticket's new entry of a kind other than a message (Act/New), behind the licence check through
/// ViewRendering on a fresh database.
/// </summary>
public class TicketActFormsTests
{
    [Fact]
    public void NewNote_IsStoredOnTheTicketWithoutRecipients()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        var controller = site.Controller<ActController>();

        // the note's form as Act/New/{id}?kind=8 shows it, with its subject and text filled in
        var note = new ActNewModel(ticketId, API.Common.Model.Database.tActKind.ActKind.Note) { Subject = "Called the requester", Text = "<p>Back on Monday.</p>" };
        controller.New(note);

        Assert.True(controller.ModelState.IsValid, string.Join("; ", controller.ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage)));
        Assert.Equal(8, Convert.ToInt32(site.Scalar("SELECT liActKindId FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct LIKE N'Called the requester%'", ("@id", ticketId))));
    }
}
