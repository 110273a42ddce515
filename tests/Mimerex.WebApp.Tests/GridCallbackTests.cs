using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Models.Persons;
using Mimerex.WebApp.Models.Slas;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Service.Common.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A grid shown to a person with no stored view of it: the grid starts from its default layout (the
/// Localization resource its grid reads), stores it as the person's view, and the select callback the
/// page's script posts (GridController, called directly behind the licence check) returns the rows with
/// the columns the grid declares.
/// </summary>
public class GridCallbackTests(GridCallbackTests.Site site) : IClassFixture<GridCallbackTests.Site>
{
    /// <summary>One site for the grid kinds: a signed-in administrator, two objects and two tickets.</summary>
    public sealed class Site : IDisposable
    {
        public ViewRendering Rendering { get; }
        public int[] Objects { get; }
        public int[] Tickets { get; }

        public Site()
        {
            Rendering = new ViewRendering("Eva Grid");
            // an administrator and asset administrator sees every object and ticket
            Rendering.Scalar(@"INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) SELECT @person, iRoleId FROM dbo.tRole WHERE RoleBehaviorId IN (3, 8)", ("@person", Rendering.PersonId));
            Objects = TwoObjects(Rendering);
            Tickets = TwoTickets(Rendering);
            // the person's roles changed, as the product's role changes do: its cached rights go
            Mimerex.API.Common.PersonRights.ClearUserRightsCache(Rendering.PersonId);
        }

        public void Dispose() => Rendering.Dispose();
    }

    [Theory]
    [InlineData(typeof(ObjectsGrid))]
    [InlineData(typeof(TicketsGrid))]
    public async Task Select_ForAPersonWithNoStoredView_ReturnsTheRowsInTheDefaultViewAndStoresIt(Type gridType)
    {
        var rendering = site.Rendering;
        // in the site's request (the person signed in)
        _ = rendering.Services;
        var keys = gridType == typeof(ObjectsGrid) ? site.Objects : site.Tickets;
        var gridName = gridType.AssemblyQualifiedName;
        Assert.Equal(0, ProfileValues(rendering, gridType));

        // the grid as the page hands it to the script: its view, which the script posts back
        var grid = GridFactory.Create(gridName, rendering.PersonId);
        var view = grid.ActiveView;
        var response = await SelectAsync(rendering, new CallbackModel
        {
            name = gridName,
            callback = "select",
            command = "show",
            viewId = view.ViewId,
            viewName = view.Name,
            additionalData = new Dictionary<string, string> { ["__setViewId"] = view.ViewId.ToString() },
            fields = view.Columns.Select(c => new CallbackModel.Field { id = c.Definition.Id, dbName = c.Definition.DisplayDbColumn, width = c.Width }).ToList(),
        });

        // every ticket, every object but the templates (the new database holds a folder of them)
        var expectedRows = gridType == typeof(ObjectsGrid) ? Convert.ToInt32(rendering.Scalar("SELECT COUNT(*) FROM dbo.tblNode WHERE IsTemplate = 0")) : 2;
        Assert.Equal(expectedRows, (int)response["rowCount"]);
        foreach (var key in keys)
            Assert.Contains($"data-key=\"{key}\"", (string)response["rowsHtml"]);
        // the grid's own columns; the property and custom columns it adds from the database are
        // numbered from 4096 and shown only when a person picks them
        var declared = grid.Columns.Where(c => c.Display && c.Index >= 0 && c.Index < 4096).Select(c => c.Index).ToList();
        var shown = response["view"]!["Columns"]!.Select(c => (int)c["Definition"]!["Index"]!).ToList();
        Assert.Equal(declared, shown);
        Assert.Equal(1, ProfileValues(rendering, gridType));
    }

    [Fact]
    public async Task Select_WithANameFilterHoldingOrInsideAWord_ReturnsOnlyTheObjectsOfThatName()
    {
        using var rendering = new ViewRendering("Olga Filter");
        rendering.Scalar(@"INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) SELECT @person, iRoleId FROM dbo.tRole WHERE RoleBehaviorId IN (3, 8)", ("@person", rendering.PersonId));
        Mimerex.API.Common.PersonRights.ClearUserRightsCache(rendering.PersonId);
        _ = rendering.Services;
        int[] objects = new[] { "Color printer", "Cold storage" }.Select(name => Convert.ToInt32(rendering.Scalar(
            "INSERT dbo.tblNode (lintClassId, txtName, IsActive) OUTPUT INSERTED.intNodeId VALUES (1, @name, 1)", ("@name", name)))).ToArray();
        var gridName = typeof(ObjectsGrid).AssemblyQualifiedName;
        var view = GridFactory.Create(gridName, rendering.PersonId).ActiveView;

        // the view posted with its name column filtered by "Color printer", as the person types it
        var response = await SelectAsync(rendering, new CallbackModel
        {
            name = gridName,
            callback = "select",
            viewId = view.ViewId,
            viewName = view.Name,
            filterActive = true,
            additionalData = new Dictionary<string, string>(),
            fields = view.Columns.Select(c => new CallbackModel.Field { id = c.Definition.Id, dbName = c.Definition.DisplayDbColumn, width = c.Width, filter = c.Definition.DisplayDbColumn == "txtName" ? "Color printer" : null }).ToList(),
        });

        Assert.Contains($"data-key=\"{objects[0]}\"", (string)response["rowsHtml"]);
        Assert.DoesNotContain($"data-key=\"{objects[1]}\"", (string)response["rowsHtml"]);
    }

    [Fact]
    public async Task Subordinates_TheDefaultViewShowsASubordinatesTimeZone()
    {
        using var rendering = new ViewRendering("Mia Manager");
        _ = rendering.Services;
        int account = Convert.ToInt32(rendering.Scalar("INSERT dbo.tAccount (sAccount) OUTPUT INSERTED.iAccountId VALUES (N'Lab')"));
        rendering.Scalar("UPDATE dbo.tPerson SET liAccountId = @account WHERE iPersonId = @id", ("@account", account), ("@id", rendering.PersonId));
        rendering.Scalar(@"INSERT dbo.tPerson (sPerson, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated, liAccountId, liPersonManagerPersonId, TimeZone)
            VALUES (N'Emil Worker', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE(), @account, @manager, N'Pacific Standard Time')", ("@account", account), ("@manager", rendering.PersonId));
        rendering.Scalar("EXEC dbo.spUpdatePersonManager");
        var gridName = typeof(SubordinatesGrid).AssemblyQualifiedName;
        var parameters = new Dictionary<string, string> { ["personId"] = rendering.PersonId.ToString() };
        var view = GridFactory.Create(gridName, rendering.PersonId, new(parameters)).ActiveView;

        var response = await SelectAsync(rendering, new CallbackModel
        {
            name = gridName,
            callback = "select",
            viewId = view.ViewId,
            viewName = view.Name,
            additionalData = parameters,
            fields = view.Columns.Select(c => new CallbackModel.Field { id = c.Definition.Id, dbName = c.Definition.DisplayDbColumn, width = c.Width }).ToList(),
        });

        Assert.Contains("Emil Worker", (string)response["rowsHtml"]);
        Assert.Contains("(UTC-08:00) Pacific Time (Los Angeles)", (string)response["rowsHtml"]);
    }

    [Fact]
    public async Task SlaServicesPicker_OfAPersonsSlaForm_ListsNoInheritingServiceWhileARightsFormIsOpened()
    {
        var rendering = site.Rendering;
        _ = rendering.Services;
        // Printers takes its SLA rights from Technical support (2)
        rendering.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, SlaRightsSectionId, liHdSectionParentHdSectionId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (8, N'Printers', 1, 2, 2, N'[#', N']')");
        var slaForm = Assert.IsType<PartialViewResult>(rendering.Controller<SlasController>().CreateSlasRight(rendering.PersonId, 2));
        // the picker as the page hands it to the script, with its first select's parameters
        var picker = Assert.IsType<EditSlaRightsUserOrRoleModel>(slaForm.Model).sectionsGrid;
        var first = picker.GetSelectCallbackResponse(null);
        picker.OnInitialSelect(first);
        // meanwhile a group's rights form, whose picker shows inherited services, is opened
        rendering.Controller<RightsController>().CreateRight(1, 3);

        var response = await SelectAsync(rendering, new CallbackModel
        {
            name = picker.GetType().AssemblyQualifiedName,
            callback = "select",
            viewId = picker.ActiveView.ViewId,
            viewName = picker.ActiveView.Name,
            additionalData = new Dictionary<string, string>(first.AdditionalParameters),
            fields = picker.ActiveView.Columns.Select(c => new CallbackModel.Field { id = c.Definition.Id, dbName = c.Definition.DisplayDbColumn, width = c.Width }).ToList(),
        });

        Assert.Contains("data-key=\"2\"", (string)response["rowsHtml"]);
        Assert.DoesNotContain("data-key=\"8\"", (string)response["rowsHtml"]);
    }

    /// <summary>The person's stored views of the grid kind (its profile value, in the "#cpp:" format).</summary>
    static int ProfileValues(ViewRendering site, Type gridType) =>
        Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.ProfileValue WHERE PersonId = @person AND StringValue LIKE N'#cpp:<State><GridCtrl%' AND ValueName LIKE N'%' + @name",
            ("@person", site.PersonId), ("@name", (string)gridType.GetField("DEFAULT_PROFILE_NAME")?.GetValue(null) ?? (string)gridType.GetField("PROFILE_NAME")!.GetValue(null))));

    static async Task<JObject> SelectAsync(ViewRendering site, CallbackModel model)
    {
        var controller = site.Get<GridController>();
        controller.ControllerContext = new ControllerContext(new Microsoft.AspNetCore.Mvc.ActionContext(site.HttpContext, new RouteData(), new ControllerActionDescriptor()));
        var result = Assert.IsType<ContentResult>(await controller.CallbackAsync(model, CancellationToken.None));
        return JObject.Parse(result.Content);
    }

    static int[] TwoObjects(ViewRendering site) =>
        new[] { "PC-001", "PC-002" }.Select(name => Convert.ToInt32(site.Scalar(
            "INSERT dbo.tblNode (lintClassId, txtName, IsActive) OUTPUT INSERTED.intNodeId VALUES (1, @name, 1)", ("@name", name)))).ToArray();

    static int[] TwoTickets(ViewRendering site)
    {
        int typeId = Convert.ToInt32(site.Scalar("INSERT dbo.TicketType (TicketType) OUTPUT INSERTED.id VALUES (N'Incident')"));
        site.Scalar("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES (@type, 1, N'New')", ("@type", typeId));
        site.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (7, N'IT support', @type, N'[#', N']')", ("@type", typeId));
        int slaId = Convert.ToInt32(site.Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) OUTPUT INSERTED.iSlaId VALUES (N'Standard', 24, 4)"));
        // the tickets of a requester, solved by her, in a section the person reads
        int requesterId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tPerson (sPerson, sPersonEmail, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            OUTPUT INSERTED.iPersonId VALUES (N'Jana Nova', N'jana@example.test', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE())"));
        site.Scalar("INSERT dbo.HdSectionReader (HdSectionId, PersonId) VALUES (7, @person)", ("@person", site.PersonId));
        site.Scalar("INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (@sla, 7, @person, 1)", ("@sla", slaId), ("@person", requesterId));
        // as the mail service does, the tickets are made by the system person
        var signedIn = site.HttpContext.User;
        site.HttpContext.User = site.Get<IAuthenticationService>().CreatePrincipal(Models.Database.tPerson.Get(Convert.ToInt32(site.Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1"))),
            DateTime.UtcNow.AddDays(1), IAuthenticationService.AuthenticationType.Forms);
        var create = site.Get<ICreateTicketService>();
        var tickets = new[] { "Printer jammed", "Mail is slow" }.Select(subject => create.Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = 7, liHdTicketUserPersonId = requesterId, liHdTicketSolverPersonId = requesterId, sHdTicket = subject },
            Description = new HtmlTextModel("<p>" + subject + "</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            AssignSolver = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true
        }).iHdTicketId).ToArray();
        site.HttpContext.User = signedIn;
        return tickets;
    }
}
