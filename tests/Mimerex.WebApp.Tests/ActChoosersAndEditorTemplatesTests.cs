using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Xunit;
using ActKind = Mimerex.API.Common.Model.Database.tActKind.ActKind;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A new act's bar on one ticket (Act/New: the act kind and "Change status" choosers, their options
/// running their scripts) and the move it stores, and the editor templates' labels and attachments,
/// on a registered site with sample data.
/// </summary>
public class ActChoosersAndEditorTemplatesTests
{
    [Fact]
    public async Task NoteOnOneTicket_OffersBothChoosers_AndMovesTheTicketToTheStateChosen()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int Ticket(string name) => Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = @name", ("@name", name)));
        int State(int id) => Convert.ToInt32(site.Scalar("SELECT TicketStateId FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", id)));
        int moved = Ticket("Sample ticket name3"), asked = Ticket("Sample ticket name6");
        int assigned = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketState WHERE TicketTypeId = 1 AND TicketStateBehaviorId = 2"));

        var html = await site.RenderAsync<ActController>(c => c.New(moved, kind: 8, message: -1));
        Assert.Contains($"onclick=\"$(&#x27;.act-action&#x27;).newact(&#x27;changeActKind&#x27;,2);\"", html);
        Assert.Contains($"onclick=\"$(&#x27;.act-action&#x27;).newact(&#x27;changeState&#x27;,{assigned}, false)\"", html);
        Assert.Contains("class=\"act-new-form act-action\"", html);

        ActionResult Post(int ticketId) => site.Controller<ActController>().New(
            new ActNewModel(ticketId, ActKind.Note) { Subject = "Checked the cable", Text = "<p>Fine.</p>", SelectedStateId = assigned });
        Post(moved);
        Assert.Equal(assigned, State(moved));

        // a state whose move asks its question first: the note is stored, then the question opens
        site.Scalar("INSERT dbo.TicketStatusTransitionFormColumn ([Column], ColumnId, [Order], Required, StatusId) VALUES (0, 2, 0, 0, @state); SELECT 0", ("@state", assigned));
        var question = Assert.IsType<RedirectToActionResult>(Post(asked));
        Assert.Equal(("ChangeTicketState", "Ticket"), (question.ActionName, question.ControllerName));
        Assert.Equal((asked, assigned), ((int)question.RouteValues["id"], (int)question.RouteValues["state"]));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct = N'Checked the cable'", ("@id", asked))));
    }

    [Fact]
    public async Task NewServiceForm_ShowsItsLabels_AndResolveUploadsItsAttachments()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name7'"));

        var create = await site.RenderAsync<SectionController>(c => c.CreateAsync(0, CancellationToken.None));
        var resolve = await site.RenderAsync<TicketController>(c => c.Resolve(ticketId));

        // the compiled StringField reads the LabelName that _EditGeneral passes
        Assert.Contains($">{Localization.ServiceName}", create);
        Assert.DoesNotContain(">sHdSectionShort", create);
        // the attachments' upload link in the form, which the bar's Attachment command clicks
        Assert.Contains("class=\"fileinput-button\"><a href=\"#\" id=\"AttachmentsForRequester_UniqueUploadId_upload\" class=\"async-link-button", resolve);
        Assert.Contains("data-parent-id=\"AttachmentsForRequester_UniqueUploadId_upload\"", resolve);
    }
}
