/*
 * Pins down how Command's static parsers read untyped context values as flags and as ids, and
 * checks that a list of commands survives a JSON round trip. The round trip uses Json.NET with
 * type names on both sides and must keep each command's target and icon details.
 */
using Mimerex.WebApp.Models.Commands;
using Newtonsoft.Json;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The command groups get their context values untyped (from views, JSON or route values) and read
/// them through Command's parsers.
/// </summary>
public class CommandsTests
{
    [Fact]
    public void GroupParameter_ReadAsFlag_OnlyBoolTextOrAPositiveNumberIsTrue()
    {
        // Traced cases: "True" and true are bool text, "2" is a positive number, "0" and -1 are
        // not positive, "yes" is neither bool text nor a number, and null is false.
        Assert.True(Command.GetBoolFromObject("True"));
        Assert.True(Command.GetBoolFromObject(true));
        Assert.True(Command.GetBoolFromObject("2"));
        Assert.False(Command.GetBoolFromObject("0"));
        Assert.False(Command.GetBoolFromObject(-1));
        Assert.False(Command.GetBoolFromObject("yes"));
        Assert.False(Command.GetBoolFromObject(null));
    }

    [Fact]
    public void GroupParameter_ReadAsId_BoolTextCountsAsOneAndAnythingElseAsZero()
    {
        // Numeric text parses as itself and boolean true gives 1, while "False", text that does
        // not parse, and null all give 0.
        Assert.Equal(42, Command.GetIntFromObject("42"));
        Assert.Equal(1, Command.GetIntFromObject(true));
        Assert.Equal(0, Command.GetIntFromObject("False"));
        Assert.Equal(0, Command.GetIntFromObject("abc"));
        Assert.Equal(0, Command.GetIntFromObject(null));
    }

    [Fact]
    public void CommandBar_ReadBackFromItsJson_KeepsTargetsAndIcons()
    {
        // the form the detail-commands actions read a page's command bar back in
        var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };
        // The first command opens in a new window, which must read back as Target "_blank". Its
        // icon is given only by Fabric name, while the second icon is given by URL and class.
        var commands = new List<Command>
        {
            new Command("Edit", "Edit", "Sla", new { slaId = 5 }, new CommandIcon("edit_20_regular"), openInNewWindow: true, openInPopup: true),
            new Command("Logo", "Index", "Home", null, new CommandIcon("/img/logo.png", null, "big"))
        };

        // TypeNameHandling.Objects writes each object's type name into the JSON, and reading it
        // with the same settings rebuilds the same types.
        var read = JsonConvert.DeserializeObject<List<Command>>(JsonConvert.SerializeObject(commands, settings), settings);

        Assert.Equal(("Sla", "Edit", "_blank", true), (read[0].Controller, read[0].Action, read[0].Target, read[0].OpenInPopup));
        Assert.Equal((null, "edit_20_regular"), (read[0].Icon.IconUrl, read[0].Icon.FabricIconName));
        Assert.Equal(("/img/logo.png", null, "big"), (read[1].Icon.IconUrl, read[1].Icon.FabricIconName, read[1].Icon.IconClass));
    }
}
