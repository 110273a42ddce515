using Microsoft.Data.SqlClient;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context;
using Mimerex.Context.Provider;
using Mimerex.Tests.Shared;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Xunit;

namespace Mimerex.Admin.Tests;

/// <summary>A fresh database made from Database/ on the tests' SQL Server (tests/Shared/TestSqlServer.cs).</summary>
public sealed class SqlServerFixture
{
    public string ConnectionString { get; } = TestSqlServer.NewDatabase("admin");

    public void Execute(string sql)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }
}

/// <summary>
/// The web app's look-ups behind the menus and the attendance month report, on the table classes
/// 008 holds, as the site's models call them.
/// </summary>
public class AdminSettingsTests : IClassFixture<SqlServerFixture>
{
    private readonly SqlServerFixture server;

    public AdminSettingsTests(SqlServerFixture server)
    {
        this.server = server;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => server.ConnectionString);
    }

    [Fact]
    public void MenuHideSettings_OnlySwitchedOnItemsOfTheGroupAreHidden()
    {
        server.Execute(@"INSERT tProperty (sProperty, bPropertyValue) VALUES
            ('WebApp.MainMenuHide.News', 1), ('WebApp.MainMenuHide.Tickets', 0), ('WebApp.UserMenuHide.Settings', 1)");

        Assert.Equal(["WebApp.MainMenuHide.News"], tProperty.Properties.WebApp_MainMenuHide.ListOfTrueValues);
        Assert.Equal(["WebApp.UserMenuHide.Settings"], tProperty.Properties.WebApp_UserMenuHide.ListOfTrueValues);
    }

    [Fact]
    public void MonthReport_ReadsThePersonsDaysOffAndIntervalsOfThatMonth()
    {
        server.Execute(@"INSERT tTimeOff (liPersonId, liTimeOffKindId, dTimeOff, bHalf) VALUES
            (5, 1, '2026-03-10', 0), (5, 1, '2026-04-01', 0), (6, 1, '2026-03-11', 1)");
        // The report's local days reach into the neighbouring months' UTC evenings and mornings.
        server.Execute(@"INSERT tWorkTime (liPersonId, dStart, dStop) VALUES
            (5, '2026-02-28 23:00', '2026-03-01 03:00'), (5, '2026-03-15 08:00', NULL),
            (5, '2026-01-15 08:00', '2026-01-15 16:00'), (6, '2026-03-15 08:00', '2026-03-15 16:00')");

        Assert.Equal([new DateTime(2026, 3, 10)], tTimeOff.Get(5, 3, 2026).Select(t => t.dTimeOff));
        Assert.Equal([new DateTime(2026, 2, 28, 23, 0, 0), new DateTime(2026, 3, 15, 8, 0, 0)], tWorkTime.Get(5, 3, 2026).Select(t => t.dStart));
    }
}
