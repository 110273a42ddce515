/*
 * Checks the custom apps web service through the shared host's HTTP client and then reads the
 * outcome from the database. Each event test first stores an enabled app with one compilable
 * script through AddTicketCreatedApp, then posts a ticket-created event with PostTicketCreated,
 * then reads the app row back through host.Scalar. The script writes "ticket {id} by {person}"
 * into its own app's Description. A Description of "ticket 42 by 7" therefore shows that the
 * script ran, and a DBNull shows that it did not. Each test uses its own app name, so each
 * script's UPDATE touches only its own row.
 */
using System.Net;
using Xunit;
using System.Text;

namespace Mimerex.CustomApps.Tests;

/// <summary>Calls the custom apps web service (020) over HTTP, as 008's CustomAppsClientService does.</summary>
public class CustomAppsWebServiceTests : IClassFixture<CustomAppsHost>
{
    readonly CustomAppsHost host;

    public CustomAppsWebServiceTests(CustomAppsHost host) => this.host = host;

    [Theory]
    [InlineData("")]
    [InlineData("healthStatus")]
    public async Task RootAndHealthStatus_AnswerWithTheServiceName(string path)
    {
        // The empty InlineData path resolves to the client's base address, so this call requests
        // the service root.
        var response = await host.Client.GetAsync(path);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("MIMEREX Custom Apps WebService", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TicketCreatedEvent_ReachesTheApp()
    {
        var appId = AddTicketCreatedApp("TicketCreatedProbe", null);

        var response = await PostTicketCreated();

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The 42 and 7 come from the JSON that PostTicketCreated sends, passed through the
        // script's ticketId and personId.
        Assert.Equal("ticket 42 by 7", host.Scalar("SELECT Description FROM Apps.App WHERE id = @id", ("@id", appId)));
    }

    [Fact]
    public async Task SignedScriptWhoseSignatureFails_IsNotRunAndItsAppIsDisabled()
    {
        // A non-null Codesign marks the script as signed, and this value is expected to fail
        // verification.
        var appId = AddTicketCreatedApp("SignedProbe", Convert.ToBase64String(new byte[256]));

        var response = await PostTicketCreated();

        // A script that is refused still leaves the request answered with 200.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.IsType<DBNull>(host.Scalar("SELECT Description FROM Apps.App WHERE id = @id", ("@id", appId)));
        // IsEnabled comes back as a bool, so the app has been switched off in the database as well
        // as being skipped.
        Assert.Equal(false, host.Scalar("SELECT IsEnabled FROM Apps.App WHERE id = @id", ("@id", appId)));
    }

    Task<HttpResponseMessage> PostTicketCreated() =>
        host.Client.PostAsync("SD/ITicketAutoAction_OnTicketCreated",
            new StringContent("""{"TicketId":42,"PersonId":7}""", Encoding.UTF8, "application/json"));

    /// <summary>
    /// An enabled app with one script: on a created ticket it writes the ticket and person into
    /// its own description.
    /// </summary>
    int AddTicketCreatedApp(string name, string? codesign)
    {
        // The INSERT and SCOPE_IDENTITY run in one batch, so the scalar is the new app's id.
        // Convert is needed because Scalar returns object.
        var appId = Convert.ToInt32(host.Scalar(
            "INSERT INTO Apps.App (Name, IsEnabled) VALUES (@name, 1); SELECT CAST(SCOPE_IDENTITY() AS int)",
            ("@name", name)));
        // In the $$ raw string only {{name}} is interpolated here, while the single braces and
        // $"ticket {ticketId}..." stay literal text for the script's own compilation. A null
        // codesign is sent as DBNull so that the column stores SQL NULL.
        host.Scalar(
            "INSERT INTO Apps.Script (Code, Name, IsLibCode, AppId, IsCompilable, LastChanged, Codesign) VALUES (@code, @name, 0, @appId, 1, GETDATE(), @codesign)",
            ("@code", $$"""
                using Microsoft.Data.SqlClient;
                using Mimerex.Apps.API;

                public class {{name}} : ITicketAutoAction
                {
                    public string Name { get; set; } = "{{name}}";

                    public void OnTicketCreated(SqlConnection con, SqlTransaction trans, int ticketId, int personId)
                    {
                        using var command = new SqlCommand("UPDATE Apps.App SET Description = @text WHERE Name = '{{name}}'", con, trans);
                        command.Parameters.AddWithValue("@text", $"ticket {ticketId} by {personId}");
                        command.ExecuteNonQuery();
                    }

                    public void OnTicketChanged(SqlConnection con, SqlTransaction trans, int ticketId, int personId, string properties) { }
                }
                """),
            ("@name", name + ".cs"), ("@appId", appId), ("@codesign", (object?)codesign ?? DBNull.Value));
        return appId;
    }
}
