/*
 * Runs the Cisco Meraki and Jira callbacks against a fresh SQL Server database that the
 * constructor seeds. Before any service is resolved, the constructor also sets the library's
 * static configuration, connection delegates and service provider, so that the scope's services
 * reach that database. The Meraki tests store the shared secret through the property repository,
 * call the webhook service directly, then count tickets. The Jira tests link a ticket to an issue
 * on a local Jira server through LinkedTicket, invoke the controller's non-public
 * ProcessWebhookData by reflection, and read the acts and documents back with SQL.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Jira;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Setting;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.Context.Provider;
using Mimerex.Global.Connection;
using Mimerex.RestApi.Controllers.Connectors;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.Connectors.Interfaces;
using Mimerex.Tests.Shared;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The callbacks other systems post to the REST API, past the licence check that refuses them here
/// (no module is ever activated): the Cisco Meraki alert through the service its controller calls,
/// the Jira callback through its controller's work after the check, on a fresh database with one
/// service, its workflow and a requester, wired as the REST API's Program wires it; Jira is the
/// stand-in of stubs/Jira, which the service's Jira URL setting names.
/// </summary>
// The static LibraryLifecycle provider and connection delegates are shared, so these tests run one after another.
[Collection("LibraryLifecycle")]
public class ConnectorCallbackTests : IDisposable
{
    /// <summary>
    /// Explicit id of the seeded service row. It is reused in the Meraki alert's mimerexServiceId,
    /// in the Jira settings row and in the ticket queries, so the tHdSection insert sets
    /// iHdSectionId itself instead of reading SCOPE_IDENTITY.
    /// </summary>
    const int ServiceId = 7;
    /// <summary>
    /// The same value is given to the local Jira's integration user and stored in the
    /// JiraIntegrationToken1 property by LinkedTicket.
    /// </summary>
    const string IntegrationToken = "jira-integration-token";

    /// <summary>
    /// xUnit creates a new instance for every test, so each test runs on a database of its own;
    /// every helper and static delegate reads this string.
    /// </summary>
    readonly string connectionString = TestSqlServer.NewDatabase("RestConnectors");
    /// <summary>
    /// Id of the seeded person: the requester of Meraki and linked Jira tickets, and the holder of
    /// the service's default SLA right.
    /// </summary>
    readonly int requesterId;
    /// <summary>
    /// Every service in the tests is resolved from this scope, which Dispose releases.
    /// </summary>
    readonly IServiceScope scope;

    public ConnectorCallbackTests()
    {
        // Seeds the minimum a ticket needs: a person, an Incident ticket type with one New state,
        // the service with its message tag prefix and suffix, and an SLA whose default right ties
        // the service to the requester.
        requesterId = Scalar(@"INSERT dbo.tPerson (sPerson, sPersonEmail, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'Network team', N'network@example.test', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT SCOPE_IDENTITY()");
        int typeId = Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Incident'); SELECT SCOPE_IDENTITY()");
        Scalar($"INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState) VALUES ({typeId}, 1, N'New'); SELECT SCOPE_IDENTITY()");
        // SELECT {ServiceId} only gives Scalar a value to return; the inserted id is the explicit
        // one.
        Scalar($"INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES ({ServiceId}, N'Network', {typeId}, N'[#', N']'); SELECT {ServiceId}");
        int slaId = Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Standard', 24, 4); SELECT SCOPE_IDENTITY()");
        // The trailing SELECT 1 gives Scalar a value to return from a statement that has no
        // identity to report.
        Scalar($"INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES ({slaId}, {ServiceId}, {requesterId}, 1); SELECT 1");

        // As the REST API's Program wires it: its connection delegates, the library with this
        // assembly's services and repositories (SetUpDI), MimerexApi.Init's providers, the apps.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:Db"] = connectionString,
        }).Build();
        // The configuration and the three static delegates must be in place before MimerexApi.Init
        // and before any resolved service, because they are how the library reaches this test's
        // database; the multitenant delegate returns null.
        ConfigurationManagerAccessor.Configuration = configuration;
        Multitenant.GetSingleTenantConnectionString = () => connectionString;
        Multitenant.GetMultitenantConnectionString = () => null;
        MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => connectionString);
        var services = new ServiceCollection();
        services.AddMimerexApi();
        // Registers each concrete service or repository type of the REST API assembly under every
        // interface it implements, with a transient lifetime. TryAdd leaves any registration
        // AddMimerexApi already made for an interface, and where two types share an interface, the
        // first one found wins.
        foreach (var type in typeof(BaseService).Assembly.GetTypes().Where(t => !t.IsAbstract && !t.IsInterface
            && (typeof(BaseService).IsAssignableFrom(t) || typeof(BaseRepository).IsAssignableFrom(t))))
        {
            foreach (var contract in type.GetInterfaces())
            {
                services.TryAdd(new ServiceDescriptor(contract, type, ServiceLifetime.Transient));
            }
        }
        // IDbContext is taken from the context provider set above, so resolved services use the
        // database of connectionString.
        services.AddTransient<IDbContext>(_ => MimerexContext.DbContextProvider.GetCurrentContext());
        services.AddHttpClient();
        // Built only after the loop and the extra registrations, because later additions to
        // services would not reach a provider that is already built.
        LibraryLifecycle.ServiceProvider = services.BuildServiceProvider();
        MimerexApi.Init(configuration);
        MimerexAppsConfig.InitApps(configuration);
        scope = LibraryLifecycle.ServiceProvider.CreateScope();

        // An anonymous callback request, as the other system posts it.
        new HttpContextAccessor().HttpContext = new DefaultHttpContext();
    }

    public void Dispose()
    {
        // HttpContextAccessor keeps its context in an AsyncLocal shared by all instances, so a new
        // accessor clears the context the constructor set.
        new HttpContextAccessor().HttpContext = null;
        scope.Dispose();
    }

    int Scalar(string sql, params (string Name, object Value)[] parameters) => Convert.ToInt32(TestSqlServer.Scalar(connectionString, sql, parameters));

    /// <summary>
    /// Binding to port 0 lets the OS choose a free loopback port, which is released again so the
    /// local Jira server can take it.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The doubled dollar sign makes {{...}} the interpolation holes, so single braces remain
    /// literal JSON. The service and requester ids tell the webhook where and for whom to open the
    /// ticket, and deviceName and alertType become the ticket title that the first test queries.
    /// </summary>
    string MerakiAlert(string sharedSecret) => $$"""
        {
          "version": "0.1", "sharedSecret": "{{sharedSecret}}", "sentAt": "2026-12-14T08:00:05Z",
          "organizationName": "Contoso", "networkName": "Branch office", "deviceSerial": "Q2XX-AAAA-0001",
          "deviceName": "AP lobby", "deviceUrl": "https://n1.meraki.example/branch/manage/nodes/new_list/1",
          "alertType": "APs went down", "alertLevel": "critical", "occurredAt": "2026-12-14T08:00:00Z",
          "mimerexServiceId": {{ServiceId}}, "mimerexRequesterId": {{requesterId}}
        }
        """;

    [Fact]
    public async Task MerakiAlertWithTheSharedSecretBecomesATicketInTheConfiguredService()
    {
        // The webhook service compares the alert's sharedSecret with this stored value.
        scope.ServiceProvider.GetRequiredService<IPropertyRepository>().CiscoMerakiWebhookSharedSecret.Value = "meraki-secret";

        var result = await scope.ServiceProvider.GetRequiredService<ICiscoMerakiWebhookService>().ProcessWebhookData(MerakiAlert("meraki-secret"));

        // An empty string means success; the result is also the assertion message, so any error
        // text it returns appears in the failure.
        Assert.True(result == string.Empty, result);
        // Finds the ticket by its title, "deviceName - alertType", and by the service and
        // requester ids taken from the alert.
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM tHdTicket WHERE sHdTicket = N'AP lobby - APs went down' AND liHdTicketHdSectionId = @service AND liHdTicketUserPersonId = @requester",
            ("@service", ServiceId), ("@requester", requesterId)));
    }

    /// <summary>The service's null is the controller's 401 "Invalid sharedSecret".</summary>
    [Fact]
    public async Task MerakiAlertWithAWrongSecretIsRefusedAndCreatesNoTicket()
    {
        scope.ServiceProvider.GetRequiredService<IPropertyRepository>().CiscoMerakiWebhookSharedSecret.Value = "meraki-secret";

        var result = await scope.ServiceProvider.GetRequiredService<ICiscoMerakiWebhookService>().ProcessWebhookData(MerakiAlert("guessed"));

        Assert.Null(result);
        // Counting the whole table is enough because this test's database starts without tickets.
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM tHdTicket"));
    }

    /// <summary>
    /// A ticket of the service linked to the Jira issue, the service's Jira settings naming the
    /// stand-in and the integration token, and the Jira users: the integration account and two people.
    /// </summary>
    (JiraServer Jira, int TicketId) LinkedTicket(string issueKey)
    {
        // The caller receives the server and must dispose it; it holds three users and the issue.
        var jira = new JiraServer(FreePort());
        jira.AddUser("integration-1", "Mimerex integration", token: IntegrationToken);
        jira.AddUser("alice-1", "Alice Doe");
        jira.AddUser("bob-1", "Bob Smith");
        jira.AddIssue(issueKey);

        // Rights, required columns and notifications are skipped, so the few seeded rows are
        // enough to create the ticket.
        var ticket = scope.ServiceProvider.GetRequiredService<ICreateTicketService>().Create(new NewTicketModel
        {
            Ticket = new tHdTicket { liHdTicketHdSectionId = ServiceId, liHdTicketUserPersonId = requesterId, sHdTicket = "VPN drops" },
            Description = new HtmlTextModel("<p>The VPN drops every hour.</p>"),
            LoadRequesterData = true,
            SendNotification = false,
            IgnoreRights = true,
            IgnoreRequiredColumns = true,
        });
        // Upserts the issue key into the ticket's custom row, which Create may already have made;
        // a callback finds its ticket through this key, which is why NET-99 later finds none.
        Scalar(@"IF EXISTS (SELECT 1 FROM tHdTicketCust WHERE liHdTicketId = @ticket) UPDATE tHdTicketCust SET ExtAppTicketId = @key WHERE liHdTicketId = @ticket
            ELSE INSERT tHdTicketCust (liHdTicketId, ExtAppTicketId) VALUES (@ticket, @key); SELECT 1", ("@ticket", ticket.iHdTicketId), ("@key", issueKey));
        // The same upsert stores the service's Jira settings, with Url pointing at the local
        // server.
        Scalar(@"IF EXISTS (SELECT 1 FROM tHdSectionCust WHERE liHdSectionId = @service) UPDATE tHdSectionCust SET ExtAppSettings = @settings WHERE liHdSectionId = @service
            ELSE INSERT tHdSectionCust (liHdSectionId, ExtAppSettings) VALUES (@service, @settings); SELECT 1",
            ("@service", ServiceId), ("@settings", $$"""{"Url":"{{jira.Url}}","AccessToken":"1"}"""));
        Scalar("INSERT tProperty (sProperty, sPropertyValue) VALUES (N'JiraIntegrationToken1', @token); SELECT 1", ("@token", IntegrationToken));
        return (jira, ticket.iHdTicketId);
    }

    /// <summary>The controller's work after its licence check, as its action hands it the callback.</summary>
    async Task<string> JiraCallback(string issueKey, string content)
    {
        // The controller gets its constructor dependencies from the scope. Its non-public
        // ProcessWebhookData is invoked directly, which bypasses the public action and its licence
        // check; Invoke returns object, so the result is cast back to Task<string>.
        var controller = ActivatorUtilities.CreateInstance<JiraCallbackController>(scope.ServiceProvider);
        var work = typeof(JiraCallbackController).GetMethod("ProcessWebhookData", BindingFlags.Instance | BindingFlags.NonPublic)!;
        return await (Task<string>)work.Invoke(controller, [issueKey, content])!;
    }

    /// <summary>
    /// Serializes a comment_created event that carries the body and the author's account id and
    /// display name.
    /// </summary>
    static string CommentCreated(string authorAccountId, string authorName, string body) =>
        Newtonsoft.Json.JsonConvert.SerializeObject(new
        {
            webhookEvent = "comment_created",
            comment = new { body, author = new { accountId = authorAccountId, displayName = authorName } },
        });

    [Fact]
    public async Task JiraCommentWithAnAttachmentBecomesAnActOfTheLinkedTicket()
    {
        var (jira, ticketId) = LinkedTicket("NET-12");
        // Disposing the server at the end of the test stops the local Jira.
        using var _ = jira;
        var log = Encoding.UTF8.GetBytes("08:00 tunnel down\n08:01 tunnel up\n");
        jira.AddAttachment("NET-12", "vpn.log", "text/plain", log);

        // The body holds a mention of bob-1 and an attachment reference; the checks below expect
        // them to read as "@Bob Smith" and "[vpn.log]".
        var result = await JiraCallback("NET-12", CommentCreated("alice-1", "Alice Doe", "[~accountid:bob-1] the log is attached: [^vpn.log]"));

        Assert.Equal(string.Empty, result);
        // The act is located by its subject, which the Jira comment receives.
        int actId = Scalar("SELECT iActId FROM tAct WHERE liActHdTicketId = @ticket AND sAct = N'Comment from Jira'", ("@ticket", ticketId));
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        var html = (string)new SqlCommand("SELECT ActHtml FROM tAct WHERE iActId = " + actId, connection).ExecuteScalar();
        Assert.Contains("Alice Doe added a comment:", html);
        Assert.Contains("@Bob Smith the log is attached: [vpn.log]", html);
        // The act must have exactly one document, with the attachment's name and the same bytes
        // the local Jira served.
        using var document = new SqlCommand("SELECT sDocument, oDocument FROM tDocument WHERE liDocumentActId = " + actId, connection).ExecuteReader();
        Assert.True(document.Read());
        Assert.Equal("vpn.log", document.GetString(0));
        Assert.Equal(log, (byte[])document[1]);
        Assert.False(document.Read());
    }

    [Fact]
    public async Task IntegrationAccountsOwnCommentIsSkipped()
    {
        var (jira, ticketId) = LinkedTicket("NET-13");
        using var _ = jira;
        // Acts may already exist after the ticket is created, so the count taken before the
        // callback is the baseline.
        int acts = Scalar("SELECT COUNT(*) FROM tAct WHERE liActHdTicketId = @ticket", ("@ticket", ticketId));

        var result = await JiraCallback("NET-13", CommentCreated("integration-1", "Mimerex integration", "Comment sent from Mimerex"));

        Assert.Equal(string.Empty, result);
        // The callback still succeeds with an empty result but adds no act for the integration
        // account's own comment.
        Assert.Equal(acts, Scalar("SELECT COUNT(*) FROM tAct WHERE liActHdTicketId = @ticket", ("@ticket", ticketId)));
    }

    [Fact]
    public async Task CallbackForAnIssueLinkedToNoTicketChangesNothing()
    {
        var (jira, _) = LinkedTicket("NET-14");
        using var __ = jira;
        // Counts acts across all tickets, because an unlinked issue must not write anywhere.
        int acts = Scalar("SELECT COUNT(*) FROM tAct");

        var result = await JiraCallback("NET-99", CommentCreated("alice-1", "Alice Doe", "Anyone there?"));

        // The reply names the unlinked key, and the act count stays the same.
        Assert.Equal("No Mimerex ticket found for issue NET-99. No action.", result);
        Assert.Equal(acts, Scalar("SELECT COUNT(*) FROM tAct"));
    }
}
