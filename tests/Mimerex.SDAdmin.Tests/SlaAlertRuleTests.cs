/*
 * Points the context's database provider at a test database made for this class instance, seeds
 * one SLA row with raw SQL, then calls tSlaAlertRule.CreateOrUpdate twice and reads the stored
 * rule and receiver rows back with direct queries. The first save adds receivers, the duplicate
 * check is probed between the saves, and the second save changes the rule and drops receivers, so
 * the steps depend on their order.
 */
using Microsoft.Data.SqlClient;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Tests.Shared;
using Mimerex.WebApp.Models.Database;
using Xunit;

namespace Mimerex.SDAdmin.Tests;

/// <summary>
/// The SLA alert-rule editor's save on a fresh database: the rule and its receivers are stored, a second
/// rule on the same condition is refused, and a later save takes off the receivers removed in the editor.
/// </summary>
public class SlaAlertRuleTests
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test here gets a database of its
    /// own.
    /// </summary>
    readonly string connectionString = TestSqlServer.NewDatabase("slaalert");

    /// <summary>
    /// Opens a new connection for every query and returns the first column of the first row as an
    /// int; SCOPE_IDENTITY() comes back as a decimal, which Convert.ToInt32 accepts.
    /// </summary>
    int Scalar(string sql)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    [Fact]
    public void SavingARule_StoresItsReceivers_RefusesATwin_AndTakesOffRemovedReceivers()
    {
        // Must be set before CreateOrUpdate, since the model's calls reach the database only
        // through this provider.
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => connectionString);
        int slaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        var rule = new tSlaAlertRule { liSlaId = slaId, fDeadlineExpireHours = 2, TicketAlertSeverityId = 3, SendByEmail = true };

        // Judging by the checks below, the last two lists are the person ids and role ids to add:
        // persons 5 and 6 and role 9.
        tSlaAlertRule.CreateOrUpdate(rule, "", "", "5,6", "9");

        Assert.True(rule.id > 0);
        Assert.Equal(2, Scalar($"SELECT COUNT(*) FROM dbo.SlaAlertRuleReceiver WHERE SlaAlertRuleId = {rule.id} AND PersonId IN (5, 6)"));
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.SlaAlertRuleReceiver WHERE SlaAlertRuleId = {rule.id} AND RoleId = 9"));
        // Same SLA and same 2 hours with another severity still counts as a twin, so severity
        // alone does not tell two rules apart.
        Assert.False(tSlaAlertRule.RuleIsNotAlreadyInDatabase(new tSlaAlertRule { liSlaId = slaId, fDeadlineExpireHours = 2, TicketAlertSeverityId = 1 }));
        Assert.True(tSlaAlertRule.RuleIsNotAlreadyInDatabase(new tSlaAlertRule { liSlaId = slaId, fDeadlineExpireHours = 4, TicketAlertSeverityId = 3 }));
        // The saved rule is not counted as its own twin, which lets an existing rule be saved
        // again.
        Assert.True(tSlaAlertRule.RuleIsNotAlreadyInDatabase(rule));

        rule.fDeadlineExpireHours = 4;
        // Here "5" and "9" fill the first two lists; afterwards person 5 and role 9 are gone and
        // only person 6 is left.
        tSlaAlertRule.CreateOrUpdate(rule, "5", "9", "", "");

        // Cast to int so the stored hours compare as the int 4 that Scalar returns.
        Assert.Equal(4, Scalar($"SELECT CAST(fDeadlineExpireHours AS int) FROM dbo.tSlaAlertRule WHERE id = {rule.id}"));
        Assert.Equal(6, Scalar($"SELECT PersonId FROM dbo.SlaAlertRuleReceiver WHERE SlaAlertRuleId = {rule.id}"));
        Assert.Equal(1, Scalar($"SELECT COUNT(*) FROM dbo.SlaAlertRuleReceiver WHERE SlaAlertRuleId = {rule.id}"));
    }
}
