/*
 * Runs a ticket's everyday commands on a registered site with sample data, finding sample tickets
 * by name and reading results straight from the tables. Fields scrapes the chosen form from
 * rendered HTML, and PostAsync installs it as the request form and binds the action's model from
 * it. CommandOf finds a command the ticket page offers, whose route values can then feed the GET
 * action. Each test renders a form, types the user's input over it and posts it. It then checks
 * the redirect, the behaviour id of the ticket's state, or the row the command wrote.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Newtonsoft.Json;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A ticket's everyday commands on a registered site with sample data, each form as its action renders
/// it, posted as a browser posts it (bound by MVC's model binding) to the form's POST action.
/// </summary>
public class TicketCommandsTests
{
    /// <summary>
    /// Sample tickets are looked up by their exact name.
    /// </summary>
    static int TicketId(ViewRendering site, string name) =>
        Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = @name", ("@name", name)));

    /// <summary>
    /// Reads the behaviour id of the ticket's current state through its TicketState row, so tests
    /// compare behaviours rather than state ids.
    /// </summary>
    static int Behaviour(ViewRendering site, int ticketId) => Convert.ToInt32(site.Scalar(
        "SELECT s.TicketStateBehaviorId FROM dbo.tHdTicket t JOIN dbo.TicketState s ON s.id = t.TicketStateId WHERE t.iHdTicketId = @id", ("@id", ticketId)));

    /// <summary>The fields of the form posting to action as a browser posts them (a check box only when
    /// checked), with typed over them.</summary>
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, string Value)[] typed)
    {
        // The form is the first whose action attribute ends with the given path, taken lazily up
        // to its first </form>.
        var form = Regex.Match(html, $"<form[^>]*action=\"[^\"]*{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline).Groups[1].Value;
        var fields = new Dictionary<string, List<string>>();
        // Both names and values are HTML-decoded.
        string Attr(string tag, string name) => WebUtility.HtmlDecode(Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value);
        foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
        {
            string name = Attr(input.Value, "name");
            // Nameless inputs are skipped, and check boxes and radio buttons count only when their
            // tag contains " checked"; other inputs sharing a name keep all their values in order.
            if (name == "" || (Attr(input.Value, "type") is "checkbox" or "radio" && !input.Value.Contains(" checked")))
                continue;
            (fields.TryGetValue(name, out var values) ? values : fields[name] = new()).Add(Attr(input.Value, "value"));
        }
        // Leading CR and LF characters are trimmed from a text area's text, and a later text area
        // with the same name replaces an earlier one.
        foreach (Match area in Regex.Matches(form, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            fields[area.Groups[1].Value] = new() { WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n')) };
        // Select elements are not read, so a select's value reaches the post only when it is
        // typed.
        var result = fields.ToDictionary(f => f.Key, f => new StringValues(f.Value.ToArray()));
        foreach (var (name, value) in typed)
            result[name] = value;
        return result;
    }

    /// <summary>Posts the fields to the action: the request's form, and the action's model bound from it.</summary>
    static async Task<object> PostAsync<TModel>(ViewRendering site, Dictionary<string, StringValues> fields, Func<TicketController, TModel, object> action)
        where TModel : class, new()
    {
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        // The request form keeps every field, custom columns included, for actions that read the
        // form themselves.
        site.HttpContext.Request.Form = new FormCollection(fields);
        var controller = site.Controller<TicketController>();
        // the ticket forms' custom columns (customCols.*) are read from the request's form by their actions
        // (CustomCols.FetchValues)
        var bound = new FormCollection(fields.Where(f => !f.Key.StartsWith("customCols.")).ToDictionary(f => f.Key, f => f.Value));
        var model = new TModel();
        // Values are parsed in CultureInfo.CurrentCulture, the culture that typed dates and times
        // such as 12/22/2026 and 4:30 PM must parse in.
        Assert.True(await controller.TryUpdateModelAsync(model, "", new FormValueProvider(BindingSource.Form, bound, System.Globalization.CultureInfo.CurrentCulture)));
        object result = action(controller, model);
        // Only a Task<ActionResult> is awaited; other results are returned as they are.
        return result is Task<ActionResult> task ? await task : result;
    }

    /// <summary>The ticket's command of the action, as the ticket's page offers it.</summary>
    static Command CommandOf(ViewRendering site, int ticketId, string action, string controller = "Ticket")
    {
        // Flattens rollable commands depth-first, each command before those it holds, so commands
        // nested inside others are found too.
        static IEnumerable<Command> All(IEnumerable<Command> commands) =>
            commands.SelectMany(c => new[] { c }.Concat(c is RollableCommand r ? All(r.Commands) : []));
        // First throws when the page offers no command with that action and controller.
        return All(site.Get<ICommandService>().GetCommandFor(Command.CommandsFor.TicketIndex, TicketDetailsModel.Get(ticketId), false))
            .First(c => c.Action == action && c.Controller == controller);
    }

    [Fact]
    public async Task Resolve_FromItsForm_ResolvesTheTicketAndLandsOnIt()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = TicketId(site, "Sample ticket name3");
        // Only the requester notice is typed; every other field is posted as rendered.
        var form = Fields(await site.RenderAsync<TicketController>(c => c.Resolve(ticketId)), "/Ticket/Resolve", ("RequesterNotice", "Replaced the toner."));

        var landed = (RedirectToActionResult)await PostAsync<TicketResolveModel>(site, form, (c, m) => c.Resolve(m));

        // The tuple checks the redirect's action name and the ticket id in one assertion.
        Assert.Equal(("Index", ticketId), (landed.ActionName, landed.RouteValues["id"]));
        Assert.Equal(3, Behaviour(site, ticketId));
        // The Resolved act must carry the typed notice unchanged.
        Assert.Equal("Replaced the toner.", site.Scalar("SELECT mActNotice FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct = N'Resolved'", ("@id", ticketId)));
    }

    [Fact]
    public async Task RequesterReopen_FromItsForm_MovesTheTicketToTheReopenStateWithTheMessage()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // the administrator's own sample request, resolved
        int ticketId = TicketId(site, "Sample ticket name8");
        // The ticket is resolved through the data layer first, so the requester's reopen form has
        // a resolved ticket to act on.
        tHdTicket.ResolveTicket(tHdTicket.Get(ticketId), site.PersonId, new HtmlTextModel("Done."), null, null, false);
        var form = Fields(await site.RenderAsync<TicketController>(c => c.RequesterReopen(ticketId)), "/Ticket/RequesterReopen", ("Message", "The printer jams again."));

        var landed = (RedirectToActionResult)await PostAsync<TicketUserReopenModel>(site, form, (c, m) => c.RequesterReopen(m));

        Assert.Equal(ticketId, landed.RouteValues["id"]);
        Assert.Equal(4, Behaviour(site, ticketId));
        // Contains lets the notice hold more than the typed message.
        Assert.Contains("The printer jams again.", (string)site.Scalar("SELECT mActNotice FROM dbo.tAct WHERE liActHdTicketId = @id AND sAct = N'Reopened'", ("@id", ticketId)));
    }

    [Fact]
    public async Task Deadline_FromItsForm_IsChangedWithItsAct()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = TicketId(site, "Sample ticket name7");
        // Date and time are typed in month/day and 12-hour form to parse in the current culture
        // during binding.
        var form = Fields(await site.RenderAsync<TicketController>(c => c.Deadline(ticketId)), "/Ticket/Deadline",
            ("Deadline.Date", "12/22/2026"), ("Deadline.Time", "4:30 PM"), ("Message", "The supplier delivers on Tuesday."));

        await PostAsync<TicketDeadlineModel>(site, form, (c, m) => c.Deadline(m));

        // The deadline only has to be set; the act with the typed message must be named Deadline
        // changed.
        Assert.NotNull(site.Scalar("SELECT dHdTicketDeadline FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));
        Assert.Equal("Deadline changed", site.Scalar("SELECT sAct FROM dbo.tAct WHERE liActHdTicketId = @id AND mActNotice LIKE N'%supplier%'", ("@id", ticketId)));
    }

    [Fact]
    public async Task NewLinkedRequest_FromItsCommand_IsLinkedToTheTicket()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = TicketId(site, "Sample ticket name7");
        int sectionId = Convert.ToInt32(site.Scalar("SELECT iHdSectionId FROM dbo.tHdSection WHERE sHdSection = N'Technical support'"));
        // The command's route values are those the ticket page sends; linkedTicketId is used when
        // present, otherwise null.
        var values = new RouteValueDictionary(CommandOf(site, ticketId, "New").RouteVariables);
        int? linked = values.TryGetValue("linkedTicketId", out var v) ? Convert.ToInt32(v) : null;
        // the form as the chosen service reloads it (the command's values kept)
        var html = await site.RenderAsync<TicketController>(c => c.New(linked, null, null, site.PersonId, null, null, sectionId, null, null));
        // The service id is typed again along with the request's name and description.
        var form = Fields(html, "/Ticket/New", ("liHdTicketHdSectionId", sectionId.ToString()), ("sHdTicket", "Second monitor"), ("RequestDescription", "For the new desk."));

        await PostAsync<RecordTicketViewModel>(site, form, (c, m) => c.New(m));

        int newId = TicketId(site, "Second monitor");
        // Exactly one relation must lead from the original ticket to the new one.
        Assert.Equal(1, site.Scalar("SELECT COUNT(*) FROM dbo.TicketRelation WHERE BeginHdTicketId = @id AND EndHdTicketId = @new", ("@id", ticketId), ("@new", newId)));
    }

    [Fact]
    public async Task StateQuestionsDontShowAgain_KeepsTheMove()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = TicketId(site, "Sample ticket name6");
        // The target state is found by its behaviour id rather than by a fixed state id.
        int assigned = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketState WHERE TicketStateBehaviorId = 2"));
        // The anonymous JSON value is serialized and read back as dynamic to reach its Html.
        string asked = (string)JsonConvert.DeserializeObject<dynamic>(JsonConvert.SerializeObject(
            ((JsonResult)site.Controller<TicketController>().ChangeTicketStateWarning(ticketId, assigned, false)).Value)).Html;
        var form = Fields(asked, "/Ticket/ChangeTicketState", ("DontShowWarning", "true"));
        // The check box must be in the warning itself, since the typed value reaches the post
        // whether or not the form has it.
        Assert.Contains("name=\"DontShowWarning\"", asked);

        await PostAsync<ChangeTicketStateModel>(site, form, (c, m) => c.ChangeTicketState(m));

        Assert.Equal(2, Behaviour(site, ticketId));
        // The choice must be stored as the person's profile value 1 under DontShowWarning.
        Assert.Equal(1, site.Scalar("SELECT IntValue FROM dbo.ProfileValue WHERE PersonId = @person AND ValueName = N'DontShowWarning'", ("@person", site.PersonId)));
    }

    [Fact]
    public async Task StateFormCommand_OpensTheFormOfItsTicketAndState()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = TicketId(site, "Sample ticket name6");
        // a state whose move asks its form first (a text block on its form)
        site.Scalar("INSERT dbo.TicketStatusTransitionFormTextBlock (StatusId, TextHtml) SELECT id, N'Tell why.' FROM dbo.TicketState WHERE TicketStateBehaviorId = 2; SELECT 0");
        var values = new RouteValueDictionary(CommandOf(site, ticketId, "ChangeTicketState").RouteVariables);
        // the command's values, bound to the action's parameters by their names
        var action = typeof(TicketController).GetMethods().Single(m => m.Name == nameof(TicketController.ChangeTicketState) && m.GetParameters().Length == 3);
        // Each parameter takes the command's value of the same name, converted to its type, or its
        // default when the command omits it; a missing value for a parameter without a default
        // throws.
        var arguments = action.GetParameters().Select(p => p.HasDefaultValue && !values.ContainsKey(p.Name) ? p.DefaultValue : Convert.ChangeType(values[p.Name], p.ParameterType)).ToArray();

        var html = await site.RenderAsync<TicketController>(c => c.ChangeTicketState((int)arguments[0], (int)arguments[1], (bool)arguments[2]));

        Assert.Contains($"name=\"TicketId\" type=\"hidden\" value=\"{ticketId}\"", html);
        // The hidden StateId must equal the state route value the command carries.
        Assert.Contains($"name=\"StateId\" type=\"hidden\" value=\"{values["state"]}\"", html);
    }

    [Fact]
    public async Task ExpandAll_OnALogPastItsFirstPage_ShowsTheRest()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = TicketId(site, "Sample ticket name5");
        // 21 entries are added, one more than the 20 passed to Index below, each a minute later
        // than the one before.
        for (int i = 1; i <= 21; i++)
            site.Scalar(@"INSERT dbo.tAct (liActKindId, dAct, sAct, mActNotice, liActFromPersonId, liActHdTicketId, sActFrom, bNoCharge, dRecordCreated)
                VALUES (2, DATEADD(minute, @i, GETUTCDATE()), N'Call ' + CAST(@i AS nvarchar(9)), N'Checked the cable.', @person, @id, N'Ada Admin', 0, GETUTCDATE()); SELECT 0",
                ("@i", i), ("@person", site.PersonId), ("@id", ticketId));

        // as _Communication's Expand all posts it: the log from the next page's start, all of it
        var html = await site.RenderAsync<TicketController>(c => c.Index(ticketId, false, Models.Detail.DetailTabMode.Communication, null, 20, true));

        // With everything from entry 20 on asked for, the test expects the page's next-page marker
        // to be -1.
        Assert.Contains("data-page-next=\"-1\"", html);
        // The trailing < keeps Call 10 to Call 19 from satisfying the match for Call 1.
        Assert.Contains("Call 1<", html);
        // The ticket's own name must still be on the page rendered for the expanded log.
        Assert.Contains("Sample ticket name5", html);
    }
}
