/*
 * Renders the site's common pages through ViewRendering and asserts on the markup or on grid rows.
 * Tests seed rows with raw SQL through site.Scalar; where group membership or readers change, the
 * person's cached rights are cleared so the next render reads them again. Ticket tests use two
 * helpers in order: ReadersService builds service 7 with a type, state, SLA and requester and
 * makes the signed-in person a reader, then NewTicket files tickets as the system person. Grid
 * contents come from the page's first select callback through GridPage.FirstSelectAsync.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Service.Common.Interfaces;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The site's common screens, rendered behind the licence check through ViewRendering.
/// </summary>
public class CommonViewsTests
{
    [Fact]
    public async Task LicencePage_RendersInTheLayout()
    {
        using var site = new ViewRendering();

        var html = await site.RenderAsync<LicenseController>(c => c.Index());

        // The page's title and a link back to the root show that the view rendered inside the
        // layout.
        Assert.Contains("<title>License</title>", html);
        Assert.Contains("href=\"/\"", html);
    }

    [Fact]
    public async Task HomePage_IsThePortalInTheLayout()
    {
        using var site = new ViewRendering();
        var home = site.Get<HomeController>();
        // The controller comes straight from the services, so it is given a context by hand over
        // the site's HttpContext, with empty route data.
        home.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, new RouteData(), new ControllerActionDescriptor()));

        // Index only redirects, so the portal itself is rendered by calling PortalController
        // directly.
        var redirect = Assert.IsType<RedirectToActionResult>(home.Index());
        var html = await site.RenderAsync<PortalController>(c => c.Index(default, null, null, false));

        Assert.Equal(("Portal", "Index"), (redirect.ControllerName, redirect.ActionName));
        Assert.Contains("class=\"layout__header\"", html);
        Assert.Contains("data-block-type=\"Tickets\"", html);
        // the block's text from the resources, its apostrophe written as itself
        Assert.Contains("You don't have any requests", html);
    }

    [Fact]
    public async Task Layout_LoadsTheLocalizedTextsBeforeTheSiteScript()
    {
        using var site = new ViewRendering();

        var html = await site.RenderAsync<LicenseController>(c => c.Index());
        var script = Assert.IsType<Models.JavaScriptResult>(site.Get<CultureController>().Language());

        // The range from 0 to the position of site.js requires that the language script is present
        // (not -1) and comes before site.js, so the texts exist when site.js runs.
        Assert.InRange(html.IndexOf("<script src=\"/Culture/Language\"></script>"), 0, html.IndexOf("/js/site.js"));
        Assert.StartsWith("window.Localization = {", script.Content);
        // The expected value is put through the same JSON serializer, so its quoting and escaping
        // match the script's.
        Assert.Contains("\"Close\":" + Newtonsoft.Json.JsonConvert.SerializeObject(Resources.Localization.Close), script.Content);
    }

    [Fact]
    public async Task PopupEmpty_ClosesATicketFormsPopup()
    {
        using var site = new ViewRendering();

        // a popup's resolve form of a ticket whose child requests aren't all closed ends on the closing page
        var html = await site.RenderAsync<TicketController>(c => c.Resolve(new Models.TicketResolveModel { Popup = true }));

        Assert.Contains("window.close();", html);
    }

    [Fact]
    public async Task AttendancePage_ScriptsLinkTheMonthWithAllItsValues()
    {
        using var site = new ViewRendering();
        int administrators = Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3"));
        // Services is read only for its side effect before the static group call below.
        _ = site.Services;
        Models.Database.tRole.AddMembersToGroup(administrators, null, site.PersonId.ToString());

        var html = await site.RenderAsync<AttendanceController>(c => c.Index(site.PersonId, 11, 2026, "monthreport"));

        // The month report's script loads the overview for the same person, month and year that
        // were passed to Index.
        Assert.Contains($"load('/Attendance/Overview?personId={site.PersonId}&month=11&year=2026')", html);
    }

    [Fact]
    public async Task SearchResults_ForAWordOfOneTicket_ListThatTicket()
    {
        using var site = new ViewRendering();
        int requester = ReadersService(site);
        // Two tickets of the same requester, of which only the first contains the search word.
        var (jammed, slow) = (NewTicket(site, requester, "Printer jammed"), NewTicket(site, requester, "Mail is slow"));

        var html = await site.RenderAsync<SearchController>(c => c.Index("jammed", "request"));
        var select = await GridPage.FirstSelectAsync(site, html);

        // A row count of 1 together with the keys shows that the other ticket is absent from the
        // results, not just off the first page.
        Assert.Equal(1, (int)select["rowCount"]!);
        Assert.Contains($"data-key=\"{jammed}\"", (string)select["rowsHtml"]!);
        Assert.DoesNotContain($"data-key=\"{slow}\"", (string)select["rowsHtml"]!);
    }

    /// <summary>A service (7, its ticket type, state and SLA) that a requester files tickets in and the
    /// signed-in person reads; gives the requester.</summary>
    static int ReadersService(ViewRendering site)
    {
        // Generated ids are read back through OUTPUT INSERTED. The section's id 7 is set
        // explicitly because NewTicket files into it by that number.
        int typeId = Convert.ToInt32(site.Scalar("INSERT dbo.TicketType (TicketType) OUTPUT INSERTED.id VALUES (N'Incident')"));
        site.Scalar("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES (@type, 1, N'New')", ("@type", typeId));
        site.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (7, N'IT support', @type, N'[#', N']')", ("@type", typeId));
        int slaId = Convert.ToInt32(site.Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) OUTPUT INSERTED.iSlaId VALUES (N'Standard', 24, 4)"));
        int requesterId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tPerson (sPerson, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            OUTPUT INSERTED.iPersonId VALUES (N'Jana Nova', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE())"));
        // Gives the requester this SLA as the default for section 7.
        site.Scalar("INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (@sla, 7, @person, 1)", ("@sla", slaId), ("@person", requesterId));
        // The signed-in person, not the requester, becomes the section's reader, so the search
        // tests can list the requester's tickets.
        site.Scalar("INSERT dbo.HdSectionReader (HdSectionId, PersonId) VALUES (7, @person)", ("@person", site.PersonId));
        // the person's roles changed, as the product's role changes do: its cached rights go
        Mimerex.API.Common.PersonRights.ClearUserRightsCache(site.PersonId);
        return requesterId;
    }

    /// <summary>A ticket of the requester in service 7, made through the product's own ICreateTicketService by
    /// the system person, as the mail service makes them.</summary>
    static int NewTicket(ViewRendering site, int requesterId, string subject)
    {
        // The signed-in principal is kept and replaced by the system person's, valid for one day,
        // only for the Create call. It is put back afterwards so later renders run as the
        // signed-in person again.
        var signedIn = site.HttpContext.User;
        site.HttpContext.User = site.Get<IAuthenticationService>().CreatePrincipal(Models.Database.tPerson.Get(Convert.ToInt32(site.Scalar("SELECT iPersonId FROM dbo.tPerson WHERE bPersonSystem = 1"))),
            DateTime.UtcNow.AddDays(1), IAuthenticationService.AuthenticationType.Forms);
        // Rights and required columns are ignored, and no notification or solver assignment
        // happens. LoadRequesterData fills the requester's details into the ticket.
        int ticketId = site.Get<ICreateTicketService>().Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = 7, liHdTicketUserPersonId = requesterId, sHdTicket = subject },
            Description = new HtmlTextModel("<p>" + subject + "</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            AssignSolver = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true
        }).iHdTicketId;
        site.HttpContext.User = signedIn;
        return ticketId;
    }

    [Fact]
    public async Task PersonProfile_ShowsThePersonWithTheTabsAndTheGeneralTabsValues()
    {
        using var site = new ViewRendering();
        // The email and department set here are the values the general tab must show.
        site.Scalar("UPDATE dbo.tPerson SET sPersonEmail = @mail, sPersonDepartment = @department WHERE iPersonId = @id",
            ("@mail", "tess@example.test"), ("@department", "Quality Lab"), ("@id", site.PersonId));

        // There are three renders: the full page, the tab header, and the general tab's content,
        // which the page loads separately from the URL asserted below.
        var page = await site.RenderAsync<PersonController>(c => c.Detail(site.PersonId, null, null, null, false));
        var header = await site.RenderAsync<PersonController>(c => c.GetDetailHeader(site.PersonId, "general", null, null));
        var general = await site.RenderAsync<PersonController>(c => c.GetDetailContentAsync(site.PersonId, "general", null, null, false));

        Assert.Contains("Tess Tester", page);
        Assert.Contains($"/Person/GetDetailContent/{site.PersonId}?tab=general", page);
        Assert.Contains("tab-name=\"general\"", header);
        Assert.Contains("mailto:tess@example.test", general);
        Assert.Contains("Quality Lab", general);
    }

    [Fact]
    public async Task PersonSettings_LinksEachSettingsPage()
    {
        using var site = new ViewRendering();

        var html = await site.RenderAsync<PersonController>(c => c.Settings());

        Assert.Contains("href=\"/Person/Localization\"", html);
        Assert.Contains("href=\"/Person/Display\"", html);
        Assert.Contains("href=\"/Person/SettingsBackup\"", html);
    }

    [Fact]
    public async Task AbsenceForm_ShowsTheFlagAndDatesInTheirTemplates()
    {
        using var site = new ViewRendering();
        // The date is stored as UTC. Only its year is checked, since the rendered form depends on
        // the template.
        site.Scalar("UPDATE dbo.tPerson SET IsOutOfOffice = 1, OutOfOfficeSince = @since WHERE iPersonId = @id",
            ("@since", new DateTime(2031, 5, 6, 7, 0, 0, DateTimeKind.Utc)), ("@id", site.PersonId));

        var html = await site.RenderAsync<PersonController>(c => c.OutOfOffice());

        Assert.Contains("action=\"/Person/OutOfOffice\"", html);
        // The alternation accepts the checked attribute on either side of the name.
        Assert.Matches("<input[^>]*checked=\"checked\"[^>]*name=\"IsOutOfOffice\"|<input[^>]*name=\"IsOutOfOffice\"[^>]*checked", html);
        Assert.Contains("2031", html);
    }

    [Fact]
    public async Task CustomFieldsForm_ShowsEachColumnsValueInTheTemplateOfItsType()
    {
        using var site = new ViewRendering();
        // custom columns of object links (relation type 1), as the column editor adds them: a flag, a date and
        // a text chosen from predefined values, and one link's values
        site.Scalar("ALTER TABLE dbo.NodeRelationCust ADD Reviewed bit NULL, ReviewDate datetime NULL");
        // Each tuple gives a column name, title, SQL type, whether its values are chosen from
        // predefined ones, and its order. Only the third column uses predefined values.
        foreach (var (column, title, type, custom, order) in new[] { ("Reviewed", "Reviewed", "bit", false, 1), ("ReviewDate", "Review date", "datetime", false, 2), ("ThreatOccurrenceLikelihood", "Likelihood", "nvarchar", true, 3) })
        {
            var id = site.Scalar("INSERT dbo.tColumn (sTable, sColumn, sTitle, Type, bUseColumnValue, nOrder, MaxLength) OUTPUT INSERTED.iColumnId VALUES (N'NodeRelationCust', @column, @title, @type, @custom, @order, 400)",
                ("@column", column), ("@title", title), ("@type", type), ("@custom", custom), ("@order", order));
            // Each column is attached to relation type 1 as optional, which is what makes
            // RenderCustomFields show it for that type.
            site.Scalar("INSERT dbo.NodeRelationTypeColumn (ColumnId, NodeRelationTypeId, IsMandatory) VALUES (@id, 1, 0)", ("@id", id));
        }
        // This is link 7's row. RenderCustomFields(7, 1) reads it back for relation type 1.
        site.Scalar("INSERT dbo.NodeRelationCust (NodeRelationId, Reviewed, ReviewDate, ThreatOccurrenceLikelihood) VALUES (7, 1, @date, N'Rare')",
            ("@date", new DateTime(2031, 5, 6, 7, 0, 0)));

        var html = await site.RenderAsync<LinkDiagramController>(c => c.RenderCustomFields(7, 1));

        Assert.Matches("<input[^>]*checked=\"checked\"[^>]*name=\"CustomCols.Reviewed.Value\"", html);
        // The datetime shows in the input as a date only, with no time part.
        Assert.Contains("value=\"2031-05-06\"", html);
        // A column with predefined values renders an input marked CustomValuesField, with the
        // attributes in either order.
        Assert.Matches("<input[^>]*CustomValuesField[^>]*value=\"Rare\"|<input[^>]*value=\"Rare\"[^>]*CustomValuesField", html);
    }

    [Fact]
    public async Task ErrorPage_OfAnErrorRaisedBeforeRouting_IsTheGeneralErrorPage()
    {
        using var site = new ViewRendering();

        // the exception handler's feature of an error thrown by a middleware before routing ran: no route values
        var html = await site.RenderAsync<HomeController>(c =>
        {
            // Sets the exception handler's feature, as it would be after a middleware failure,
            // with no route values, so ErrorHandler cannot name a controller.
            c.HttpContext.Features.Set<Microsoft.AspNetCore.Diagnostics.IExceptionHandlerPathFeature>(
                new Microsoft.AspNetCore.Diagnostics.ExceptionHandlerFeature { Error = new InvalidOperationException("Session store unavailable"), Path = "/Tickets" });
            return c.ErrorHandler();
        });

        Assert.Contains("(500)", html);
        Assert.Contains("Controller: Unknown", html);
    }

    [Fact]
    public async Task RemovedSignature_IsOnlyTheOwn_AndThePagePostsItWithTheToken()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        // The second person owns the second signature, so the delete can be tried on a signature
        // that is not the signed-in person's.
        int colleague = Convert.ToInt32(site.Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) OUTPUT INSERTED.iPersonId VALUES (N'Colleague', GETUTCDATE())"));
        int own = Convert.ToInt32(site.Scalar("INSERT dbo.tEmailSignature (sEmailSignature, mEmailSignatureText, liEmailSignaturePersonId) OUTPUT INSERTED.iEmailSignatureId VALUES (N'Mine', N'Tess', @person)", ("@person", site.PersonId)));
        int theirs = Convert.ToInt32(site.Scalar("INSERT dbo.tEmailSignature (sEmailSignature, mEmailSignatureText, liEmailSignaturePersonId) OUTPUT INSERTED.iEmailSignatureId VALUES (N'Theirs', N'Colleague', @person)", ("@person", colleague)));

        // Deleting the own signature gives an empty result; deleting the other person's gives
        // Forbid, and its row stays.
        Assert.IsType<EmptyResult>(site.Controller<PersonController>().RemoveSignature(own));
        Assert.IsType<ForbidResult>(site.Controller<PersonController>().RemoveSignature(theirs));

        // The attributes are checked by reflection, because calling the action directly runs none
        // of the MVC filters.
        var method = typeof(PersonController).GetMethod(nameof(PersonController.RemoveSignature))!;
        Assert.NotEmpty(method.GetCustomAttributes(typeof(HttpPostAttribute), false));
        Assert.NotEmpty(method.GetCustomAttributes(typeof(ValidateAntiForgeryTokenAttribute), false));
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tEmailSignature WHERE iEmailSignatureId = @id", ("@id", own))));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tEmailSignature WHERE iEmailSignatureId = @id", ("@id", theirs))));
        var page = await site.RenderAsync<PersonController>(c => c.EmailSignatures());
        // The page's script must post the id together with the anti-forgery token from
        // antiForgeryToken().
        Assert.Matches(@"\$\.post\('/Person/RemoveSignature'[^)]*__RequestVerificationToken: antiForgeryToken\(\)", page);
    }

    [Fact]
    public async Task TeamPage_AskedForDirectReportsOnly_ListsThemAlone()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        // The signed-in person gets the group membership through the product's own tRole call.
        Models.Database.tRole.AddMembersToGroup(Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 6")), null, site.PersonId.ToString());
        int direct = Convert.ToInt32(site.Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated, liPersonManagerPersonId) OUTPUT INSERTED.iPersonId VALUES (N'Direct Report', GETUTCDATE(), @me)", ("@me", site.PersonId)));
        // The second person reports to the direct report, not to the signed-in person. The stored
        // procedure runs after the insert, and the trailing SELECT gives Scalar a result.
        site.Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated, liPersonManagerPersonId) VALUES (N'Indirect Report', GETUTCDATE(), @direct); EXEC dbo.spUpdatePersonManager; SELECT 0", ("@direct", direct));

        // Index(1) is the direct-reports-only listing that the test name asks for.
        var html = await site.RenderAsync<TeamManagementController>(c => c.Index(1));
        var rows = (string)(await GridPage.FirstSelectAsync(site, html))["rowsHtml"]!;

        Assert.Contains("Direct Report", rows);
        // The indirect report is under the signed-in person only through the direct report, so its
        // absence shows the list stops at the first level.
        Assert.DoesNotContain("Indirect Report", rows);
    }
}
