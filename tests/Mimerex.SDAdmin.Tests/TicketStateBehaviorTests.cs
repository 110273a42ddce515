/*
 * Reads the TicketStateBehavior rows out of the database seed script and checks that the behaviour
 * ids the code uses match them, name by name. Rows locates the script by walking up from the
 * test's output folder, so the test needs the repository layout around it.
 */
using System.Text.RegularExpressions;
using Mimerex.API.Common.Model.Database;
using Xunit;

namespace Mimerex.SDAdmin.Tests;

/// <summary>
/// The state behaviours the code names (TicketStateBehavior.BehaviorId and its int constants) are the
/// rows of dbo.TicketStateBehavior that Database/099_data.sql inserts.
/// </summary>
public class TicketStateBehaviorTests
{
    static Dictionary<string, int> Rows()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Database", "099_data.sql"))) dir = dir.Parent;
        var sql = File.ReadAllText(Path.Combine(dir!.FullName, "Database", "099_data.sql"));
        // The lazy match with Singleline takes the first INSERT into that table, even over several
        // lines, up to its first semicolon.
        var insert = Regex.Match(sql, @"INSERT dbo\.TicketStateBehavior \(id, TicketStateBehavior\) VALUES\s*(.*?);", RegexOptions.Singleline).Groups[1].Value;
        // Each tuple of the form (n, N'Name') maps Name to n; names must be word characters only,
        // and a repeated name makes ToDictionary throw.
        return Regex.Matches(insert, @"\((\d+), N'(\w+)'\)").ToDictionary(m => m.Groups[2].Value, m => int.Parse(m.Groups[1].Value));
    }

    [Fact]
    public void BehaviourIds_AreTheDatabaseRows()
    {
        var rows = Rows();
        Assert.Equal(rows["New"], (int)TicketStateBehavior.BehaviorId.Create);
        // Assigning and Resolved are int constants, while the other behaviours are BehaviorId enum
        // values and need a cast.
        Assert.Equal(rows["SolverAssigned"], TicketStateBehavior.Assigning);
        Assert.Equal(rows["Resolved"], TicketStateBehavior.Resolved);
        Assert.Equal(rows["Open"], (int)TicketStateBehavior.BehaviorId.Reopen);
        Assert.Equal(rows["Removed"], (int)TicketStateBehavior.BehaviorId.Remove);
        Assert.Equal(rows["Recovered"], (int)TicketStateBehavior.BehaviorId.RestoreRemoved);
        Assert.Equal(rows["Expired"], (int)TicketStateBehavior.BehaviorId.Expired);
    }
}
