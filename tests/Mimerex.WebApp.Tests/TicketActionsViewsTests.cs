/*
 * Renders and drives the forms behind a ticket's actions on a fresh database, and each test
 * creates its own ticket through TicketViewsTests.MakeTicket. Most tests call the action a form
 * posts to directly on a controller. They then check the database or the HTML of the next render.
 * The TakeThis tests check the modal JSON or the exception the controller returns. Groups,
 * memberships, solvers and persons are inserted straight into the tables through site.Scalar
 * before the ticket is made.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Newtonsoft.Json;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The forms of a ticket's actions (the diary entry forms, the subscribers, taking the ticket over and
/// the solver suggestions), behind the licence check through ViewRendering on a fresh database.
/// </summary>
public class TicketActionsViewsTests
{
    [Fact]
    public async Task ActForms_TheMessageFormPostsToActNew_AnEntrysEditFormShowsIt()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);

        // The new-entry form is rendered before any entry exists and must show the post target and
        // the ticket id as a hidden field.
        var form = await site.RenderAsync<ActController>(c => c.New(ticketId));
        // The entry is stored through the same action the form posts to, with an empty attachments
        // model.
        site.Controller<ActController>().New(new ActNewModel { liActHdTicketId = ticketId, Subject = "Toner ordered", Text = "<p>Arrives on Monday.</p>", Attachments = new AttachmentsModel() });
        // The entry's id is found by a LIKE prefix match on its subject, so the stored sAct only
        // has to start with the subject.
        int actId = Convert.ToInt32(site.Scalar("SELECT iActId FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct LIKE N'Toner ordered%'", ("@id", ticketId)));
        var edit = await site.RenderAsync<ActController>(c => c.Edit(actId));

        Assert.Contains("action=\"/Act/New\"", form);
        Assert.Contains($"name=\"liActHdTicketId\" type=\"hidden\" value=\"{ticketId}\"", form);
        Assert.Contains("action=\"/Act/Edit\"", edit);
        // The attribute is left unclosed so the match holds whatever follows the subject in the
        // value.
        Assert.Contains("value=\"Toner ordered", edit);
        Assert.Contains("Arrives on Monday.", edit);
    }

    [Fact]
    public async Task ForwardCommand_OpensTheFormForwardingTheEntry()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        site.Controller<ActController>().New(new ActNewModel { liActHdTicketId = ticketId, Subject = "Toner ordered", Text = "<p>Arrives on Monday.</p>", Attachments = new AttachmentsModel() });
        int actId = Convert.ToInt32(site.Scalar("SELECT iActId FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct LIKE N'Toner ordered%'", ("@id", ticketId)));

        // as CommandService's Forward command names it: the entry as tikId, e-mail, operation 2 (forward)
        var form = await site.RenderAsync<ActController>(c => c.New(0, null, null, null, null, null, null, null, null, null, false, null, null, null, null, null, false, null, false, actId, 1, 2));

        // The forwarding form must prefix the subject with FW: and carry the entry's text.
        Assert.Contains("FW: ", form);
        Assert.Contains("Arrives on Monday.", form);
    }

    [Fact]
    public async Task SubscribersForm_ListsTheSubscriberSavedThroughIt()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);

        // Subscribers are passed as a string of person ids; here it holds the signed-in person's
        // id alone.
        site.Controller<TicketController>().UpdateSubscribers(ticketId, site.PersonId.ToString());
        var html = await site.RenderAsync<TicketController>(c => c.Subscribers(ticketId));

        // The saved subscriber must appear both as a list item keyed by person id and as the value
        // of the hidden subscriberIds input.
        Assert.Contains($"<li data-id=\"{site.PersonId}\">Tess Tester</li>", html);
        Assert.Contains($"name=\"subscriberIds\" class=\"form-control\" value=\"{site.PersonId}\"", html);
    }

    [Fact]
    public void TakeThis_ATicketAnotherSolves_AsksFirstWithTheFormThatTakesIt()
    {
        using var site = new ViewRendering();
        // the signed-in person solves the service's tickets of a group they request in, as those the command is offered to do
        int groupId = Convert.ToInt32(site.Scalar("INSERT dbo.tRole (sRole) OUTPUT INSERTED.iRoleId VALUES (N'Office')"));
        site.Scalar("INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES (@person, @group); SELECT 0", ("@person", site.PersonId), ("@group", groupId));
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId, RequesterRoleId) VALUES (@person, 7, @group)", ("@person", site.PersonId), ("@group", groupId));
        int ticketId = TicketViewsTests.MakeTicket(site);
        // A second person is inserted with every column the insert needs, then made a solver of
        // service 7 so the ticket can be handed to them.
        int solverId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tPerson (sPerson, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            OUTPUT INSERTED.iPersonId VALUES (N'Ivo Solver', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE())"));
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", solverId));
        // The ticket now has another solver, the case in which TakeThis must ask before taking it.
        API.SD.Ticket.ChangeSolverOrGroup(ticketId, solverId, -1);

        var result = Assert.IsType<JsonResult>(site.Controller<TicketController>().TakeThis(ticketId, site.PersonId));
        // The anonymous value is turned into a JObject and read dynamically to reach modalHtml.
        var modal = (string)((dynamic)Newtonsoft.Json.Linq.JObject.FromObject(result.Value!)).modalHtml;

        Assert.Contains("action=\"/Ticket/TakeThis\"", modal);
        Assert.Contains($"name=\"TicketID\" type=\"hidden\" value=\"{ticketId}\"", modal);
        // The modal must name the solver the ticket would be taken from.
        Assert.Contains("Ivo Solver", modal);
    }

    [Fact]
    public void TakeThis_ByARequesterWhoSolvesNothing_IsRefusedAndTheTicketKeepsNoSolver()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);

        // Without any solver rows for the person, TakeThis throws; the refusal is carried as the
        // exception's status code.
        var refused = Assert.Throws<Infrastructure.CustomHttpException>(() => site.Controller<TicketController>().TakeThis(ticketId, site.PersonId));

        Assert.Equal(System.Net.HttpStatusCode.Forbidden, refused.StatusCode);
        // The solver column must still be NULL, which Scalar returns as DBNull.Value.
        Assert.Equal(DBNull.Value, site.Scalar("SELECT liHdTicketSolverPersonId FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));
    }

    [Fact]
    public void Assign_InAServiceWithoutSolverGroups_HandsTheTicketToTheChosenSolver()
    {
        using var site = new ViewRendering();
        int groupId = Convert.ToInt32(site.Scalar("INSERT dbo.tRole (sRole, RoleBehaviorId) OUTPUT INSERTED.iRoleId VALUES (N'Office', 1)"));
        site.Scalar("INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES (@person, @group); SELECT 0", ("@person", site.PersonId), ("@group", groupId));
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId, RequesterRoleId) VALUES (@person, 7, @group)", ("@person", site.PersonId), ("@group", groupId));
        int ticketId = TicketViewsTests.MakeTicket(site);

        // the service offers no solver groups: the form posts the solver alone
        site.Controller<TicketController>().Assign(new TicketAssignModel { TicketId = ticketId, SolverAssignMode = 2, NewSolverId = site.PersonId });

        // Scalar returns the column as an object, compared here to the person id.
        Assert.Equal(site.PersonId, site.Scalar("SELECT liHdTicketSolverPersonId FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));
    }

    [Fact]
    public async Task SolverSuggestions_OfferTheServicesSolver()
    {
        using var site = new ViewRendering();
        int ticketId = TicketViewsTests.MakeTicket(site);
        // The signed-in person is made a solver of service 7 so the suggestions have someone to
        // offer.
        site.Scalar("INSERT dbo.HdSectionSolver (PersonId, HdSectionId) VALUES (@person, 7)", ("@person", site.PersonId));

        // The query matches the signed-in person by name, and the ticket id is passed as a string.
        var result = await site.Controller<TicketsController>().SuggestTicketsSolversAsync(new SuggestQueryModel { Type = "suggestion", Query = "Tess" }, ticketId.ToString());

        Assert.Contains("\"Name\":\"Tess Tester\"", JsonConvert.SerializeObject(result.Value));
    }
}
