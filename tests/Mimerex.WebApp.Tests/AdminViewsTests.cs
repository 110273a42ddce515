using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SettingsSD;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Users;
using Mimerex.WebApp.ViewModels.Admin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The administration screens, rendered behind the licence check through ViewRendering on a fresh
/// database: the records made there (or given by Database/) show in the HTML.
/// </summary>
public class AdminViewsTests
{
    [Fact]
    public async Task UsersAndGroups_ShowThePeopleAndTheGroupsMembers()
    {
        using var site = new ViewRendering();
        site.Scalar("UPDATE dbo.tPerson SET sPersonEmail = @mail, sPersonDepartment = @department WHERE iPersonId = @id",
            ("@mail", "tess@example.test"), ("@department", "Quality Lab"), ("@id", site.PersonId));

        var detail = await site.RenderAsync<UsersController>(c => c.GetDetail(site.PersonId));
        var edit = await site.RenderAsync<UserController>(c => c.Edit(site.PersonId));

        Assert.Contains("Tess Tester", detail);
        Assert.Contains("Quality Lab", detail);
        Assert.Contains("value=\"tess@example.test\"", edit);
        Assert.Contains("action=\"/User/Edit\"", edit);

        _ = site.Services;
        tRole.CreateOrUpdate(new GroupEditModel { sRole = "Lab Crew", sDesc = "People of the lab" });
        var roleId = Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE sRole = @name", ("@name", "Lab Crew")));
        tRole.AddMembersToGroup(roleId, null, site.PersonId.ToString());

        var group = await site.RenderAsync<GroupController>(c => c.Index(roleId));
        var groupEdit = await site.RenderAsync<GroupController>(c => c.Edit(roleId));

        Assert.Contains("People of the lab", group);
        Assert.Contains("Tess Tester", group);
        Assert.Contains("value=\"Lab Crew\"", groupEdit);
    }

