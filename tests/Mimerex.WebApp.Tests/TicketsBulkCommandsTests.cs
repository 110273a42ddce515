/*
 * Tests the tickets list's bulk commands end to end on a registered site that has sample tickets.
 * Each test renders a command's form through ViewRendering and scrapes the fields a browser would
 * submit with Fields. It then overrides the fields a person would type, binds them to the action's
 * model with BindAsync, calls the POST action and checks the database with SQL. A record chosen by
 * name gets its id from the suggestion action that the form's field points at. Refusal tests
 * render the POST action's result after OnThisRequest rebuilds the view data over the current
 * model state, so the errors show in the HTML.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Xunit;
using ActKind = Mimerex.API.Common.Model.Database.tActKind.ActKind;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The tickets list's commands for the selected sample tickets (TicketsController), each form as its action
/// renders it, posted as a browser posts it (bound by MVC's model binding) to the form's action; a record the
/// form chooses by name is asked of the suggestion action its field names.
/// </summary>
public class TicketsBulkCommandsTests
{
    /// <summary>
    /// Looks a sample ticket up by its seeded name, e.g. sample 3 is the ticket named "Sample
    /// ticket name3".
    /// </summary>
    static int Ticket(ViewRendering site, int sample) =>
        Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = @name", ("@name", $"Sample ticket name{sample}")));

    /// <summary>
    /// Comma-separated ticket ids in the order given, as the list's selection posts them; tests
    /// also split this string per ticket and embed it in SQL IN (...) clauses.
    /// </summary>
    static string Ids(ViewRendering site, params int[] samples) => string.Join(",", samples.Select(s => Ticket(site, s)));

    /// <summary>
    /// The query a suggestion field sends while the person types text.
    /// </summary>
    static SuggestQueryModel Typed(string text) => new() { Query = text, Type = "suggestion" };

    /// <summary>The fields of the form posting to action as a browser posts them (a check box only when
    /// checked, a select's chosen option), with typed over them.</summary>
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, string Value)[] typed)
    {
        // The form is found by its exact action attribute; the lazy (.*?) stops at the first
        // </form>, and Singleline lets it span lines. If no form matches, the group is empty and
        // only the typed fields are returned.
        var form = Regex.Match(html, $"<form[^>]*action=\"{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline).Groups[1].Value;
        // Lists keep every value of a repeated name in document order, as a browser posts them.
        var fields = new Dictionary<string, List<string>>();
        // The leading \s keeps e.g. data-name="..." from matching name; a missing attribute gives
        // an empty string, and entities such as &amp; are decoded.
        string Attr(string tag, string name) => WebUtility.HtmlDecode(Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value);
        // Appends to the name's list, creating the list on first use.
        void Add(string name, string value) => (fields.TryGetValue(name, out var values) ? values : fields[name] = new()).Add(value);
        // Inputs without a name are skipped, and a check box or radio counts only when its tag
        // contains " checked".
        foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
            if (Attr(input.Value, "name") is { Length: > 0 } name && !(Attr(input.Value, "type") is "checkbox" or "radio" && !input.Value.Contains(" checked")))
                Add(name, Attr(input.Value, "value"));
        // For each single select, the option posted is the first whose tag contains "selected",
        // else the first option; a select with no options adds nothing.
        foreach (Match select in Regex.Matches(form, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(select.Groups[2].Value, "<option[^>]*>");
            var chosen = options.FirstOrDefault(o => o.Value.Contains("selected")) ?? options.FirstOrDefault();
            if (chosen != null) Add(select.Groups[1].Value, Attr(chosen.Value, "value"));
        }
        // A textarea replaces any earlier value under its name; leading CR/LF are trimmed, since
        // the HTML parser ignores a newline right after the opening tag.
        foreach (Match area in Regex.Matches(form, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            fields[area.Groups[1].Value] = new() { WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n')) };
        // MVC's form collection takes StringValues, so each list becomes one multi-valued entry.
        var result = fields.ToDictionary(f => f.Key, f => new StringValues(f.Value.ToArray()));
        // A typed value replaces every scraped value of that name and may add a name the form
        // lacks, e.g. "Deadline.HasValue" = "true".
        foreach (var (name, value) in typed)
            result[name] = value;
        return result;
    }

    /// <summary>The action's model bound from the fields, which are also the request's form.</summary>
    static async Task<TModel> BindAsync<TModel>(ViewRendering site, Dictionary<string, StringValues> fields) where TModel : class, new()
    {
        // The request becomes a urlencoded POST whose form holds every field, so code reading
        // Request.Form directly sees the customCols.* values too.
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(fields);
        // the custom columns (customCols.*) are read from the request's form by the action
        var bound = new FormCollection(fields.Where(f => !f.Key.StartsWith("customCols.")).ToDictionary(f => f.Key, f => f.Value));
        var model = new TModel();
        // An empty prefix binds top-level names such as "Subject" or "Deadline.Date" onto the
        // model, parsed with the current culture. TryUpdateModelAsync returns whether the model
        // state is valid, so the refusals checked later come from the actions, not from binding.
        Assert.True(await site.Controller<TicketsController>().TryUpdateModelAsync(model, "", new FormValueProvider(BindingSource.Form, bound, System.Globalization.CultureInfo.CurrentCulture)));
        return model;
    }

    /// <summary>
    /// Binds, then calls the action on a controller freshly routed by Controller&lt;T&gt;; callers
    /// use the result only when they check for a redirect.
    /// </summary>
    static async Task<object> PostAsync<TModel>(ViewRendering site, Dictionary<string, StringValues> fields, Func<TicketsController, TModel, object> action) where TModel : class, new()
    {
        var model = await BindAsync<TModel>(site, fields);
        return action(site.Controller<TicketsController>(), model);
    }

    /// <summary>The model, the controller's view data made on this request's model state (the site's controller
    /// is one per scope, and keeps the view data of the form rendered before, as a new request's controller would not).</summary>
    static T OnThisRequest<T>(Controller controller, T model)
    {
        // Runs as an argument inside RenderAsync's lambda, after RenderAsync has set the
        // controller's context, so the errors shown are those the action adds during this render.
        controller.ViewData = new ViewDataDictionary(controller.HttpContext.RequestServices.GetRequiredService<IModelMetadataProvider>(), controller.ModelState);
        return model;
    }

    [Fact]
    public async Task BulkNote_IsStoredOnEachTicketWithItsKind()
    {
        // The tests rely on this site's seeded tickets named "Sample ticket nameN" and their
        // entries.
        using var site = FreshSiteRecordsTests.Registered();
        string ids = Ids(site, 1, 3);
        // the form the list's Note command opens (class act-action, for the act kind chooser)
        var html = await site.RenderAsync<TicketsController>(c => c.Act(ids, ActKind.Note));
        Assert.Contains("class=\"act-action\"", html);

        // Only Subject and Text are typed; the tickets and the act kind come from the rendered
        // form's own fields.
        await PostAsync<TicketsNewActModel>(site, Fields(html, "/Tickets/Act", ("Subject", "Bulk"), ("Text", "Called both requesters.")), (c, m) => c.Act(m));

        // One entry per ticket in ids order, each read back by the subject "Bulk"; both must carry
        // kind id 8.
        Assert.Equal(new[] { 8, 8 }, ids.Split(',').Select(id => Convert.ToInt32(site.Scalar("SELECT liActKindId FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct = N'Bulk'", ("@id", id)))));
    }

    [Fact]
    public async Task BulkMessage_ToARecipient_IsStoredOnEachTicket()
    {
        using var site = FreshSiteRecordsTests.Registered();
        string ids = Ids(site, 1, 3);
        var html = await site.RenderAsync<TicketsController>(c => c.Act(ids, ActKind.Email));

        // The recipient is given in "Name <address>" form.
        await PostAsync<TicketsNewActModel>(site, Fields(html, "/Tickets/Act", ("RecipientsTo", "Peter Jenkins <peter.jenkins@contoso.com>"), ("Subject", "Printer fleet"), ("Text", "Printer fleet update tonight.")), (c, m) => c.Act(m));

        // Two rows means one message per ticket; the LIKE prefixes accept stored subject and
        // recipient text that continues after the typed part.
        Assert.Equal(2, site.Scalar($"SELECT COUNT(*) FROM dbo.tAct WHERE liActHdTicketId IN ({ids}) AND liActKindId = 1 AND sAct LIKE N'Printer fleet%' AND sActTo LIKE N'Peter Jenkins%'"));
    }

    [Fact]
    public async Task BulkNoteWithoutSubject_AndMessageWithoutRecipient_AreRefusedWithTheActionsMessageOnTheForm()
    {
        using var site = FreshSiteRecordsTests.Registered();
        string ids = Ids(site, 1, 3);
        // The forms are posted untouched, so the note has no subject and the message has no
        // recipient; binding still succeeds.
        var note = await BindAsync<TicketsNewActModel>(site, Fields(await site.RenderAsync<TicketsController>(c => c.Act(ids, ActKind.Note)), "/Tickets/Act"));
        var message = await BindAsync<TicketsNewActModel>(site, Fields(await site.RenderAsync<TicketsController>(c => c.Act(ids, ActKind.Email)), "/Tickets/Act"));

        // The POST action is rendered rather than called, so its refused view comes back as HTML.
        var refusedNote = await site.RenderAsync<TicketsController>(c => c.Act(OnThisRequest(c, note)));
        var refusedMessage = await site.RenderAsync<TicketsController>(c => c.Act(OnThisRequest(c, message)));

        // Decoding first lets the localized messages match even when the view encodes their
        // characters; Regex.Escape keeps their punctuation literal.
        Assert.Matches($"data-valmsg-for=\"Subject\"[^>]*>{Regex.Escape(Localization.FillInThisField)}<", WebUtility.HtmlDecode(refusedNote));
        Assert.Matches($"validation-summary-errors[^>]*>\\s*<ul>\\s*<li>{Regex.Escape(Localization.EnterValidEmailOrListWithNames)}<", WebUtility.HtmlDecode(refusedMessage));
        // Neither refused command stored an entry of either kind on either ticket.
        Assert.Equal(0, site.Scalar($"SELECT COUNT(*) FROM dbo.tAct WHERE liActHdTicketId IN ({ids}) AND liActKindId IN (1, 8)"));
    }

    [Fact]
    public async Task BulkDeadline_IsSetOnEachTicket()
    {
        using var site = FreshSiteRecordsTests.Registered();
        string ids = Ids(site, 1, 3);
        var html = await site.RenderAsync<TicketsController>(c => c.Deadline(ids));
        // the deadline's check box, ticked
        Assert.Matches("<input(?=[^>]*name=\"Deadline.HasValue\")(?=[^>]*type=\"checkbox\")", html);

        // The date and time are typed as text and bound with the current culture, so "12/22/2026"
        // needs a month-first format.
        await PostAsync<TicketsDeadlineModel>(site, Fields(html, "/Tickets/Deadline",
            ("Deadline.HasValue", "true"), ("Deadline.Date", "12/22/2026"), ("Deadline.Time", "9:00 AM"), ("Message", "New date agreed.")), (c, m) => c.Deadline(m));

        var deadlines = ids.Split(',').Select(id => site.Scalar("SELECT dHdTicketDeadline FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", id))).ToList();
        // Only the date part is compared; the stored time is not checked.
        Assert.All(deadlines, d => Assert.Equal(new DateTime(2026, 12, 22), Assert.IsType<DateTime>(d).Date));
    }

    [Fact]
    public async Task BulkEdit_ChangesEachTicketsPriority_AndTheRelatedAccountChosenByName()
    {
        using var site = FreshSiteRecordsTests.Registered();
        string ids = Ids(site, 1, 3);
        var html = await site.RenderAsync<TicketsController>(c => c.Edit(ids));
        // no field the browser requires and the person can't see (the internal target's time was one)
        Assert.DoesNotMatch("<input[^>]*\\srequired[=\\s>]", Regex.Match(html, "<form.*</form>", RegexOptions.Singleline).Value);
        Assert.Matches("<input(?=[^>]*data-suggest-url=\"/Account/Suggest\")(?=[^>]*name=\"RelatedAccountId\")", html);
        // The "Very high" option's id is read from the rendered form instead of being hard-coded.
        string veryHigh = Regex.Match(html, "<option value=\"(\\d+)\">Very high</option>").Groups[1].Value;
        // The first account the account suggestion offers for "Contoso", as the field's
        // data-suggest-url would fetch it.
        var contoso = ((List<SuggestAccountModel>)((JsonResult)site.Controller<AccountController>().Suggest(Typed("Contoso"))).Value!).First();

        // Each changed field is posted together with its own "...Enabled" flag set to true.
        var saved = await PostAsync<TicketsEditModel>(site, Fields(html, "/Tickets/Edit", ("sPriorityEnabled", "true"), ("sPriority", veryHigh),
            ("RelatedAccountIdEnabled", "true"), ("RelatedAccountId", contoso.Id.ToString())), (c, m) => c.Edit(m));

        // A saved bulk edit answers with a redirect, not a view.
        Assert.IsType<RedirectToActionResult>(saved);
        Assert.Equal(2, site.Scalar($"SELECT COUNT(*) FROM dbo.tHdTicket WHERE iHdTicketId IN ({ids}) AND Priority = @priority AND RelatedAccountId = @account",
            ("@priority", int.Parse(veryHigh)), ("@account", contoso.Id)));
    }

    [Fact]
    public async Task BulkEdit_AnUnregisteredRequesterRequestingForAnother_IsRefusedOnTheForm()
    {
        using var site = FreshSiteRecordsTests.Registered();
        string ids = Ids(site, 1, 3);
        var html = await site.RenderAsync<TicketsController>(c => c.Edit(ids));
        // The requester is cleared and marked unregistered with a typed name, while "requested
        // for" is set to the signed-in person.
        var form = await BindAsync<TicketsEditModel>(site, Fields(html, "/Tickets/Edit", ("liHdTicketUserPersonIdEnabled", "true"), ("liHdTicketUserPersonId", ""),
            ("UnregisteredUser", "true"), ("sHdTicketUser", "Jana Nova"), ("RequestedForEnabled", "true"), ("RequestedForSuggestionHelper", site.PersonId.ToString())));

        var refused = await site.RenderAsync<TicketsController>(c => c.Edit(OnThisRequest(c, form)));

        Assert.Contains(Localization.RequesterIsNotTicketRequestAuthority, WebUtility.HtmlDecode(refused));
        // Nothing of the refused edit reached either ticket.
        Assert.Equal(0, site.Scalar($"SELECT COUNT(*) FROM dbo.tHdTicket WHERE iHdTicketId IN ({ids}) AND sHdTicketUser = N'Jana Nova'"));
    }

    [Fact]
    public async Task BulkMoveToService_MovesEachToTheServiceAndSolverChosenByName()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // Samples 4 and 5 are moved.
        string ids = Ids(site, 4, 5);
        var html = await site.RenderAsync<TicketsController>(c => c.MoveToService(ids));
        Assert.Contains("data-suggest-url=\"/Section/SuggestSectionForRequesters?isForMove=True\"", html);
        // The solver suggestion URL carries the selected ticket ids and sectionId=0 in the
        // rendered form; & appears as &amp; in HTML.
        Assert.Contains($"data-suggest-url=\"/Section/SuggestSectionSolversForTickets?ticketIds={ids}&amp;sectionId=0\"", html);
        // Single fails the test unless exactly one service offered for a move matches "Coffee".
        var service = ((List<Models.Database.SuggestSectionModel>)((JsonResult)site.Controller<SectionController>().SuggestSectionForRequesters(Typed("Coffee"), isForMove: true)).Value!).Single();
        // Solvers are asked for the chosen service and these tickets, as the form's solver field
        // would ask once a service is picked.
        var solvers = (JsonResult)await site.Controller<SectionController>().SuggestSectionSolversForTicketsAsync(Typed("Peter"), service.iHdSectionId, ids);
        int peter = ((IEnumerable<ViewModels.SD.Ticket.SuggestPersonViewModel>)solvers.Value!).Single().Id;

        // "Solver" = "newSolver" selects the new-solver choice, whose person is NewSolverId.
        await PostAsync<TicketsMoveToService>(site, Fields(html, "/Tickets/MoveToService",
            ("liHdSectionId", service.iHdSectionId.ToString()), ("Solver", "newSolver"), ("NewSolverId", peter.ToString())), (c, m) => c.MoveToService(m));

        Assert.Equal(2, site.Scalar($"SELECT COUNT(*) FROM dbo.tHdTicket WHERE iHdTicketId IN ({ids}) AND liHdTicketHdSectionId = @service AND liHdTicketSolverPersonId = @peter",
            ("@service", service.iHdSectionId), ("@peter", peter)));
    }

    [Fact]
    public async Task Merge_TwoSelectedTickets_AndFromOneTicketAnotherChosenByName()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // EntryOf reads back an entry that carries the sample ticket's name, to see which ticket
        // holds it after a merge.
        int five = Ticket(site, 5), six = Ticket(site, 6), three = Ticket(site, 3);
        // the ticket a sample ticket's first entry is on
        int EntryOf(int sample) => Convert.ToInt32(site.Scalar("SELECT liActHdTicketId FROM dbo.tAct WHERE sAct = @name", ("@name", $"Sample ticket name{sample}")));

        // the list's two tickets: the other merged into the lowest
        var listed = await site.RenderAsync<TicketsController>(c => c.Merge($"{five},{six}"));
        // The two-ticket form is posted as rendered.
        await PostAsync<TicketsMergeModel>(site, Fields(listed, "/Tickets/Merge"), (c, m) => c.Merge(m));
        // one ticket's: the ticket to merge into it chosen by name
        var single = await site.RenderAsync<TicketsController>(c => c.Merge(three.ToString()));
        Assert.Contains($"data-suggest-url=\"/Ticket/SuggestTicketForMerge?sourceTicketIDs={three}\"", single);
        // The search text "Sample ticket name8" must find exactly one ticket to merge into ticket
        // three.
        var found = (List<BaseTileModel>)((JsonResult)await site.Controller<TicketController>().SuggestTicketForMerge(Typed("Sample ticket name8"), CancellationToken.None, three.ToString())).Value!;
        // The found ticket's id is posted as the source of the merge.
        await PostAsync<TicketsMergeModel>(site, Fields(single, "/Tickets/Merge", ("SourceTicketIds", found.Single().Id.ToString())), (c, m) => c.Merge(m));

        // Sample 6's entry now sits on ticket five and sample 8's on ticket three, so each merge
        // moved the source ticket's entries.
        Assert.Equal((five, three), (EntryOf(6), EntryOf(8)));
    }
}
