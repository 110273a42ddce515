/*
 * Checks the admin screens on a fresh database, either by rendering their actions and looking for
 * saved values in the HTML, or by calling actions directly and reading the tables back. Records
 * are made through the controllers, some wrapped by InRequest so they run in the site's
 * HttpContext, or with raw SQL through Scalar. Some tests first touch site.Services and then join
 * the signed-in person to the group with RoleBehaviorId 3 through the static tRole helpers. Grid
 * rows are fetched through GridPage.FirstSelectAsync because the page itself holds only the grid.
 */
using System.Text;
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
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.Models.Users;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.Admin.Process;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM;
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
        // Gives the signed-in person a mail address and a department that the detail and edit
        // forms must show.
        site.Scalar("UPDATE dbo.tPerson SET sPersonEmail = @mail, sPersonDepartment = @department WHERE iPersonId = @id",
            ("@mail", "tess@example.test"), ("@department", "Quality Lab"), ("@id", site.PersonId));

        var detail = await site.RenderAsync<UsersController>(c => c.GetDetail(site.PersonId));
        var edit = await site.RenderAsync<UserController>(c => c.Edit(site.PersonId));

        Assert.Contains("Tess Tester", detail);
        Assert.Contains("Quality Lab", detail);
        Assert.Contains("value=\"tess@example.test\"", edit);
        Assert.Contains("action=\"/User/Edit\"", edit);

        // Read only for its side effect, before the static tRole calls, which are given no site.
        _ = site.Services;
        tRole.CreateOrUpdate(new GroupEditModel { sRole = "Lab Crew", sDesc = "People of the lab" });
        // CreateOrUpdate's result is not used, so the new group's id is looked up by its name.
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
        // the users grid is an administrator's
        _ = site.Services;
        // Puts the signed-in person in the group with RoleBehaviorId 3 before the users grid is
        // requested.
        tRole.AddMembersToGroup(Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3")), null, site.PersonId.ToString());
        // Get returns the controller without a context, so InRequest gives it the site's
        // HttpContext before Create and Edit are called.
        var users = InRequest(site, site.Get<UserController>());
        // Create's view model is the blank user form, which the test fills in and saves as the
        // form would post it.
        var user = Assert.IsType<EditUserViewModel>(Assert.IsType<ViewResult>(users.Create()).Model);
        user.sPerson = "Ivo Listed";
        user.sPersonEmail = "ivo@example.test";
        // The second argument to Edit is false; a redirect is the expected answer to the save.
        Assert.IsType<RedirectToActionResult>(users.Edit(user, false));

        // the page holds the grid; its rows come through the grid's select callback
        var page = await site.RenderAsync<UsersController>(c => c.Index());
        var rows = (string)(await GridPage.FirstSelectAsync(site, page))["rowsHtml"]!;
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
        // Takes the first state by id of ticket type 1 whose behaviour is none of 4, 6, 7 and 9.
        var stateId = Convert.ToInt32(site.Scalar("SELECT TOP 1 id FROM dbo.TicketState WHERE TicketTypeId = 1 AND TicketStateBehaviorId NOT IN (4, 6, 7, 9) ORDER BY id"));
        // Names the first four states of type 1 by id, using OFFSET n; Select is deferred, so
        // these queries run inside each Assert.All below, after the pages are rendered.
        var states = new[] { 0, 1, 2, 3 }.Select(n => (string)site.Scalar("SELECT TicketState FROM dbo.TicketState WHERE TicketTypeId = 1 ORDER BY id OFFSET @n ROWS FETCH NEXT 1 ROWS ONLY", ("@n", n)));

        var tree = await site.RenderAsync<SectionsController>(c => c.ShowSectionAsTreeOrGrid(false));
        var sectionEdit = await site.RenderAsync<SectionController>(c => c.EditAsync(sectionId, CancellationToken.None));
        var process = await site.RenderAsync<ProcessController>(c => c.Index(1));
        var stateEdit = await site.RenderAsync<ProcessController>(c => c.EditStateAsync(1, stateId, CancellationToken.None, 0));
        var diagram = await site.RenderAsync<ProcessController>(c => c.Workflow(1, false));
        var sla = await site.RenderAsync<SlaController>(c => c.Index(1));
        var slaEdit = await site.RenderAsync<SlaController>(c => c.Edit(1));

        Assert.Contains(sectionName, tree);
        // The tree links the section to its detail by id.
        Assert.Contains($"/Section/SectionDetail/{sectionId}", tree);
        Assert.Contains(sectionName, sectionEdit);
        Assert.Contains("action=\"/Section/Edit\"", sectionEdit);
        Assert.Contains("Request", process);
        // The process page must name each of the four states, and so must the diagram below.
        Assert.All(states, state => Assert.Contains(state, process));
        Assert.Contains("action=\"/Process/EditState\"", stateEdit);
        Assert.Contains("processDiagramContainer", diagram);
        Assert.All(states, state => Assert.Contains(state, diagram));
        // The SLA with id 1 is expected to be named Standard on both of its pages.
        Assert.Contains("Standard", sla);
        Assert.Contains("value=\"Standard\"", slaEdit);
    }

    [Fact]
    public async Task PropertyDefinitions_ASavedDefinitionReadBack()
    {
        using var site = new ViewRendering();

        // The controller from Get, without InRequest, is enough for this save; its redirect
        // carries the new definition's id.
        var saved = site.Get<PropertyDefinitionController>().Edit(new PropertyDefinitionEditViewModel
        {
            Name = "Shelf number", DataTypeId = 1, OldDataTypeId = 1, Category = "Storage"
        });
        // RouteValues["id"] is boxed, and the cast to int reads it as the int the action put
        // there.
        var id = (int)Assert.IsType<RedirectToActionResult>(saved).RouteValues["id"];
        var detail = await site.RenderAsync<PropertyDefinitionController>(c => c.Index(id));
        var edit = await site.RenderAsync<PropertyDefinitionController>(c => c.Edit(id, null, false));

        Assert.Contains("Shelf number", detail);
        Assert.Contains("value=\"Shelf number\"", edit);
        Assert.Contains("value=\"Storage\"", edit);
    }

    [Fact]
    public void PropertyDefinitions_ANewDefinitionGetsAColumnNamedAfterIt()
    {
        using var site = new ViewRendering();

        var saved = site.Get<PropertyDefinitionController>().Edit(new PropertyDefinitionEditViewModel
        {
            Name = "Rack position", DataTypeId = 1, OldDataTypeId = 1
        });
        var id = (int)Assert.IsType<RedirectToActionResult>(saved).RouteValues["id"];

        // The column name here is the definition's name with its words joined, capitalised, and a
        // trailing $: Rack position becomes RackPosition$.
        Assert.Equal("RackPosition$", site.Scalar("SELECT ColumnName FROM dbo.tblKind WHERE intKindId = @id", ("@id", id)));
    }

    [Fact]
    public void Icons_EditingTheFirstIconUpdatesIt()
    {
        using var site = new ViewRendering();
        var icons = site.Controller<AMIconController>();
        // The SVG markup is sent base64-encoded.
        var svg = Convert.ToBase64String(Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\"/>"));
        // Without an Id, Edit adds an icon and answers its id as JSON; on the fresh database the
        // first icon gets 1.
        var id = (int)Assert.IsType<JsonResult>(icons.Edit(new AMIconEditViewModel { Name = "Pump", SVG = svg })).Value;
        Assert.Equal(1, id);

        // With the Id set, Edit changes that icon, so the same id comes back and the table still
        // holds one row.
        var edited = (int)Assert.IsType<JsonResult>(icons.Edit(new AMIconEditViewModel { Id = id, Name = "Water pump", SVG = svg })).Value;

        Assert.Equal(id, edited);
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tblIcon")));
        Assert.Equal("Water pump", site.Scalar("SELECT txtDesc FROM dbo.tblIcon WHERE intIconId = @id", ("@id", id)));
    }

    [Fact]
    public async Task Settings_GeneralPagesTheCheckAndTheInitialSetup()
    {
        using var site = new ViewRendering();

        var settings = await site.RenderAsync<SettingsController>(c => c.Index());
        Assert.Contains("href=\"/Settings/WebApp\"", settings);

        var controller = site.Get<SettingsSDController>();
        // Saves SubmissionMethod 4 and a font; the general page rendered next must preselect 4 and
        // show the font.
        Assert.IsType<RedirectToActionResult>(controller.General(new SettingsSDGeneralModel { SubmissionMethod = 4, DefaultHtmlFontStyle = "Georgia" }));
        var general = await site.RenderAsync<SettingsSDController>(c => c.General());
        Assert.Contains("value=\"Georgia\"", general);
        Assert.Contains("selected=\"selected\" value=\"4\"", general);

        var checkPage = await site.RenderAsync<SettingsController>(c => c.CheckSettings());
        // RunCheck renders the check results, which must include a check-settings-item element.
        var checks = await site.RenderAsync<CheckSettingsController>(c => c.RunCheck(CancellationToken.None));
        Assert.Contains("/CheckSettings/RunCheck", checkPage);
        Assert.Contains("check-settings-item", checks);

        // The initial setup page must include the organisations defaults section and the sample
        // data removal section.
        var setup = await site.RenderAsync<InitialSetupController>(c => c.IndexAsync(CancellationToken.None));
        Assert.Contains("section-OrganizationsDefaults", setup);
        Assert.Contains("section-RemoveSampleData", setup);
    }

    [Fact]
    public async Task InitialSetup_UserProvisioningWithADirectoryUserImportedStaysCompleted()
    {
        using var site = new ViewRendering();
        // a SCIM token was made and a directory user is in the database: the step completes itself
        site.Scalar("INSERT dbo.AzureAdTenant (AzureTenantId, Name, ScimSecretTokenHashLastGenerated) VALUES (N'tenant-1', N'Contoso', GETUTCDATE())");
        // A person with an AzureAdObjectId stands for the directory user that was imported.
        site.Scalar(@"INSERT dbo.tPerson (sPerson, sPersonLogin, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated, AzureAdObjectId)
VALUES (N'Dana Directory', N'dana', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE(), N'5b1c0d3e-0000-4000-8000-000000000001')");

        // Rendering the page is what updates the stored status; its HTML is not checked.
        await site.RenderAsync<InitialSetupController>(c => c.IndexAsync(CancellationToken.None));

        // The status is JSON stored in tProperty; Sections.UserProvisioning holds the step's state
        // as a number.
        var status = JObject.Parse((string)site.Scalar("SELECT sPropertyValue FROM dbo.tProperty WHERE sProperty = N'InitialSetup.Status'"));
        Assert.Equal(3, (int)status["Sections"]["UserProvisioning"]); // Completed
    }

    [Fact]
    public void ExportLanguages_TheXmlSpreadsheetIsSentAsXml()
    {
        using var site = new ViewRendering();

        // InRequest gives the action the site's HttpContext; the answer must be a file.
        var file = Assert.IsType<FileContentResult>(InRequest(site, site.Get<SettingsController>()).ExportLanguages());

        Assert.EndsWith(".xml", file.FileDownloadName);
        // A UTF-8 byte order mark, if present, decodes to U+FEFF, so it is trimmed before the XML
        // prolog is checked.
        Assert.StartsWith("<?xml", Encoding.UTF8.GetString(file.FileContents).TrimStart('\uFEFF'));
        Assert.Equal("application/xml", file.ContentType);
    }

    [Fact]
    public async Task InitialSetup_ServiceCatalogWhoseRightsCannotBeSetUpIsNotReportedSaved()
    {
        using var site = new ViewRendering();
        // no group has the Everyone behaviour, so the rights of the default catalog can't be set up
        site.Scalar("UPDATE dbo.tRole SET RoleBehaviorId = 1 WHERE RoleBehaviorId = 1001");

        // Passes an empty JSON list of chosen services with the simple catalog.
        var answer = Assert.IsType<JsonResult>(await InRequest(site, site.Get<InitialSetupController>()).SaveServiceCatalogAsync("[]", "simple", CancellationToken.None));

        // The anonymous answer is turned into a JObject so its success flag can be read.
        Assert.False((bool)JObject.FromObject(answer.Value)["success"]);
    }

    [Fact]
    public async Task InitialSetup_SimpleServiceCatalogGivesTheDefaultServicesTheirRights()
    {
        using var site = new ViewRendering();

        var answer = Assert.IsType<JsonResult>(await InRequest(site, site.Get<InitialSetupController>()).SaveServiceCatalogAsync("[]", "simple", CancellationToken.None));

        Assert.True((bool)JObject.FromObject(answer.Value)["success"]);
        // the solvers solve both default services, and everyone may file requests in them
        Assert.Equal(2, Convert.ToInt32(site.Scalar(@"SELECT COUNT(*) FROM dbo.tHdSectionRights r JOIN dbo.tRole s ON s.iRoleId = r.liHdSectionRightsRoleId
            JOIN dbo.tRole e ON e.iRoleId = r.RequesterRoleId WHERE r.liHdSectionRightsHdSectionId IN (2, 3) AND r.MainSolver = 1 AND s.sRole = N'Solvers' AND e.bRoleEveryone = 1")));
        // Likewise, each of the two sections must get one default SLA right for the group named
        // Requesters.
        Assert.Equal(2, Convert.ToInt32(site.Scalar(@"SELECT COUNT(*) FROM dbo.tSlaRights r JOIN dbo.tRole q ON q.iRoleId = r.liSlaRightsRoleId
            WHERE r.liHdSectionId IN (2, 3) AND r.bSlaRightsDefault = 1 AND q.sRole = N'Requesters'")));
    }

    [Fact]
    public async Task InitialSetup_CustomServiceCatalogGivesTheChosenServiceItsRights()
    {
        using var site = new ViewRendering();
        // a service of the extended catalog (the folder the initial setup offers its services from)
        site.Scalar(@"INSERT dbo.tHdSection (iHdSectionId, sHdSection, sHdSectionShort, TicketTypeId, TileColor, LibraryIconId, SlaRightsSectionId, ShowInServiceCatalog, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix, liHdSectionParentHdSectionId)
            VALUES (10, N'Facilities', N'Facilities', 1, 16756255, 1, 10, 1, N'[#', N']', 4); SELECT 0");

        // The JSON list [10] chooses that service, with the custom catalog.
        var answer = Assert.IsType<JsonResult>(await InRequest(site, site.Get<InitialSetupController>()).SaveServiceCatalogAsync("[10]", "custom", CancellationToken.None));

        Assert.True((bool)JObject.FromObject(answer.Value)["success"]);
        // the chosen service is at the top with its rights, the default ones are in the extended catalog
        Assert.Equal(DBNull.Value, site.Scalar("SELECT liHdSectionParentHdSectionId FROM dbo.tHdSection WHERE iHdSectionId = 10"));
        Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tHdSection WHERE iHdSectionId IN (2, 3) AND liHdSectionParentHdSectionId = 4")));
        // Section 10 must get one rights row with the same solver and requester groups the simple
        // catalog gives.
        Assert.Equal(1, Convert.ToInt32(site.Scalar(@"SELECT COUNT(*) FROM dbo.tHdSectionRights r JOIN dbo.tRole s ON s.iRoleId = r.liHdSectionRightsRoleId
            JOIN dbo.tRole e ON e.iRoleId = r.RequesterRoleId WHERE r.liHdSectionRightsHdSectionId = 10 AND r.MainSolver = 1 AND s.sRole = N'Solvers' AND e.bRoleEveryone = 1")));
    }

    [Fact]
    public async Task AssetAssignment_SavedSettingsReadBack()
    {
        using var site = new ViewRendering();
        // The model is built by hand, with user confirmation switched on and given a subject, and
        // the automatic sending's subject left empty.
        var settings = InRequest(site, site.Get<SettingsAMController>());
        var model = new AssetAssignmentSettingsViewModel();
        model.UserConfirm.UserConfirm = true;
        model.UserConfirm.NotificationSubject = "Please confirm your laptop";
        model.AutoSend.NotificationSubject = "";

        // The save must answer a redirect; the page rendered next must show the stored values.
        Assert.IsType<RedirectToActionResult>(settings.AssetAssignment(model));
        var page = await site.RenderAsync<SettingsAMController>(c => c.AssetAssignment());

        Assert.Contains("action=\"/SettingsAM/AssetAssignment\"", page);
        Assert.Contains("value=\"Please confirm your laptop\"", page);
        // The check box must be rendered checked, with checked placed before name in the tag.
        Assert.Matches("<input checked=\"checked\"[^>]*name=\"UserConfirm.UserConfirm\"", page);
    }

    [Fact]
    public async Task PeriodicAlert_SavedThroughItsFormOpens()
    {
        using var site = new ViewRendering();
        var alerts = InRequest(site, site.Get<PeriodicAlertController>());
        // Create(null) gives the blank alert model that the form would show.
        var alert = Assert.IsType<PeriodicAlertEditModel>(Assert.IsType<ViewResult>(alerts.Create(null)).Model);
        alert.Name = "Expiring warranties";
        alert.SqlQuery = "SELECT 1 AS One";

        // The redirect's id route value is the saved alert's id.
        var saved = Assert.IsType<RedirectToActionResult>(alerts.Edit(alert, false));
        var id = (int)saved.RouteValues["id"];
        var detail = await site.RenderAsync<PeriodicAlertController>(c => c.Index(id));

        Assert.Contains("Expiring warranties", detail);
        Assert.Contains("SELECT 1 AS One", detail);
    }

    [Fact]
    public async Task DataQuery_ResultShowsTheQuerysColumns()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        // Adds the person to the group with RoleBehaviorId 3 before the query is saved and run.
        tRole.AddMembersToGroup(Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3")), null, site.PersonId.ToString());
        var queries = InRequest(site, site.Get<DataQueryController>());
        // Saves a query whose column is aliased PersonName; its id is then looked up by the
        // query's name.
        Assert.IsType<RedirectToActionResult>(queries.Edit(new EditDataQueryViewModel { Name = "People", SqlQuery = "SELECT sPerson AS PersonName FROM dbo.tPerson" }));
        var id = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.DataQuery WHERE Name = @name", ("@name", "People")));

        var result = await site.RenderAsync<DataQueryController>(c => c.Result(id, 0));

        // The result's column definitions sit in the page as HTML-encoded JSON, so the caption is
        // searched for in its encoded form.
        Assert.Contains("&quot;Caption&quot;:&quot;PersonName&quot;", result);
    }

    [Fact]
    public async Task DataQuery_SigninExamplesResultListsTheSigninLogsColumns()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        // Create with the example's name answers JSON that holds the new query's id.
        var made = Assert.IsType<JsonResult>(site.Controller<DataQueryController>().Create("SigninLogExample"));
        int id = (int)JObject.FromObject(made.Value)["id"];

        var result = await site.RenderAsync<DataQueryController>(c => c.Result(id, 0));

        Assert.Contains("&quot;Caption&quot;:&quot;Message&quot;", result);
    }

    [Fact]
    public async Task DataQuery_ResultOfAQueryWhoseSqlFailsShowsItsError()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        // Inserted directly as enabled, with SQL that names a table that does not exist; OUTPUT
        // INSERTED.id returns the new row's id.
        int id = Convert.ToInt32(site.Scalar("INSERT dbo.DataQuery (IsEnabled, Name, SqlQuery, Hidden, ShowItemsInTotal) OUTPUT INSERTED.id VALUES (1, N'Broken', N'SELECT Nope FROM dbo.NoSuchTable', 0, 0)"));

        var result = await site.RenderAsync<DataQueryController>(c => c.Result(id, 0));

        // The page must show SQL Server's error text and no grid.
        Assert.Contains("Invalid object name", result);
        Assert.DoesNotContain("class=\"alvaogrid\"", result);
        // After the failed run the query is stored as disabled; the bit column comes back as a
        // boolean.
        Assert.Equal(false, site.Scalar("SELECT IsEnabled FROM dbo.DataQuery WHERE id = @id", ("@id", id)));
    }

    [Fact]
    public async Task RelatedTicketRule_PostedFormIsSavedAndOpensAgain()
    {
        using var site = new ViewRendering();
        // The id of the tHdTicket requester column, which becomes the rule's requester column.
        var requesterColumn = Convert.ToInt32(site.Scalar("SELECT iColumnId FROM dbo.tColumn WHERE sTable = N'tHdTicket' AND sColumn = N'liHdTicketUserPersonId'"));
        // A template in section 2, made with SQL that returns its id.
        var template = Convert.ToInt32(site.Scalar("INSERT dbo.TicketTemplate (HdSectionId, Name) OUTPUT INSERTED.id VALUES (2, N'Follow-up check')"));
        // The first state of type 1 with behaviour 3, which the rule is attached to.
        var stateId = Convert.ToInt32(site.Scalar("SELECT TOP 1 id FROM dbo.TicketState WHERE TicketTypeId = 1 AND TicketStateBehaviorId = 3 ORDER BY id"));
        var process = InRequest(site, site.Get<ProcessController>());

        // The GET overload with no rule id returns the new rule's form model, which is filled in
        // and passed to the saving overload.
        var form = Assert.IsType<ViewResult>(await process.EditRelatedTicketRule(stateId, null, CancellationToken.None));
        var rule = Assert.IsType<RelatedTicketRuleViewModel>(form.Model);
        rule.TicketTemplateId = template;
        rule.RequesterColumnId = requesterColumn;
        // An empty JSON list copies no columns.
        rule.CopyColumnsJson = "[]";
        var saved = Assert.IsType<RedirectToActionResult>(await process.EditRelatedTicketRule(rule, CancellationToken.None));
        Assert.Equal("RelatedTicketRules", saved.ActionName);
        // The saved rule is found by its state.
        var ruleId = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.RelatedTicketRule WHERE TicketStateId = @state", ("@state", stateId)));
        var again = await site.RenderAsync<ProcessController>(c => c.EditRelatedTicketRule(stateId, ruleId, CancellationToken.None));

        Assert.Contains("action=\"/Process/EditRelatedTicketRule\"", again);
        Assert.Contains($"name=\"Id\" type=\"hidden\" value=\"{ruleId}\"", again);
        // The attributes are expected in exactly this rendered order.
        Assert.Contains($"name=\"TicketTemplateId\" placeholder=\"\" required=\"required\" type=\"text\" value=\"{template}\"", again);
        Assert.Contains($"selected=\"selected\" value=\"{requesterColumn}\"", again);
    }

    [Fact]
    public void GroupDetail_ANodeRightOfTheGroupIsListedOnce()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        tRole.CreateOrUpdate(new GroupEditModel { sRole = "Stock keepers" });
        var roleId = Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE sRole = @name", ("@name", "Stock keepers")));
        // the dictionary holds two all-classes texts
        site.Scalar("INSERT dbo.tblDict (lintAllClassObjId, txtText) VALUES (0, N'All classes'), (0, N'Every class')");
        // One recursive read right on the first node, for class 1 and the new group.
        site.Scalar("INSERT dbo.tblUserNodeRight (lintNodeId, lintClassId, liRoleId, bolRecursive, bolRead) SELECT TOP 1 intNodeId, 1, @role, 1, 1 FROM dbo.tblNode ORDER BY intNodeId", ("@role", roleId));

        // the detail's model (the page shows its node rights only where the asset part is activated)
        var detail = Assert.IsType<GroupDetailModel>(Assert.IsType<PartialViewResult>(site.Controller<GroupController>().Detail(roleId)).Model);

        // Single fails on zero entries or on two; the class name comes from class 1 in the
        // database, not from the two added texts.
        Assert.Equal("General object", Assert.Single(detail.NodeSecurity).ClassName);
    }

    [Fact]
    public void PropertySuggestion_ForAValueList_OffersOnlyThePropertiesWithAValueList()
    {
        using var site = new ViewRendering();
        var definitions = InRequest(site, site.Get<PropertyDefinitionController>());
        // Saves a text definition and returns its new id from the redirect.
        int Save(string name) => (int)Assert.IsType<RedirectToActionResult>(definitions.Edit(new PropertyDefinitionEditViewModel
        {
            Name = name, DataTypeId = 1, OldDataTypeId = 1
        })).RouteValues["id"];
        int colour = Save("Paint colour"), notes = Save("Paint notes");
        // Only the colour definition gets a value list, holding the one value Red.
        definitions.ValueList(new PropertyDefinitionValueListViewModel
        {
            KindId = colour, Name = "Paint colour", ValueList = true, ValueListValuesJson = $"[{{\"lintKindId\":{colour},\"txtValue\":\"Red\"}}]"
        });

        // isValueList: true asks for definitions that have a value list, though the query Paint
        // matches both names.
        var offered = Assert.IsType<JsonResult>(definitions.SuggestPropertyKind(new SuggestClassModel { Type = "suggestion", Query = "Paint" }, isValueList: true));

        // Only property kind tiles are kept; their Id is nullable, hence the int? array.
        Assert.Equal(new int?[] { colour }, ((IEnumerable<BaseTileModel>)offered.Value).OfType<SuggestPropertyKindModel>().Select(k => k.Id));
    }

    /// <summary>The controller as inside the site's current request (for actions called directly).</summary>
    static T InRequest<T>(ViewRendering site, T controller) where T : Controller
    {
        // Gives the controller a new ControllerContext with the site's HttpContext, empty route
        // data and a blank action descriptor, so an action called directly reads the site's
        // request; the same controller is returned.
        controller.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, new RouteData(), new ControllerActionDescriptor()));
        return controller;
    }
}
