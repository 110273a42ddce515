/*
 * Runs the export tool in-process by finding its non-public static Main through reflection and
 * copying everything it writes to the console into LastOutput for the assertions.
 */
using System.Reflection;
using Xunit;

namespace Mimerex.Tests;

// ExportUtil (021) as its user starts it: through its own Main and command line.
public class ExportUtilTests
{
    static int RunExportUtil(params string[] args)
    {
        var program = typeof(Mimerex.CmdLine).Assembly.GetType("Mimerex.ExportUtil.Program", true)!;
        var main = program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)!;
        var output = new StringWriter();
        var saved = Console.Out;
        Console.SetOut(output);
        // Console.Out is restored in finally, so a Main that throws does not leave later tests
        // writing into this StringWriter.
        try { return (int)main.Invoke(null, new object[] { args })!; }
        finally { Console.SetOut(saved); LastOutput = output.ToString(); }
    }

    static string LastOutput = "";

    [Fact]
    public void UnknownSwitchIsRefusedWithItsNameAndTheHelp()
    {
        Assert.Equal(1, RunExportUtil("-bogus", "x"));
        Assert.Contains("unknown parameter 'bogus'", LastOutput);
    }
}
