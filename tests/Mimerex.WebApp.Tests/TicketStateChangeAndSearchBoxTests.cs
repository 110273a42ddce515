/*
 * The first test finds the state command among the ticket bar's commands and calls its action by
 * reflection with the command's own route values. It calls once with the warning shown and once
 * with it skipped, and checks the stored state after each call. The second test calls the
 * requester search for a sample ticket's name and checks the order of the rows it returns. Both
 * run on a registered site whose sample tickets are found by name.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Newtonsoft.Json;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A ticket's move to a state from its bar (ChangeStateControl posts the command's address to
/// Ticket/ChangeTicketStateWarning) and the rows that the layout's search box lists for a requester
/// (RequesterSearch/SuggestSearchItems), on a registered site with sample data.
/// </summary>
public class TicketStateChangeAndSearchBoxTests
{
    /// <summary>
    /// This flattens the commands depth first. Each command comes before the commands nested in it
    /// when it is a RollableCommand, at any depth. A group G holding A and B yields G, A, B, so
    /// First below also finds commands inside menus.
    /// </summary>
    static IEnumerable<Command> All(IEnumerable<Command> commands) =>
        commands.SelectMany(c => new[] { c }.Concat(c is RollableCommand r ? All(r.Commands) : []));

    [Fact]
    public void BarsStateCommand_AsksFirstThenMovesTheTicket()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name6'"));
        int State() => Convert.ToInt32(site.Scalar("SELECT TicketStateId FROM dbo.tHdTicket WHERE iHdTicketId = @id", ("@id", ticketId)));
        int before = State();
        // First throws when the ticket's bar has no command posting to ChangeTicketStateWarning.
        var command = All(site.Get<ICommandService>().GetCommandFor(Command.CommandsFor.TicketIndex, TicketDetailsModel.Get(ticketId), false))
            .First(c => c.Action == "ChangeTicketStateWarning");
        // the values of the command's address, bound to the action's parameters by their names
        var values = new RouteValueDictionary(command.RouteVariables);
        // GetMethod by name alone finds the action only while it has a single overload.
        var action = typeof(TicketController).GetMethod(nameof(TicketController.ChangeTicketStateWarning));
        object Post(bool dontShowWarning)
        {
            // The flag is written into the same dictionary each time, so both calls send identical
            // route values except this one.
            values["dontShowWarningStatus"] = dontShowWarning;
            // Each parameter takes the route value of the same name, converted to its type. A
            // value-type parameter with no matching route value gets null, and ChangeType throws
            // on it.
            var arguments = action.GetParameters().Select(p => Convert.ChangeType(values[p.Name], p.ParameterType)).ToArray();
            return ((JsonResult)action.Invoke(site.Controller<TicketController>(), arguments)).Value;
        }

        // With the warning shown, the action returns a confirmation form posting to
        // ChangeTicketState. The backslashes are there because the form's quotes are escaped
        // inside the serialized JSON string.
        string asked = JsonConvert.SerializeObject(Post(false));
        Assert.Contains("action=\\\"/Ticket/ChangeTicketState\\\"", asked);
        // Only asking must leave the stored state unchanged.
        Assert.Equal(before, State());

        // With the warning skipped, the action answers 1 and moves the ticket straight to the
        // state id carried in the command's "state" route value.
        Assert.Equal(1, Post(true));
        Assert.Equal(Convert.ToInt32(values["state"]), State());
        Assert.NotEqual(before, State());
    }

    [Fact]
    public async Task SearchBoxForARequester_ListsTheirTicketUnderItsGroup()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name4'"));

        var result = await site.Controller<RequesterSearchController>().SuggestSearchItems(new SuggestQueryModel { Type = "suggestion", Query = "name4" }, CancellationToken.None);
        var rows = ((IEnumerable<BaseTileModel>)result.Value).ToList();

        // Single requires exactly one group header that selects the ticket tab. The found ticket
        // is expected in the row right after that header.
        var group = rows.OfType<SearchGroupNameModel>().Single(r => r.Command == "selectTab('ticket')");
        var ticket = rows[rows.IndexOf(group) + 1];
        Assert.Equal(("Sample ticket name4", $"/Ticket?id={ticketId}"), (ticket.Name, ticket.Url));
        // Even with a match, the list must end with a row of the NoResults type.
        Assert.Equal(SuggestionRowType.NoResults, rows[^1].RowType);
    }
}