    [Fact]
    public async Task UsersList_APersonSavedThroughTheUserFormIsARowOfTheUsersGrid()
    {
        using var site = new ViewRendering();
        // the grid's query joins the persons' Outlook automatic replies, a table Database/ lacks yet
        site.Scalar(@"IF OBJECT_ID(N'dbo.AutomaticRepliesSettings') IS NULL
CREATE TABLE dbo.AutomaticRepliesSettings (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, PersonId int NOT NULL, StatusId int NOT NULL, ScheduledStart datetime NULL, ScheduledEnd datetime NULL)");
        // the users grid is an administrator's
        _ = site.Services;
        tRole.AddMembersToGroup(Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3")), null, site.PersonId.ToString());
        var users = site.Get<UserController>();
        users.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, new RouteData(), new ControllerActionDescriptor()));
        var user = Assert.IsType<EditUserViewModel>(Assert.IsType<ViewResult>(users.Create()).Model);
        user.sPerson = "Ivo Listed";
        user.sPersonEmail = "ivo@example.test";
        Assert.IsType<RedirectToActionResult>(users.Edit(user, false));

        // the page holds the grid; its rows come through the grid's select callback
        var page = await site.RenderAsync<UsersController>(c => c.Index());
        _ = site.Services;
        var grid = GridFactory.Create(typeof(UsersGrid).AssemblyQualifiedName, site.PersonId);
        Assert.Contains(grid.SafeName, page);
        var view = grid.ActiveView;
        var callback = site.Get<GridController>();
        callback.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, new RouteData(), new ControllerActionDescriptor()));
        var result = Assert.IsType<ContentResult>(await callback.CallbackAsync(new CallbackModel
        {
            name = typeof(UsersGrid).AssemblyQualifiedName,
            callback = "select",
            command = "show",
            viewId = view.ViewId,
            viewName = view.Name,
            additionalData = new Dictionary<string, string> { ["__setViewId"] = view.ViewId.ToString() },
            fields = view.Columns.Select(c => new CallbackModel.Field { id = c.Definition.Id, dbName = c.Definition.DisplayDbColumn, width = c.Width }).ToList(),
        }, CancellationToken.None));

        var rows = (string)JObject.Parse(result.Content)["rowsHtml"];
        Assert.Contains("Ivo Listed", rows);
        Assert.Contains("ivo@example.test", rows);
    }

    [Fact]
    public async Task ServiceDesk_ShowsTheServicesTreeTheSectionFormTheProcessStatesAndTheSla()
    {
        using var site = new ViewRendering();
        // the services tree lists the sections an administrator manages
        var administrators = Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3"));
        _ = site.Services;
        tRole.AddMembersToGroup(administrators, null, site.PersonId.ToString());
        var sectionId = Convert.ToInt32(site.Scalar("SELECT TOP 1 iHdSectionId FROM dbo.tHdSection WHERE dHdSectionRemoved IS NULL ORDER BY iHdSectionId"));
        var sectionName = (string)site.Scalar("SELECT sHdSection FROM dbo.tHdSection WHERE iHdSectionId = @id", ("@id", sectionId));
        var stateId = Convert.ToInt32(site.Scalar("SELECT TOP 1 id FROM dbo.TicketState WHERE TicketTypeId = 1 AND TicketStateBehaviorId NOT IN (4, 6, 7, 9) ORDER BY id"));
        var states = new[] { 0, 1, 2, 3 }.Select(n => (string)site.Scalar("SELECT TicketState FROM dbo.TicketState WHERE TicketTypeId = 1 ORDER BY id OFFSET @n ROWS FETCH NEXT 1 ROWS ONLY", ("@n", n)));

        var tree = await site.RenderAsync<SectionsController>(c => c.ShowSectionAsTreeOrGrid(false));
        var sectionEdit = await site.RenderAsync<SectionController>(c => c.EditAsync(sectionId, CancellationToken.None));
        var process = await site.RenderAsync<ProcessController>(c => c.Index(1));
        var stateEdit = await site.RenderAsync<ProcessController>(c => c.EditStateAsync(1, stateId, CancellationToken.None, 0));
        var sla = await site.RenderAsync<SlaController>(c => c.Index(1));
        var slaEdit = await site.RenderAsync<SlaController>(c => c.Edit(1));

        Assert.Contains(sectionName, tree);
        Assert.Contains($"/Section/SectionDetail/{sectionId}", tree);
        Assert.Contains(sectionName, sectionEdit);
        Assert.Contains("action=\"/Section/Edit\"", sectionEdit);
        Assert.Contains("Request", process);
        Assert.All(states, state => Assert.Contains(state, process));
        Assert.Contains("action=\"/Process/EditState\"", stateEdit);
        Assert.Contains("Standard", sla);
        Assert.Contains("value=\"Standard\"", slaEdit);
    }

    [Fact]
    public async Task PropertyDefinitions_ASavedDefinitionReadBack()
    {
        using var site = new ViewRendering();

        var saved = site.Get<PropertyDefinitionController>().Edit(new PropertyDefinitionEditViewModel
        {
            Name = "Shelf number", DataTypeId = 1, OldDataTypeId = 1, Category = "Storage"
        });
        var id = (int)Assert.IsType<RedirectToActionResult>(saved).RouteValues["id"];
        var detail = await site.RenderAsync<PropertyDefinitionController>(c => c.Index(id));
        var edit = await site.RenderAsync<PropertyDefinitionController>(c => c.Edit(id, null, false));

        Assert.Contains("Shelf number", detail);
        Assert.Contains("value=\"Shelf number\"", edit);
        Assert.Contains("value=\"Storage\"", edit);
    }

    [Fact]
    public async Task Settings_GeneralPagesTheCheckAndTheInitialSetup()
    {
        using var site = new ViewRendering();

        var settings = await site.RenderAsync<SettingsController>(c => c.Index());
        Assert.Contains("href=\"/Settings/WebApp\"", settings);

        var controller = site.Get<SettingsSDController>();
        Assert.IsType<RedirectToActionResult>(controller.General(new SettingsSDGeneralModel { SubmissionMethod = 4, DefaultHtmlFontStyle = "Georgia" }));
        var general = await site.RenderAsync<SettingsSDController>(c => c.General());
        Assert.Contains("value=\"Georgia\"", general);
        Assert.Contains("selected=\"selected\" value=\"4\"", general);

        var checkPage = await site.RenderAsync<SettingsController>(c => c.CheckSettings());
        var checks = await site.RenderAsync<CheckSettingsController>(c => c.RunCheck(CancellationToken.None));
        Assert.Contains("/CheckSettings/RunCheck", checkPage);
        Assert.Contains("check-settings-item", checks);

        var setup = await site.RenderAsync<InitialSetupController>(c => c.IndexAsync(CancellationToken.None));
        Assert.Contains("section-OrganizationsDefaults", setup);
        Assert.Contains("section-RemoveSampleData", setup);
    }
}
