/*
 * Drives the service desk's record pickers end to end on a freshly registered site. A page is
 * rendered to HTML, and Picker checks that the named input asks the expected suggest address.
 * Typed builds the text the autocomplete sends, and Choose takes the chosen record's id from the
 * suggest action's JSON answer. Fields rebuilds the form's posted values from the HTML and lays
 * the chosen ids over them, and PostAsync binds them into the action's model and calls the action.
 * Each test then reads the database through Id or Scalar to see what was stored. PostAsync
 * rewrites the shared ViewRendering's request, so each render comes before the post that uses its
 * HTML.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.Admin.FormEditor;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The service desk forms that choose a record (a service, solver, SLA, account, requester, group) by its name,
/// on a fresh site with the registration's sample data (FreshSiteRecordsTests.Registered): each picker asked as the
/// site's autocomplete asks it (a typed text, Type "suggestion"), the chosen record's id posted in the field as the
/// browser posts the form, and the database read.
/// </summary>
public class ServiceDeskRecordPickersTests
{
    /// <summary>
    /// Runs the query with its name/value parameters and converts the first column of the first row
    /// to int, so a query for an id or a COUNT gives the number directly.
    /// </summary>
    static int Id(ViewRendering site, string sql, params (string, object)[] parameters) => Convert.ToInt32(site.Scalar(sql, parameters));

    /// <summary>The id of the (first) record named <paramref name="name"/> that the picker suggests for the typed text.</summary>
    static int Choose(object answer, string name, string id = "Id", string display = "Name") =>
        (int)Newtonsoft.Json.Linq.JArray.FromObject(((JsonResult)answer).Value!).First(s => (string)s[display]! == name)[id]!;

    /// <summary>
    /// The query as the site's autocomplete sends it: the typed text, the type "suggestion" and a
    /// comma delimiter.
    /// </summary>
    static SuggestQueryModel Typed(string text) => new() { Query = text, Type = "suggestion", Delimiter = "," };

    /// <summary>The input named <paramref name="name"/> is a picker asking <paramref name="url"/> (the address's start).</summary>
    static void Picker(string html, string name, string url) =>
        Assert.Matches($"<input(?=[^>]*name=\"{Regex.Escape(name)}\")(?=[^>]*data-suggest-url=\"{Regex.Escape(WebUtility.HtmlEncode(url))})", html);

    /// <summary>The fields of the form posting to <paramref name="action"/> as a browser posts them (a check box or
    /// radio only when checked, a select's chosen option), with the records chosen and the values typed over them.</summary>
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, object Value)[] chosen)
    {
        // Takes the inner HTML of the first form whose action ends with the given path, so
        // "/Ticket/Edit" also matches an action with a longer prefix before it. The match is
        // non-greedy, stopping at the first closing form tag. If no form matches, the group is
        // empty and no fields are found.
        var form = Regex.Match(html, $"<form[^>]*action=\"[^\"]*{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline).Groups[1].Value;
        // A list per name, because several inputs can share a name, such as MVC's check box with
        // its hidden "false" input; every value is kept in posting order.
        var fields = new Dictionary<string, List<string>>();
        // Decodes HTML entities as the browser does before posting, so "&amp;" is posted as "&".
        void Add(string name, string value) { if (!fields.ContainsKey(name)) fields[name] = new(); fields[name].Add(WebUtility.HtmlDecode(value)); }
        // The attribute must follow whitespace, so "name" does not match inside "data-name". A
        // missing attribute gives "", which is how unnamed inputs are skipped below.
        string Attr(string tag, string name) => Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value;
        // An input counts when it has a name, and a check box or radio counts only when its tag
        // contains " checked", as a browser posts only ticked boxes.
        foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
            if (Attr(input.Value, "name") != "" && (Attr(input.Value, "type") is not ("checkbox" or "radio") || input.Value.Contains(" checked")))
                Add(Attr(input.Value, "name"), Attr(input.Value, "value"));
        // The leading line breaks are trimmed because a browser drops the newline that follows a
        // textarea's start tag.
        foreach (Match area in Regex.Matches(form, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            Add(area.Groups[1].Value, area.Groups[2].Value.TrimStart('\r', '\n'));
        // Each select posts one value, as a single-choice select does.
        foreach (Match select in Regex.Matches(form, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            // Finds an option whose tag carries "selected" before its value attribute.
            var option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"");
            // With no selected option, the first option with a value is taken, which is what a
            // browser posts for a select left at its default.
            Add(select.Groups[1].Value, (option.Success ? option : Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"")).Groups[1].Value);
        }
        // Turns each name's list into a StringValues holding all of its values.
        var result = fields.ToDictionary(f => f.Key, f => new StringValues(f.Value.ToArray()));
        // Each chosen pair replaces every value posted under that name with the one value, or adds
        // the name if the form lacks it; an int id such as 42 is posted as "42".
        foreach (var (name, value) in chosen)
            result[name] = value.ToString();
        return result;
    }

    /// <summary>Posts the fields to the action (the request's form, the action's model bound from it by MVC's model
    /// binding) and gives its result, the form's errors none.</summary>
    static async Task<IActionResult> PostAsync<TController, TModel>(ViewRendering site, Dictionary<string, StringValues> fields, Func<TController, TModel, object> action)
        where TController : Controller where TModel : class, new()
    {
        // Clears the query string left by the earlier render so the POST carries only the form.
        site.HttpContext.Request.QueryString = QueryString.Empty;
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(fields);
        var controller = site.Controller<TController>();
        // Form values are the only source, so route or query values can't bind into the model and
        // what binds is what the form posts.
        controller.ControllerContext.ValueProviderFactories = new List<IValueProviderFactory> { new FormValueProviderFactory() };
        var model = new TModel();
        // The empty prefix binds form names straight to the model's properties, so
        // "Ticket.liHdTicketUserPersonId" fills Ticket.liHdTicketUserPersonId.
        Assert.True(await controller.TryUpdateModelAsync(model, ""));
        var result = action(controller, model);
        // Actions that return a Task<ActionResult> are awaited; any other result is used as
        // returned.
        if (result is Task<ActionResult> task) result = await task;
        // Checked after the action runs, so errors the action adds itself also fail the test. The
        // message lists each failing key with its first error.
        Assert.True(controller.ModelState.IsValid, string.Join("; ", controller.ModelState.Where(s => s.Value!.Errors.Count > 0).Select(s => s.Key + ": " + s.Value!.Errors[0].ErrorMessage)));
        return (IActionResult)result;
    }

    [Fact]
    public async Task MoveToService_ChoosesTheServiceAndTheNewSolverByName_AndMovesTheTicketToThem()
    {
        // The registration's sample data, which holds the named ticket and services used below.
        using var site = FreshSiteRecordsTests.Registered();
        int ticket = Id(site, "SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'");
        // The ticket's requester and current service are read so that the expected picker address
        // can be built from them.
        int requester = Id(site, $"SELECT liHdTicketUserPersonId FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}");
        int section = Id(site, $"SELECT liHdTicketHdSectionId FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}");
        int coffeeBreak = Id(site, "SELECT iHdSectionId FROM dbo.tHdSection WHERE sHdSection = N'Coffee break'");

        var html = await site.RenderAsync<TicketController>(c => c.MoveToService(ticket, null));
        // The solver picker asks with the ticket, its requester and the ticket's current service.
        Picker(html, "NewSolverId", $"/Section/SuggestSectionSolvers?ticketId={ticket}&requesterId={requester}&sectionId={section}");
        // the page's script asks for the solvers of the service chosen, and assigns the solver chosen
        Assert.Contains("$('[name=\"SolverAssignMode\"]').val(this.value ? 2 : 1);", html);
        // The solvers are asked for the new service the form chooses, not the ticket's current
        // one.
        int david = Choose(await site.Controller<SectionController>().SuggestSectionSolversAsync(Typed("David"), ticket, coffeeBreak, requester), "David Cooper (Sample)");

        // "newSolver" with mode 2 are the values the page's script sets once a solver is picked,
        // so the post carries the same pair the browser would.
        var form = Fields(html, "/Ticket/MoveToService", ("liHdSectionId", coffeeBreak), ("Solver", "newSolver"), ("NewSolverId", david), ("SolverAssignMode", 2));
        Assert.IsType<RedirectToActionResult>(await PostAsync<TicketController, MoveToService>(site, form, (c, m) => c.MoveToService(m)));

        // The ticket now belongs to the chosen service and is assigned to the chosen solver.
        Assert.Equal(coffeeBreak, Id(site, $"SELECT liHdTicketHdSectionId FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}"));
        Assert.Equal(david, Id(site, $"SELECT liHdTicketSolverPersonId FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}"));
    }

    [Fact]
    public async Task SolverSuggestion_ForATicketWithoutARequesterPerson_ListsTheServicesSolvers()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticket = Id(site, "SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'");
        // The requester argument is left at its default below, as the form asks when the ticket's
        // requester is no person.
        int coffeeBreak = Id(site, "SELECT iHdSectionId FROM dbo.tHdSection WHERE sHdSection = N'Coffee break'");

        // the move form of a ticket whose requester is no person (MoveToService.RequesterId null) asks without a requesterId:
        // no requester's groups to serve, the service's operators are offered
        Choose(await site.Controller<SectionController>().SuggestSectionSolversAsync(Typed("Ada"), ticket, coffeeBreak), "Ada Admin");
    }

    [Fact]
    public async Task SolverSuggestion_WithThePersonsTimeZoneEastOfUtc_ListsTheSolvers()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // the sample SLAs have no opening hours: the five days counted are the person's local days
        site.Scalar("UPDATE dbo.tPerson SET TimeZone = N'Tokyo Standard Time' WHERE iPersonId = @id; SELECT 0", ("@id", site.PersonId));
        int ticket = Id(site, "SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'");
        int section = Id(site, $"SELECT liHdTicketHdSectionId FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}");

        // The tickets are passed as a comma-separated id string; here one ticket.
        var solvers = (JsonResult)await site.Controller<SectionController>().SuggestSectionSolversForTicketsAsync(Typed("Peter"), section, ticket.ToString());

        // Single requires exactly one suggestion for the typed text.
        Assert.Equal("Peter Jenkins (Sample)", ((IEnumerable<ViewModels.SD.Ticket.SuggestPersonViewModel>)solvers.Value!).Single().Name);
    }

    [Fact]
    public async Task SlaSuggestion_ForARequesterWithTheSlaInTwoServices_ListsItOnce()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int requester = Id(site, "SELECT liHdTicketUserPersonId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'");

        // The SLAs the requester may use, filtered by the typed text.
        var slas = (JsonResult)await site.Controller<SlaController>().Suggest(Typed("Stand"), requester, CancellationToken.None);

        // the sample data gives everyone the service level 3 in both of its services
        var ids = ((IEnumerable<Models.Database.SuggestSlaModel>)slas.Value!).Select(s => s.iSlaId).ToList();
        Assert.Contains(3, ids);
        // Equal to its own Distinct only when no id appears twice; the order must match as well.
        Assert.Equal(ids.Distinct(), ids);
    }

    [Fact]
    public void ServicePicker_SearchWithoutHomePageLinks_FindsASubservice_WhenNoServiceIsTheHomePage()
    {
        // A site built without the registration's helper; the service is added by hand below.
        using var site = new ViewRendering();
        // A service with id 40 under the service with id 2, so the search must reach a subservice.
        site.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection, sHdSectionShort, liHdSectionParentHdSectionId, TicketTypeId, ShowInServiceCatalog) VALUES (40, N'Printers', N'Printers', 2, 1, 1); SELECT 40");

        // Searches with hideMainPageLinks set, the case the test's name covers.
        var found = (JsonResult)site.Controller<SectionsController>().SearchSectionsInTree("Printers", null, hideMainPageLinks: true);

        Assert.Contains((IEnumerable<Models.Sections.SectionInTree>)found.Value!, s => s.id == 40);
    }

    [Fact]
    public async Task TicketEdit_ChoosesTheRelatedAccountByName_AndStoresIt()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticket = Id(site, "SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'");

        var html = await site.RenderAsync<TicketController>(c => c.Edit(ticket));
        Picker(html, "RelatedAccountId", "/Account/Suggest");
        // The account suggest answers synchronously, so it is not awaited.
        int bluegrid = Choose(site.Controller<AccountController>().Suggest(Typed("Blue")), "Bluegrid Systems (Sample)");

        // Only the related account is overridden; every other field posts as rendered, so the edit
        // changes nothing else.
        var form = Fields(html, "/Ticket/Edit", ("RelatedAccountId", bluegrid));
        Assert.IsType<RedirectToActionResult>(await PostAsync<TicketController, TicketEditModel>(site, form, (c, m) => c.Edit(m)));

        Assert.Equal(bluegrid, Id(site, $"SELECT RelatedAccountId FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}"));
    }

    [Fact]
    public async Task TicketEdit_WithThePriorityNotPosted_KeepsTheStoredPriority()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticket = Id(site, "SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'");
        // The stored value is kept as an object so that the comparison below covers its type as
        // well as its value.
        object priority = site.Scalar($"SELECT Priority FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}");

        var html = await site.RenderAsync<TicketController>(c => c.Edit(ticket));
        // the priority hidden by its display condition: the form posts no value for it
        var form = Fields(html, "/Ticket/Edit");
        // The priority is removed after Fields so that the post carries no value under that name
        // at all.
        form.Remove("sPriority");
        Assert.IsType<RedirectToActionResult>(await PostAsync<TicketController, TicketEditModel>(site, form, (c, m) => c.Edit(m)));

        Assert.Equal(priority, site.Scalar($"SELECT Priority FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}"));
    }

    [Fact]
    public async Task TicketEdit_PostponingAnExpiredInternalTarget_ClearsItsAlert()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticket = Id(site, "SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'");
        // the ticket's service level alerts on an internal target past its deadline; the ticket's target expired yesterday
        site.Scalar("INSERT dbo.tSlaAlertRule (liSlaId, TicketAlertSeverityId, InternalTargetExpireHours) SELECT liHdTicketSlaId, 1, 0 FROM dbo.tHdTicket WHERE iHdTicketId = @id; SELECT 0", ("@id", ticket));
        // After the deadline is moved into the past, the stored procedure recomputes the ticket's
        // alerts, so an alert exists before the edit.
        site.Scalar("UPDATE dbo.tHdTicket SET InternalTarget = N'Parts ordered', InternalTargetDeadline = DATEADD(DAY, -1, GETUTCDATE()) WHERE iHdTicketId = @id; EXEC dbo.spUpdateTicketAlert @id; SELECT 0", ("@id", ticket));

        var html = await site.RenderAsync<TicketController>(c => c.Edit(ticket));
        var form = Fields(html, "/Ticket/Edit");
        // the same day a year later
        form["InternalTarget.Deadline.Date"] = Regex.Replace(form["InternalTarget.Deadline.Date"].ToString(), "[0-9]{4}", y => (int.Parse(y.Value) + 1).ToString());
        Assert.IsType<RedirectToActionResult>(await PostAsync<TicketController, TicketEditModel>(site, form, (c, m) => c.Edit(m)));

        // After the save, no alert of type 3 is left for the ticket.
        Assert.Equal(0, Id(site, $"SELECT COUNT(*) FROM dbo.TicketAlert WHERE TicketId = {ticket} AND TicketAlertTypeId = 3"));
    }

    [Theory]
    [InlineData("Peter Jenkins (Sample)")] // a new requested-for person
    [InlineData("Samantha Reed (Sample)")] // the same requested-for person
    public async Task TicketEdit_ANewRequesterWhoTookPart_LeavesOnlyTheRequestedForAsParticipant(string requestedForName)
    {
        // The two cases differ only in whether the requested-for person stays the same one who
        // already took part.
        using var site = FreshSiteRecordsTests.Registered();
        int ticket = Id(site, "SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'");
        int samantha = Id(site, "SELECT iPersonId FROM dbo.tPerson WHERE sPerson = N'Samantha Reed (Sample)'");
        int david = Id(site, "SELECT iPersonId FROM dbo.tPerson WHERE sPerson = N'David Cooper (Sample)'");
        int requestedFor = Id(site, "SELECT iPersonId FROM dbo.tPerson WHERE sPerson = @name", ("@name", requestedForName));
        // asked for Samantha, who takes part with David
        site.Scalar("UPDATE dbo.tHdTicket SET RequestedForPersonId = @samantha WHERE iHdTicketId = @id; DELETE dbo.TicketRequestParticipant WHERE TicketId = @id; SELECT 0", ("@samantha", samantha), ("@id", ticket));
        site.Scalar("INSERT dbo.TicketRequestParticipant (TicketId, PersonId) VALUES (@id, @samantha), (@id, @david); SELECT 0", ("@id", ticket), ("@samantha", samantha), ("@david", david));
        // David may ask on others' behalf
        int authorities = Id(site, "INSERT dbo.tRole (sRole, RoleBehaviorId) OUTPUT INSERTED.iRoleId VALUES (N'Request authorities', 24)");
        site.Scalar("INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES (@david, @role); SELECT 0", ("@david", david), ("@role", authorities));
        // The person's cached rights are cleared so that the new role membership counts in the
        // rights check during the post.
        Mimerex.API.Common.PersonRights.ClearUserRightsCache(david);

        var html = await site.RenderAsync<TicketController>(c => c.Edit(ticket));
        // David becomes the requester, asking for the requested-for person
        var form = Fields(html, "/Ticket/Edit", ("Ticket.liHdTicketUserPersonId", david), ("RequestedForEnabled", "true"), ("RequestedForSuggestionHelper", requestedFor));
        Assert.IsType<RedirectToActionResult>(await PostAsync<TicketController, TicketEditModel>(site, form, (c, m) => c.Edit(m)));

        Assert.Equal(david, Id(site, $"SELECT liHdTicketUserPersonId FROM dbo.tHdTicket WHERE iHdTicketId = {ticket}"));
        // STRING_AGG joins the remaining participant ids with commas, so a match with one id means
        // exactly one participant is left.
        Assert.Equal(requestedFor.ToString(), site.Scalar($"SELECT STRING_AGG(PersonId, ',') FROM dbo.TicketRequestParticipant WHERE TicketId = {ticket}"));
    }

    [Fact]
    public async Task TicketTemplate_ChoosesTheSlaSolverAndRequesterByName_AndStoresThem()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int support = Id(site, "SELECT iHdSectionId FROM dbo.tHdSection WHERE sHdSection = N'Technical support'");

        // A new template for the chosen service.
        var html = await site.RenderAsync<TicketTemplateController>(c => c.New(support));
        Picker(html, "iSlaId", "/Sla/SuggestAll");
        Picker(html, "SolverPersonId", $"/Section/SuggestSectionSolvers?ticketId=0&allSolvers=true&sectionId={support}");
        Picker(html, "SolverGroupId", $"/Group/SuggestGroup?person=false&onlySolverGroup=true&isTemplate=true&sectionId={support}");
        // The SLA suggest answer names its fields iSlaId and LocalizedSla, so those keys are
        // passed to Choose.
        int standard = Choose(await site.Controller<SlaController>().SuggestAll(null, Typed("Stand"), CancellationToken.None), "Standard", "iSlaId", "LocalizedSla");
        // Ticket id 0 with allSolvers, matching the address the template's solver picker asks.
        int david = Choose(await site.Controller<SectionController>().SuggestSectionSolversAsync(Typed("David"), 0, support, allSolvers: true), "David Cooper (Sample)");

        // Each picked value is posted with its "Enabled" flag set to "true", alongside the
        // template's name.
        var form = Fields(html, "/TicketTemplate/New", ("Name", "Printer check"), ("iSlaIdEnabled", "true"), ("iSlaId", standard),
            ("SolverPersonIdEnabled", "true"), ("SolverPersonId", david));
        Assert.IsType<RedirectToActionResult>(await PostAsync<TicketTemplateController, TicketTemplateModel>(site, form, (c, m) => c.New(m)));
        int template = Id(site, "SELECT id FROM dbo.TicketTemplate WHERE Name = N'Printer check'");
        Assert.Equal(david, Id(site, $"SELECT SolverId FROM dbo.TicketTemplate WHERE id = {template}"));
        // The SLA is stored as the template's default value for the ticket's SLA column, kept as
        // text.
        Assert.Equal(standard.ToString(), site.Scalar($"SELECT v.DefaultValue FROM dbo.TicketTemplateColumnValue v JOIN dbo.tColumn c ON c.iColumnId = v.ColumnId WHERE c.sColumn = N'liHdTicketSlaId' AND v.TicketTemplateId = {template}"));

        // its schedule's requester, among those with the template's SLA in its service
        html = await site.RenderAsync<TicketTemplateController>(c => c.Schedule(template));
        // The schedule's requester picker is limited to the template's service and SLA.
        Picker(html, "UserId", $"/Person/SuggestApplicantForSection?sectionId={support}&slaId={standard}");
        int samantha = Choose(await site.Controller<PersonController>().SuggestApplicantForSection(Typed("Samantha"), support, null, standard, CancellationToken.None), "Samantha Reed (Sample)");
        // Planning is on, with a custom start at 09:00 two days from today, as local date and time
        // text.
        form = Fields(html, "/TicketTemplate/Schedule", ("Planning", "true"), ("UserId", samantha),
            ("CustomStartDate.HasValue", "true"), ("CustomStartDate.RfcLocalDate", DateTime.Today.AddDays(2).ToString("yyyy-MM-dd")), ("CustomStartDate.RfcLocalTime", "09:00"));
        Assert.IsType<RedirectToActionResult>(await PostAsync<TicketTemplateController, TicketTemlateScheduleModel>(site, form, (c, m) => c.Schedule(m)));
        Assert.Equal(samantha, Id(site, $"SELECT UserId FROM dbo.TicketTemplate WHERE id = {template}"));
    }

    [Fact]
    public async Task TicketsFromMails_ChoosesTheServiceAndOneRequesterByName_AndFilesTheMailForThem()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // A plain-text mail built as raw header and body bytes, whose subject becomes the ticket's
        // name.
        var mail = System.Text.Encoding.ASCII.GetBytes("From: Outside Caller <caller@example.test>\r\nTo: desk@example.test\r\nSubject: Projector is broken\r\n" +
            "Date: Mon, 14 Dec 2026 10:00:00 +0000\r\nContent-Type: text/plain\r\n\r\nThe projector in room 4 does not turn on.\r\n");
        // OUTPUT INSERTED returns the stored message's new id.
        int received = Id(site, "INSERT dbo.ReceivedMessage (EmlMail, Created) OUTPUT INSERTED.id VALUES (@mail, GETUTCDATE())", ("@mail", mail));

        // The action takes the message ids as a string.
        var html = await site.RenderAsync<TicketsController>(c => c.TicketsFromMails(received.ToString()));
        Picker(html, "liHdTicketHdSectionId", "/Section/SuggestSectionForRequesters");
        Picker(html, "SectionRequesterId", "/Person/Suggest");
        int support = Choose(site.Controller<SectionController>().SuggestSectionForRequesters(Typed("Tech")), "Technical support", "iHdSectionId", "LocalizedSection");
        int samantha = Choose(await site.Controller<PersonController>().Suggest(Typed("Samantha"), CancellationToken.None), "Samantha Reed (Sample)");

        // the sender is no one's address: one requester for the mail, whom the action checks
        var form = Fields(html, "/Tickets/TicketsFromMails", ("liHdTicketHdSectionId", support), ("mailSender", "False"), ("SectionRequesterId", samantha));
        // Assert.IsType returns the result cast, so its route values can be read next.
        var addin = Assert.IsType<RedirectToActionResult>(await PostAsync<TicketsController, TicketsFromMailsModel>(site, form, (c, m) => c.TicketsFromMails(m)));
        // back to the add-in with the mail's sender, as OutlookAddin/Index reads it
        Assert.Equal("caller@example.test", addin.RouteValues!["senderEmail"]);

        // The ticket is found by the mail's subject within the chosen service, and its requester
        // must be the one chosen.
        Assert.Equal(samantha, Id(site, "SELECT liHdTicketUserPersonId FROM dbo.tHdTicket WHERE sHdTicket = N'Projector is broken' AND liHdTicketHdSectionId = @support", ("@support", support)));
    }

    [Fact]
    public async Task FormEditorNewField_ChoosesTheUsersGroupByName_AndStoresIt()
    {
        using var site = FreshSiteRecordsTests.Registered();

        // With no existing field given, the form is for a new field.
        var html = await site.RenderAsync<FormEditorController>(c => c.CreateNewFormFieldAsync(null, null, CancellationToken.None));
        Picker(html, "RoleId", "/Group/SuggestGroup?person=false");
        int it = Choose(site.Controller<GroupController>().SuggestGroup(Typed("IT"), false), "IT Department (Sample)");

        // The field's type is User, limited to the chosen group, and its column values are an
        // empty JSON array.
        var form = Fields(html, "/FormEditor/CreateOrUpdateNewFormField", ("sTitle", "Approving manager"), ("TypeName", "User"), ("RoleId", it), ("ColumnValuesString", "[]"));
        // The action's result is not checked; the model state check in PostAsync and the stored
        // row decide the test.
        await PostAsync<FormEditorController, NewFieldEditModel>(site, form, (c, m) => c.CreateOrUpdateNewFormFieldAsync(m, CancellationToken.None));

        Assert.Equal(it, Id(site, "SELECT RoleId FROM dbo.tColumn WHERE sTitle = N'Approving manager'"));
    }
}
