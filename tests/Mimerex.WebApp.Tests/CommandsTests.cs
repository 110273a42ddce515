using Mimerex.WebApp.Models.Commands;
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
        Assert.Equal(42, Command.GetIntFromObject("42"));
        Assert.Equal(1, Command.GetIntFromObject(true));
        Assert.Equal(0, Command.GetIntFromObject("False"));
        Assert.Equal(0, Command.GetIntFromObject("abc"));
        Assert.Equal(0, Command.GetIntFromObject(null));
    }
}
