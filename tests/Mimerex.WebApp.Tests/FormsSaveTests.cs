/*
 * Renders admin and service desk forms through ViewRendering, scrapes the fields a browser would
 * post from the rendered HTML with Fields, lays the person's typed values over them, and posts
 * them with PostAsync. PostAsync sets those fields as the request's form, binds the action's model
 * from them with MVC's model binding and then calls the POST action on the same controller, so
 * binding errors reach the action through its ModelState. Each test renders before it posts,
 * because the post reuses and overwrites the site's HttpContext request. The outcome is checked by
 * the action's result type and by reading the database back with site.Scalar.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Organizations;
using Mimerex.WebApp.ViewModels.Admin;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// Forms saved as a person saves them: the form as its action renders it, its fields as the browser posts
/// them (with the values a person types), bound by MVC's model binding and given to the form's POST action.
/// </summary>
public class FormsSaveTests
{
    /// <summary>The fields of the form posting to <paramref name="action"/> as a browser posts them (a
    /// check box only when checked, a select's chosen option), with <paramref name="typed"/> over them.</summary>
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, string Value)[] typed)
    {
        // Takes the inside of the first form whose action attribute ends with the given path; for
        // example, "/app/User/Edit" matches "/User/Edit". Singleline lets the lazy match cross
        // lines, and it stops at the first closing form tag. With no matching form the text is
        // empty, and only the typed values are posted.
        var form = Regex.Match(html, $"<form[^>]*action=\"[^\"]*{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
        // Keeps a list per name because a form can post one name several times, and every value
        // has to reach the request.
        var fields = new Dictionary<string, List<string>>();
        void Add(string name, string value) { if (!fields.ContainsKey(name)) fields[name] = new(); fields[name].Add(WebUtility.HtmlDecode(value)); }
        // The leading whitespace keeps "name" from matching inside an attribute such as
        // "data-name". A missing attribute gives an empty string.
        string Attr(string tag, string name) => Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value;
        foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
        {
            var tag = input.Value;
            var type = Attr(tag, "type");
            // Skips inputs with no name, and check boxes or radios that carry no checked
            // attribute, as a browser does. Hidden, text and other inputs are always posted, even
            // when their value is empty.
            if (Attr(tag, "name") == "" || (type is "checkbox" or "radio" && !Regex.IsMatch(tag, "\\schecked")))
                continue;
            Add(Attr(tag, "name"), Attr(tag, "value"));
        }
        // Leading line breaks are trimmed from the textarea's content before it is posted.
        foreach (Match area in Regex.Matches(form, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            Add(area.Groups[1].Value, area.Groups[2].Value.TrimStart('\r', '\n'));
        foreach (Match select in Regex.Matches(form, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            // The selected flag may come before or after the value, so one alternative or the
            // other captures it. Joining both groups gives whichever one matched, because the
            // other group is empty.
            var chosen = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
            var first = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
            // With no option marked selected, the first option's value is posted, as a browser
            // posts a single select. A select with no options posts an empty string.
            Add(select.Groups[1].Value, chosen.Success ? chosen.Groups[1].Value + chosen.Groups[2].Value : first.Groups[1].Value);
        }
        var result = fields.ToDictionary(f => f.Key, f => new StringValues(f.Value.ToArray()));
        // A typed value replaces every scraped value of that name and can add a name the form
        // lacks.
        foreach (var (name, value) in typed)
            result[name] = value;
        return result;
    }

    /// <summary>Posts the fields to the controller's action: the request's form, and the action's model bound
    /// from it by MVC's model binding.</summary>
    static async Task<IActionResult> PostAsync<TController, TModel>(ViewRendering site, Dictionary<string, StringValues> fields, Func<TController, TModel, IActionResult> action)
        where TController : Controller where TModel : class, new()
    {
        // Clears the query string of the page that was just rendered and turns the request into a
        // form post.
        site.HttpContext.Request.QueryString = QueryString.Empty;
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(fields);
        var controller = site.Controller<TController>();
        // Only form values feed the binding, so route values and the query string cannot fill the
        // model.
        controller.ControllerContext.ValueProviderFactories = new List<IValueProviderFactory> { new FormValueProviderFactory() };
        var model = new TModel();
        // An empty prefix binds dotted names such as "Address.Street" into nested members. The
        // test fails here if the posted fields leave the model state invalid.
        Assert.True(await controller.TryUpdateModelAsync(model, ""));
        return action(controller, model);
    }

    [Fact]
    public async Task NewUser_IsSavedFromItsForm()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        var form = Fields(await site.RenderAsync<UserController>(c => c.Edit(0)), "/User/Edit",
            ("sPerson", "Nora Field"), ("sPersonLogin", "nora"), ("sPersonEmail", "nora@example.test"));

        var result = await PostAsync<UserController, EditUserViewModel>(site, form, (c, m) => c.Edit(m, false));

        Assert.IsType<RedirectToActionResult>(result);
        Assert.Equal("nora", site.Scalar("SELECT sPersonLogin FROM dbo.tPerson WHERE sPerson = N'Nora Field'"));
    }

    [Fact]
    public async Task Organization_IsSavedFromItsFormWithAnAddress()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        // The account gets a fixed creation date, so the test can later check that saving the form
        // leaves it unchanged.
        int id = Convert.ToInt32(site.Scalar(@"INSERT dbo.tAccount (sAccount, dCreated, dModified, liCreatedPersonId, liModifiedPersonId)
            OUTPUT INSERTED.iAccountId VALUES (N'Field Works', '2026-01-05T10:00:00', '2026-01-05T10:00:00', @person, @person)", ("@person", site.PersonId)));
        var form = Fields(await site.RenderAsync<OrganizationController>(c => c.Edit(id)), "/Organization/Edit",
            ("Address.Street", "1 Main Street"), ("Address.City", "Springfield"));

        var result = await PostAsync<OrganizationController, OrganizationModel>(site, form, (c, m) => c.Edit(m, false));

        Assert.IsType<RedirectToActionResult>(result);
        Assert.Equal("Springfield", site.Scalar("SELECT a.City FROM dbo.tAccount o JOIN dbo.tAddress a ON a.id = o.AddressId WHERE o.iAccountId = @id", ("@id", id)));
        // The save keeps the stored creation date and does not stamp a new one.
        Assert.Equal(new DateTime(2026, 1, 5, 10, 0, 0), site.Scalar("SELECT dCreated FROM dbo.tAccount WHERE iAccountId = @id", ("@id", id)));
    }

    [Fact]
    public async Task PeriodicAlert_IsSavedFromItsFormWithItsStartDate()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        // The create page's form posts to Edit, and the start date is typed as separate local date
        // and time parts.
        var form = Fields(await site.RenderAsync<PeriodicAlertController>(c => c.Create(null)), "/PeriodicAlert/Edit",
            ("Name", "Weekly tickets"), ("SqlQuery", "SELECT 1 AS One"), ("PeriodicAlertPeriodId", "2"),
            ("CustomStartDate.RfcLocalDate", "2026-12-21"), ("CustomStartDate.RfcLocalTime", "08:30"));

        var result = await PostAsync<PeriodicAlertController, PeriodicAlertEditModel>(site, form, (c, m) => c.Edit(m, false));

        Assert.IsType<RedirectToActionResult>(result);
        // The parts "2026-12-21" and "08:30" are stored together as one date and time.
        Assert.Equal(new DateTime(2026, 12, 21, 8, 30, 0), site.Scalar("SELECT StartDate FROM dbo.PeriodicAlert WHERE Name = N'Weekly tickets'"));
    }

    [Fact]
    public async Task NewsPostWithNoService_GivesTheActionsMessage()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        var form = Fields(await site.RenderAsync<NewsController>(c => c.New()), "/News/New", ("Subject", "Printer maintenance"));

        // Captured inside the delegate so that the test can read the controller's ModelState after
        // the action has run.
        NewsController controller = null;

        var result = await PostAsync<NewsController, NewsNewModel>(site, form, (c, m) => (controller = c).New(m));

        Assert.IsType<ViewResult>(result);
        // Binding succeeds, so the single error on AttachedToServices comes from the action, which
        // returns the form's view again.
        Assert.Equal(Resources.Localization.ChooseHdSectionsForNews, controller.ModelState["AttachedToServices"].Errors.Single().ErrorMessage);
    }

    [Fact]
    public async Task NewsPost_IsSavedUnchangedFromItsForm()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        int id = Convert.ToInt32(site.Scalar(@"INSERT dbo.News (Subject, HtmlText, Text, CreatedDate, CreatedByPersonId, [Order], Important, PublishToTenants, ShowToRequesters)
            OUTPUT INSERTED.id VALUES (N'Welcome', N'<p>Hello</p>', N'Hello', '2026-01-05T10:00:00', @person, 1, 0, 0, 1)", ("@person", site.PersonId)));
        // Attaching service 2 means the edit form renders with a service already chosen, so the
        // post passes that check.
        site.Scalar("INSERT dbo.NewsHdSection (NewsId, HdSectionId) VALUES (@id, 2)", ("@id", id));
        var form = Fields(await site.RenderAsync<NewsController>(c => c.Edit(id)), "/News/Edit", ("HtmlText", "<p>Hello again</p>"));

        var result = await PostAsync<NewsController, NewsEditModel>(site, form, (c, m) => c.Edit(m));

        Assert.IsType<RedirectToActionResult>(result);
        Assert.Equal("<p>Hello again</p>", site.Scalar("SELECT HtmlText FROM dbo.News WHERE id = @id", ("@id", id)));
        // Only the typed HTML changes, and the creation date survives the save.
        Assert.Equal(new DateTime(2026, 1, 5, 10, 0, 0), site.Scalar("SELECT CreatedDate FROM dbo.News WHERE id = @id", ("@id", id)));
    }

    [Fact]
    public void DataQueryExample_IsMadeWithItsGroupsPermission()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();

        // No form is involved here: the example's name alone makes the query, and the action
        // answers with JSON.
        var result = site.Controller<DataQueryController>().Create("SecurityChangeLogExample");

        Assert.IsType<JsonResult>(result);
        Assert.Equal(25, site.Scalar(@"SELECT r.RoleBehaviorId FROM dbo.DataQuery q JOIN dbo.DataQueryPermission p ON p.DataQueryId = q.id
            JOIN dbo.tRole r ON r.iRoleId = p.RoleId WHERE q.Name = @name", ("@name", Resources.Localization.SecurityChangeLogName)));
    }

    [Fact]
    public async Task TicketTemplate_IsSavedUnchangedFromItsForm()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        int id = Convert.ToInt32(site.Scalar("INSERT dbo.TicketTemplate (HdSectionId, Name) OUTPUT INSERTED.id VALUES (2, N'Monthly check')"));
        // Nothing is typed, so a save that changes nothing proves the rendered form round-trips
        // through binding.
        var form = Fields(await site.RenderAsync<TicketTemplateController>(c => c.Edit(id)), "/TicketTemplate/Edit");

        var result = await PostAsync<TicketTemplateController, TicketTemplateModel>(site, form, (c, m) => c.Edit(m));

        // A returned view would mean the form came back with errors instead of being saved.
        Assert.IsNotType<ViewResult>(result);
        Assert.Equal("Monthly check", site.Scalar("SELECT Name FROM dbo.TicketTemplate WHERE id = @id", ("@id", id)));
    }

    [Fact]
    public async Task NewUsersCustomItem_IsSavedFromTheUserForm()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        // Adds the Badge column to the users' custom items first, so the user form rendered next
        // carries a customCols.Badge field.
        var item = Fields(await site.RenderAsync<CustomItemController>(c => c.Create("tPersonCust")), "/CustomItem/Edit",
            ("sTable", "tPersonCust"), ("sColumn", "Badge"), ("sTitle", "Badge"), ("DbTypeName", "nvarchar"));
        Assert.IsType<RedirectToActionResult>(await PostAsync<CustomItemController, CustomItemEditModel>(site, item, (c, m) => c.Edit(m, false)));
        var form = Fields(await site.RenderAsync<UserController>(c => c.Edit(0)), "/User/Edit",
            ("sPerson", "Nora Field"), ("sPersonLogin", "nora"), ("customCols.Badge.Value", "B-17"));

        var result = await PostAsync<UserController, EditUserViewModel>(site, form, (c, m) => c.Edit(m, false));

        Assert.IsType<RedirectToActionResult>(result);
        // The typed badge lands in tPersonCust, in the row linked to the new person by liPersonId.
        Assert.Equal("B-17", site.Scalar("SELECT c.Badge FROM dbo.tPersonCust c JOIN dbo.tPerson p ON p.iPersonId = c.liPersonId WHERE p.sPerson = N'Nora Field'"));
    }

    [Fact]
    public async Task ServiceDeskNotificationSettings_AreSavedFromTheirForm()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        var form = Fields(await site.RenderAsync<SettingsSDController>(c => c.Notifications()), "/SettingsSD/Notifications");
        // Replaces whatever the check box and its companion field posted with a single "false", as
        // an unticked box posts.
        form["bNotifySolverOnHdTicketReturnedToOperators"] = "false";

        var result = await PostAsync<SettingsSDController, Models.SettingsSD.SettingsSDNotificationsModel>(site, form, (c, m) => c.Notifications(m));

        Assert.IsType<RedirectToActionResult>(result);
        // Reads the setting back through the model's own Get rather than through SQL.
        Assert.False(Models.SettingsSD.SettingsSDNotificationsModel.Get().bNotifySolverOnHdTicketReturnedToOperators);
    }

    [Fact]
    public async Task NewApplication_IsSavedFromItsForm_AndOpensUnderItsNewId()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        var form = Fields(await site.RenderAsync<ApplicationController>(c => c.Edit(null)), "/Application/Edit", ("Name", "Asset labels"));

        // The redirect's route must carry the id that the new Apps.App row received, so the
        // application opens under that new id.
        var result = Assert.IsType<RedirectToActionResult>(await PostAsync<ApplicationController, ViewModels.Admin.Applications.EditAppViewModel>(site, form, (c, m) => c.Edit(m, false)));

        int id = Convert.ToInt32(site.Scalar("SELECT id FROM Apps.App WHERE Name = N'Asset labels'"));
        Assert.Equal(("Application", "Index", (object)id), (result.ControllerName, result.ActionName, result.RouteValues!["Id"]));
    }
}
