/*
 * Runs the built service with only its holiday task against a SQL Server database. The database's
 * AddinWebUrl property points at an HttpListener on loopback, which serves two regions and two
 * Czech holidays as JSON. The test seeds one region that opening hours use and polls the database
 * until that region's holidays arrive. It then checks that the service's output shows no planner
 * error and that the region's name was updated, the new region was added and the holiday year was
 * recorded.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Mimerex.Service.Tests;

/// <summary>
/// The holiday update (UpdateHolidaysTask): regions and holidays read from the add-in web that
/// AddinWebUrl names (here a listener on 127.0.0.1), stored for the regions opening hours use.
/// </summary>
public class HolidayTests : IClassFixture<SqlServerFixture>
{
    private readonly SqlServerFixture server;

    public HolidayTests(SqlServerFixture server)
    {
        this.server = server;
    }

    [Fact]
    public void UpdateHolidaysTask_StoresRegionsAndTheUsedRegionsHolidays()
    {
        // Binding to port 0 lets the OS pick a free port, and the probe is stopped at once so the
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using var addin = new HttpListener();
        addin.Prefixes.Add($"http://127.0.0.1:{port}/");
        addin.Start();
        // Answers requests in the background while the listener is open; GetContextAsync throws
        // once the listener is disposed, and the catch ends the loop. Any other path, such as
        // another region's holidays, gets an empty JSON array.
        _ = Task.Run(async () =>
        {
            while (addin.IsListening)
            {
                HttpListenerContext context;
                try { context = await addin.GetContextAsync(); } catch { return; }
                var body = context.Request.Url!.AbsolutePath switch
                {
                    "/api/holidays/regions" => """[{"countryCode":"CZ","name":"Czechia"},{"countryCode":"SK","name":"Slovakia"}]""",
                    "/api/holidays/CZ" => """[{"date":"2027-01-01","name":"New Year","countryCode":"CZ"},{"date":"2027-12-24","name":"Christmas Eve","countryCode":"CZ"}]""",
                    _ => "[]",
                };
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });

        // Only CZ is tied to opening hours, and its seeded name differs from the served one, so
        // the later asserts can tell an update from the seed.
        server.Execute($"""
            INSERT dbo.tProperty (sProperty, sPropertyValue) VALUES (N'AddinWebUrl', N'http://127.0.0.1:{port}/');
            INSERT dbo.tBankHolidayRegion (CountryCode, sBankHolidayRegion) VALUES (N'CZ', N'Czech Republic');
            INSERT dbo.tOpeningHours (BankHolidayRegionId, sOpeningHours) SELECT iBankHolidayRegionId, N'Office' FROM dbo.tBankHolidayRegion WHERE CountryCode = N'CZ';
            """);

        using var service = new ServiceProcess(server.ConnectionString, "--Tasks=UpdateHolidaysTask");

        int holidays = 0;
        // Polls every 500 ms for up to 60 s and stops as soon as both served CZ holidays are
        // stored.
        for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until && holidays < 2; Thread.Sleep(500))
            holidays = Scalar("SELECT COUNT(*) FROM dbo.tBankHoliday b JOIN dbo.tBankHolidayRegion r ON r.iBankHolidayRegionId = b.liBankHolidayRegionId WHERE r.CountryCode = N'CZ'");

        Assert.True(holidays == 2, service.Output);
        // The opening hours' cache is rebuilt after the holidays are stored: the task ends without a planner error.
        Assert.True(service.WaitForLine("ERROR TaskPlanner", TimeSpan.FromSeconds(3)) == null, service.Output);
        Assert.Equal("Czechia", Scalar<string>("SELECT sBankHolidayRegion FROM dbo.tBankHolidayRegion WHERE CountryCode = N'CZ'"));
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tBankHolidayRegion WHERE CountryCode = N'SK'"));
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM dbo.tBankHolidayRegionYear WHERE iYear = 2027"));
    }

    private int Scalar(string sql) => Scalar<int>(sql);

    private T Scalar<T>(string sql)
    {
        using var connection = new SqlConnection(server.ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        // ExecuteScalar's object is unboxed straight to T, so the column's SQL type must map to T
        // exactly, as COUNT(*) maps to int.
        return (T)command.ExecuteScalar()!;
    }
}
