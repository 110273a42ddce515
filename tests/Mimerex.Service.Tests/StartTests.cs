using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Mimerex.Service.Tests;

/// <summary>
/// The service's start: tenants from the tenant service, one task planner each, the database
/// reached through the connection string.
/// </summary>
public class StartTests
{
    [Fact]
    public void NoDatabaseAnswering_PlannerFailureIsLoggedAndServiceKeepsRunning()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        using var service = new ServiceProcess($"Server=127.0.0.1,{port};Database=Mimerex;User Id=sa;Password=x;Encrypt=False;TrustServerCertificate=True;Connect Timeout=2");

        Assert.NotNull(service.WaitForLine("Checking database version.", TimeSpan.FromSeconds(30)));
        var failure = service.WaitForLine("Planner of tenant '' failed; restarting", TimeSpan.FromSeconds(30));
        Assert.True(failure != null, service.Output);
        Assert.False(service.HasExited);
    }
}

/// <summary>
/// Against a database of the expected version (the SQL Server stand-in).
/// </summary>
public class PlannerTests : IClassFixture<SqlServerFixture>
{
    private readonly SqlServerFixture server;

    public PlannerTests(SqlServerFixture server)
    {
        this.server = server;
    }

    [Fact]
    public void DatabaseOfExpectedVersion_PlannerLoadsTheTenantsTasks()
    {
        using var service = new ServiceProcess(server.ConnectionString);

        var loading = service.WaitForLine("Loading tasks for tenant", TimeSpan.FromSeconds(60));
        Assert.True(loading != null, service.Output);
        Assert.Null(service.WaitForLine("in version", TimeSpan.Zero));
    }

    /// <summary>
    /// With a tenants database, each tenant gets its own planner, which checks its own database:
    /// the tenant on the expected version loads its tasks, the one on an older version fails alone.
    /// </summary>
    [Fact]
    public void TenantsDatabase_EachPlannerReachesItsTenantsDatabase()
    {
        server.Execute("CREATE TABLE dbo.tDb (iDbVersion int NOT NULL PRIMARY KEY, sDb nvarchar(50) NOT NULL, Version nvarchar(50) NULL)", "TenantOld");
        server.Execute("INSERT INTO dbo.tDb (iDbVersion, sDb, Version) VALUES (263, N'alc.hd', N'263')", "TenantOld");
        server.Execute("CREATE TABLE dbo.Tenant (id int IDENTITY(1,1) NOT NULL PRIMARY KEY, Organization nvarchar(400) NOT NULL, Domain nvarchar(400) NULL, ConnectionString nvarchar(2000) NOT NULL, IsProvider bit NOT NULL DEFAULT 0)", "Tenants");
        server.Execute($"INSERT INTO dbo.Tenant (Organization, Domain, ConnectionString) VALUES (N'Current', N'current.local', N'{server.ConnectionString}'), (N'Old', N'old.local', N'{server.ConnectionStringOf("TenantOld")}')", "Tenants");

        using var service = new ServiceProcess(server.ConnectionString, "--ConnectionStrings:MimerexTenants=" + server.ConnectionStringOf("Tenants"));

        Assert.True(service.WaitForLine("Starting planners for 2 tenant(s).", TimeSpan.FromSeconds(60)) != null, service.Output);
        var failure = service.WaitForLine("Planner of tenant 'Old' failed", TimeSpan.FromSeconds(60));
        Assert.True(failure != null && failure.Contains("in version 263"), service.Output);
        Assert.True(service.WaitForLine("Loading tasks for tenant Current.", TimeSpan.FromSeconds(60)) != null, service.Output);
        Assert.Null(service.WaitForLine("Planner of tenant 'Current' failed; restarting in 00:01:00. Can't open", TimeSpan.Zero));
    }

    /// <summary>
    /// Without a task list the planner resolves all its tasks together from the service's
    /// registrations (scans, SCCM, Intune, asset assignment and check, OCR, SAM alerts, holidays,
    /// telemetry among them); with no licence key the licensed ones, such as the scan evaluation,
    /// report not activated.
    /// </summary>
    [Fact]
    public void NoTaskList_PlannerLoadsEveryTaskAndLicensedOnesStayInactive()
    {
        const int taskClasses = 51;
        using var service = new ServiceProcess(server.ConnectionString);

        var loaded = service.WaitForLine("Loaded ", TimeSpan.FromSeconds(90));
        Assert.True(loaded != null && loaded.Contains($"Loaded {taskClasses} tasks."), service.Output);
        var inactive = service.WaitForLine("Task Mimerex.Service.Tasks.EvaluateDetectTask is not activated.", TimeSpan.FromSeconds(30));
        Assert.True(inactive != null, service.Output);
    }

    /// <summary>
    /// One task per group, loaded alone (the Tasks setting) and resolved by the planner from the
    /// service's registrations: with no licence key a licensed task is reported not activated and
    /// never started; an unlicensed one starts.
    /// </summary>
    [Theory]
    [InlineData("ApprovalExpirationTask", false)]               // mail and tickets (SD)
    [InlineData("FetchFeedbackConfigTask", false)]              // AI and knowledge
    [InlineData("AutomaticObjectSortingAllObjectsTask", false)] // asset management
    [InlineData("LicenseAutoAssignNowTask", false)]             // detections and licences (SAM)
    [InlineData("DbOptimizationTask", true)]                    // maintenance
    public void TaskOfGroup_PlannerStartsItOnlyWhenActivated(string task, bool starts)
    {
        using var service = new ServiceProcess(server.ConnectionString, "--Tasks=" + task);

        var fullName = "Mimerex.Service.Tasks." + task;
        var expected = starts ? "Starting task: " + fullName + "." : "Task " + fullName + " is not activated.";
        var line = service.WaitForLine(expected, TimeSpan.FromSeconds(60));
        Assert.True(line != null, service.Output);
        Assert.True(service.WaitForLine("Loaded 1 tasks.", TimeSpan.Zero) != null, service.Output);
    }
}
