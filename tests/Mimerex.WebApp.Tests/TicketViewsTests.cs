/*
 * MakeTicket seeds service 7 the first time it runs on a site, with its type, two states,
 * localized names and an SLA granted to the signed-in person. It then creates a ticket through
 * ICreateTicketService, and the other test classes reuse it for the same setup. Each test adds
 * only the rows its screen needs, such as solver rights or an approval state. It then either
 * renders an action through the site or calls the controller directly. Grid screens render only
 * their setup, so their rows come from a second call made through GridPage. StateId looks seeded
 * states up by name.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using System.Net;
using System.Text.RegularExpressions;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using ChangeTicketStateModel = Mimerex.WebApp.Models.SD.Ticket.ChangeTicketStateModel;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The service desk's ticket screens, rendered behind the licence check through ViewRendering, on a
/// fresh database holding one service (its type, states and SLA) and one ticket of the signed-in
/// person (or of another requester) made through the product's own ICreateTicketService.
/// </summary>
public class TicketViewsTests
{
    /// <summary>The service (once per site) and a ticket in it; gives the ticket's id.</summary>
    internal static int MakeTicket(ViewRendering site, string name = "Printer jammed")
    {
        // With this guard MakeTicket can run several times on one site, as the merge test does.
        // The seed runs only while section 7 is missing, and every later call just adds a ticket.
        if (Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tHdSection WHERE iHdSectionId = 7")) == 0)
        {
            // The new type gets two states, "New" with behaviour 1 and "Solving" with behaviour 2.
            // StateId later finds "Solving" by that name.
            int typeId = Convert.ToInt32(site.Scalar("INSERT dbo.TicketType (TicketType) OUTPUT INSERTED.id VALUES (N'Incident')"));
            site.Scalar("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES (@type, 1, N'New'), (@type, 2, N'Solving')", ("@type", typeId));
            // The section's id is set explicitly to 7, which the tests elsewhere use as a literal.
            site.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix, LibraryIconId) VALUES (7, N'IT support', @type, N'[#', N']', 1)", ("@type", typeId));
            // Locale 1033 (English, United States) rows copy each state's name, so the screens can
            // show "Solving" and "New" by name.
            site.Scalar("INSERT dbo.TicketStateLoc (TicketStateId, LocaleId, TicketState) SELECT id, 1033, TicketState FROM dbo.TicketState WHERE TicketTypeId = @type", ("@type", typeId));
            site.Scalar("INSERT dbo.HdSectionLoc (HdSectionId, LocaleId, HdSection) VALUES (7, 1033, N'IT support')");
            // The SLA has a 24-hour deadline and a 4-hour reaction time.
            int slaId = Convert.ToInt32(site.Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) OUTPUT INSERTED.iSlaId VALUES (N'Standard', 24, 4)"));
            // The SLA is granted to the signed-in person as the default for service 7.
            // PostedNewTicketForm reads this grant back.
            site.Scalar("INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (@sla, 7, @person, 1)", ("@sla", slaId), ("@person", site.PersonId));
        }

        // The ticket is created with no notification and no solver assigned, and with rights and
        // required columns ignored. Only the section, requester, name and description are
        // supplied.
        var created = site.Get<ICreateTicketService>().Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = 7, liHdTicketUserPersonId = site.PersonId, sHdTicket = name },
            Description = new HtmlTextModel("<p>The printer on floor 2 is jammed.</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            AssignSolver = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true
        });
        return created.iHdTicketId;
    }

    [Fact]
    public async Task TicketDetail_TabsShowTheTicketAndItsLog()
    {
        using var site = new ViewRendering();
        int ticketId = MakeTicket(site);
        // The person solves the service's tickets, so the relations and approvals tabs are theirs
        // too; the service has an approval state, which the approvals tab asks for.
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", site.PersonId));
        // This adds a third state, flagged as an approval state, to service 7's type.
        site.Scalar("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, IsApprovalState) SELECT TicketTypeId, 1, N'Approving', 1 FROM dbo.tHdSection WHERE iHdSectionId = 7");

        var general = await site.RenderAsync<TicketController>(c => c.GetDetailContent(ticketId, "general", DetailTabMode.Communication, false));
        Assert.Contains("Printer jammed", general);
        Assert.Contains("IT support", general);
        // The expected name is the signed-in person's, since MakeTicket makes them the requester.
        Assert.Contains("Tess Tester", general);

        var communication = await site.RenderAsync<TicketController>(c => c.GetDetailContent(ticketId, "communication", DetailTabMode.Communication, false));
        Assert.Contains("The printer on floor 2 is jammed.", communication);

    }

    [Fact]
    public async Task TicketsList_TheGridThePageNamesGivesTheTicketsRow()
    {
        using var site = new ViewRendering();
        int ticketId = MakeTicket(site);

        // The page renders only the grid's setup, and its rows come back from the grid's select
        // callback.
        var page = await site.RenderAsync<TicketsController>(c => c.IndexAsync(null, false, default));

        // the rows come through the grid's select callback, as the page's script (grid.js) posts it
        var rows = (string)(await GridPage.FirstSelectAsync(site, page))["rowsHtml"]!;
        // Each grid row's data-key is the ticket id.
        Assert.Contains($"data-key=\"{ticketId}\"", rows);
        Assert.Contains("Printer jammed", rows);
    }

    [Fact]
    public async Task ApprovalsTab_ListsAStepWithoutAMessageForTheApprover()
    {
        using var site = new ViewRendering();
        int ticketId = MakeTicket(site);
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", site.PersonId));
        site.Scalar("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, IsApprovalState) SELECT TicketTypeId, 1, N'Approving', 1 FROM dbo.tHdSection WHERE iHdSectionId = 7");
        // This starts an approval on the ticket, to which the step below belongs.
        int approvalId = Convert.ToInt32(site.Scalar("INSERT dbo.tHdTicketApproval (liHdTicketApprovalHdTicketId, dHdTicketApprovalStarted) OUTPUT INSERTED.iHdTicketApprovalId VALUES (@ticket, GETUTCDATE())", ("@ticket", ticketId)));
        // a step waiting for the person, with no message for the approver
        int stepId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tHdTicketApprovalItem (liHdTicketApprovalItemHdTicketApprovalId, liHdTicketApprovalItemHdTicketApprovalItemResultId, liHdTicketApprovalItemPersonId, Started)
            OUTPUT INSERTED.iHdTicketApprovalItemId VALUES (@approval, 1, @person, GETUTCDATE())", ("@approval", approvalId), ("@person", site.PersonId)));

        // The approvals tab is itself a grid, so its rows also come through GridPage.
        var tab = await site.RenderAsync<TicketController>(c => c.GetDetailContent(ticketId, "approvals", DetailTabMode.Communication, false));

        var rows = (string)(await GridPage.FirstSelectAsync(site, tab))["rowsHtml"]!;
        // Here the row key is the step's id, not the ticket's.
        Assert.Contains($"data-key=\"{stepId}\"", rows);
    }

    [Fact]
    public async Task NewTicketForm_ShowsTheServicesFields()
    {
        using var site = new ViewRendering();
        MakeTicket(site);

        // The fourth argument is the requester's person id and the seventh is the service id.
        var html = await site.RenderAsync<TicketController>(c => c.New(null, null, null, site.PersonId, null, null, 7, null, null));

        Assert.Contains("action=\"/Ticket/New\"", html);
        // The service picker must be preset to 7. Its suggest address carries the requester's id
        // and the operator flag, and &amp; is the HTML-encoded ampersand.
        Assert.Matches("data-suggest-url=\"/Section/SuggestSectionForRequester\\?personId=[0-9]+&amp;forNewTicketByOperator=True\"[^>]*name=\"liHdTicketHdSectionId\"[^>]*value=\"7\"", html);
        Assert.Contains("name=\"sHdTicket\"", html);
        // At least one async link button must carry a 36-character GUID as its unique id.
        Assert.Matches("class=\"async-link-button [^\"]*\" data-uniqueid=\"[0-9a-f-]{36}\"", html);
    }

    [Fact]
    public async Task NewTicketForm_WithoutAPersonId_OpensForTheSignedInRequester()
    {
        using var site = new ViewRendering();
        MakeTicket(site);

        // With no person id passed, the form must still open with its action and name field.
        var html = await site.RenderAsync<TicketController>(c => c.New(null, null, null, null, null, null, 7, null, null));

        Assert.Contains("action=\"/Ticket/New\"", html);
        Assert.Contains("name=\"sHdTicket\"", html);
    }

    [Fact]
    public void TemplatesAttachment_ItsRemoveLinkTakesItOutOfTheUpload()
    {
        using var site = new ViewRendering();
        // The template is inserted directly with only a name, so no service is involved.
        int templateId = Convert.ToInt32(site.Scalar("INSERT dbo.TicketTemplate (Name) OUTPUT INSERTED.id VALUES (N'Printer check')"));
        // The attachment is a tDocument row tied to the template, whose content is the UTF-8 bytes
        // of "steps".
        site.Scalar("INSERT dbo.tDocument (TicketTemplateId, sDocument, sDocumentContentType, oDocument) VALUES (@template, N'checklist.txt', N'text/plain', @content)",
            ("@template", templateId), ("@content", "steps"u8.ToArray()));
        // A new GUID names the form's upload in the temporary documents store, which starts empty
        // for it.
        var upload = Guid.NewGuid();
        var store = site.Get<Mimerex.WebApp.Service.Common.Interfaces.ITemporaryDocumentsStore>();

        // the template's columns for a new ticket's form: its attachment copied into the form's upload, with its links
        var columns = (JsonResult)site.Controller<TicketController>().GetTicketTemplateColumns(templateId, upload.ToString());
        // The result value is a JSON string. Single requires exactly one property whose name
        // starts with "$Attachment-File", and its value is the attachment's HTML.
        var attachment = JObject.Parse((string)columns.Value!).Properties().Single(p => p.Name.StartsWith("$Attachment-File")).Value.ToString();
        // The remove address may carry the document id in the path or as ?id=. Either way the
        // regex captures that id and the upload's uniqueId.
        var remove = Regex.Match(attachment, "data-rmhref=\"/Document/RemoveTemporary(/|\\?id=)(?<id>[0-9a-f-]{36})[?&]uniqueId=(?<upload>[0-9a-f-]{36})\"");
        // On failure the message shows the attachment's HTML.
        Assert.True(remove.Success, attachment);
        // Loading the template's columns must have copied its one attachment into the upload.
        Assert.Single(store.GetFiles(upload));

        // This calls the remove action with the two ids taken from the link, as the form's script
        // would post them.
        var result = site.Controller<Mimerex.WebApp.Controllers.Common.DocumentController>()
            .RemoveTemporary(Guid.Parse(remove.Groups["id"].Value), Guid.Parse(remove.Groups["upload"].Value));

        Assert.IsType<EmptyResult>(result);
        // After removal the upload must hold no files.
        Assert.Empty(store.GetFiles(upload));
    }

    [Fact]
    public async Task PortalHome_ShowsTheRequestersTicket()
    {
        using var site = new ViewRendering();
        MakeTicket(site);

        // The portal's home page for the signed-in person must list their ticket under "My
        // requests".
        var html = await site.RenderAsync<PortalController>(c => c.Index(default, null, null, false));

        Assert.Contains("My requests", html);
        Assert.Contains("Printer jammed", html);
    }

    [Fact]
    public async Task StateChangeForm_ShowsTheTicketAndTheNewState()
    {
        using var site = new ViewRendering();
        int ticketId = MakeTicket(site);
        // "Solving" is one of the two states MakeTicket seeds.
        int solvingId = StateId(site, "Solving");

        var html = await site.RenderAsync<TicketController>(c => c.ChangeTicketState(ticketId, solvingId, false));

        Assert.Contains("Printer jammed", html);
        Assert.Contains("Solving", html);
        Assert.Contains($"name=\"TicketId\" type=\"hidden\" value=\"{ticketId}\"", html);
        // The form carries the ticket and the target state as hidden fields for its post.
        Assert.Contains($"name=\"StateId\" type=\"hidden\" value=\"{solvingId}\"", html);
    }

    [Fact]
    public void PostedStateChange_MovesTheTicket()
    {
        using var site = new ViewRendering();
        int ticketId = MakeTicket(site);
        int solvingId = StateId(site, "Solving");
        // The person is made a solver of service 7 before the change is posted.
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", site.PersonId));

        var result = site.Controller<TicketController>().ChangeTicketState(new ChangeTicketStateModel { TicketId = ticketId, StateId = solvingId });

        // A successful change answers with a redirect, and the stored state must be the target
        // state.
        Assert.IsType<RedirectToActionResult>(result);
        Assert.Equal(solvingId, Convert.ToInt32(site.Scalar("SELECT TicketStateId FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId))));
    }

    [Fact]
    public void PostedNote_IsStoredAsTheTicketsAct()
    {
        using var site = new ViewRendering();
        int ticketId = MakeTicket(site);

        // This posts a note through ActController without any attachments.
        site.Controller<ActController>().New(new ActNewModel
        {
            liActHdTicketId = ticketId,
            Subject = "Toner ordered",
            Text = "<p>New toner arrives on Monday.</p>",
            Attachments = new AttachmentsModel(),
        });

        // The LIKE patterns accept a stored subject and text that contain more than what was
        // posted, such as the HTML around the paragraph.
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct LIKE N'Toner ordered%' AND mActNotice LIKE N'%New toner arrives on Monday.%'", ("@id", ticketId))));
    }

    [Fact]
    public async Task PostedNewTicketForm_CreatesTheTicket()
    {
        using var site = new ViewRendering();
        MakeTicket(site);
        // the service level the ticket's service grants the person (a new database holds the guest person a new ticket looks up)
        int slaId = Convert.ToInt32(site.Scalar("SELECT liSlaRightsSlaId FROM dbo.tSlaRights WHERE liHdSectionId = 7 AND liSlaRightsPersonId = @person", ("@person", site.PersonId)));

        var result = await site.Controller<TicketController>().New(new RecordTicketViewModel
        {
            liHdTicketHdSectionId = 7,
            liHdTicketUserPersonId = site.PersonId,
            liHdTicketSlaId = slaId,
            sHdTicket = "Monitor flickers",
            RequestDescription = "<p>The monitor flickers after lunch.</p>",
            RequesterContacts = new RequesterContactsViewModel(),
            Attachments = new AttachmentsModel(),
        });

        Assert.IsType<RedirectToActionResult>(result);
        // One ticket must be stored with the posted name, service, requester and SLA.
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tHdTicket WHERE sHdTicket = N'Monitor flickers' AND liHdTicketHdSectionId = 7 AND liHdTicketUserPersonId = @person AND liHdTicketSlaId = @sla",
            ("@person", site.PersonId), ("@sla", slaId))));
    }

    /// <summary>
    /// This returns the first state with that name, and Convert turns the scalar into its id.
    /// </summary>
    static int StateId(ViewRendering site, string name) =>
        Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketState WHERE TicketState = @name", ("@name", name)));

    [Fact]
    public void SolverSituation_IsGivenToTheRequester_AndRefusedToAPersonWhoCannotReadTheTicket()
    {
        using var site = new ViewRendering();
        int ticketId = MakeTicket(site);
        // This inserts an enabled person who is neither the requester nor a solver of the ticket.
        int strangerId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tPerson (sPerson, sPersonLogin, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            OUTPUT INSERTED.iPersonId VALUES (N'Sam Stranger', N'stranger', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE())"));

        // This first call runs as the signed-in requester.
        var own = site.Controller<TicketController>().GetTicketSolverSituationForSection(7, ticketId, 0);
        // The current user is replaced with a principal for the new person that expires a day
        // later. The next controller call is expected to run as that person.
        site.HttpContext.User = site.Get<Service.Common.Interfaces.IAuthenticationService>().CreatePrincipal(Models.Database.tPerson.Get(strangerId),
            DateTime.UtcNow.AddDays(1), Service.Common.Interfaces.IAuthenticationService.AuthenticationType.Forms);
        // The refusal must surface as a CustomHttpException and not as a normal result.
        var refused = Assert.Throws<Infrastructure.CustomHttpException>(() => site.Controller<TicketController>().GetTicketSolverSituationForSection(7, ticketId, 0));

        Assert.Contains("ticketSolverNameOrNone", Newtonsoft.Json.JsonConvert.SerializeObject(own.Value));
        // The requester's answer must name the solver field, and the other person must get 403
        // Forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }
}
