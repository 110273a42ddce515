using Microsoft.AspNetCore.Mvc;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Setting;
using Mimerex.Tests.Shared;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Controllers.SD;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A custom app's commands through the site's own code and the custom-apps service (020) running as its
/// user starts it, on the site's database. The site reaches 020 at the address its administrator sets
/// (tProperty CustomAppsWebService.Url, saved as Settings/WebServices saves it). The test begins behind
/// the licence check, as the ticket events to 020 are tried (CustomApps tests post them straight to
/// 020): the site's library posts to 020 through its own client (008's CustomAppsClientService), not
/// through LocalInvokerClientService, whose InvokeOriginal calls 020 only with a custom-apps module.
/// </summary>
public class CustomCommandsTests : IClassFixture<CustomCommandsTests.SiteWithApps>
{
    public sealed class SiteWithApps : IDisposable
    {
        readonly ICustomAppsClientService siteClient;
        public ViewRendering Site { get; } = new();
        public ProgramProcess CustomApps { get; }

        public SiteWithApps()
        {
            CustomApps = new ProgramProcess("020_MimerexCustomAppsWebService", "Mimerex.CustomApps.WebService", Site.ConnectionString);
            DbProperty.CustomAppsWebServiceUrl = $"http://127.0.0.1:{CustomApps.Port}/";
            siteClient = ProviderSetting.CustomAppsClientService;
            ProviderSetting.CustomAppsClientService = null; // where the test begins (see above); put back on Dispose
            AddApp("TicketCommandApp", """
                public class StampTicket : ICommand
                {
                    public CommandDesc CommandDesc { get; set; } = new CommandDesc(101, "Stamp ticket", 1);
                    public bool Show(SqlConnection con, int ticketId, int personId) => true;
                    public Tuple<bool, string, string> Run(SqlConnection con, int ticketId, int personId)
                    {
                        using var command = new SqlCommand("SELECT sHdTicket FROM dbo.tHdTicket WHERE iHdTicketId = @id", con);
                        command.Parameters.AddWithValue("@id", ticketId);
                        return Tuple.Create(true, $"Stamped '{command.ExecuteScalar()}'", "");
                    }
                }
                """);
            AddApp("ObjectCommandApp", """
                public class NoteObject : IEntityCommand
                {
                    public string Id { get; set; } = "note-object";
                    public Mimerex.API.Common.Model.CustomApps.Entity? Entity { get; set; } = Mimerex.API.Common.Model.CustomApps.Entity.Object;
                    public Mimerex.API.Common.Model.CustomApps.EntityCommandShowResult Show(int entityId, int personId) => new() { Show = true, Name = "Note object", Position = 1 };
                    public CommandResult Run(int entityId, int personId) => new CommandResult(true, $"Noted object {entityId}", "");
                }
                """);
            AddApp("ThrowingApp", """
                public class BreakTicket : ICommand
                {
                    public CommandDesc CommandDesc { get; set; } = new CommandDesc(102, "Break ticket", 1);
                    public bool Show(SqlConnection con, int ticketId, int personId) => true;
                    public Tuple<bool, string, string> Run(SqlConnection con, int ticketId, int personId) => throw new InvalidOperationException("refused");
                }
                """);
        }

        /// <summary>An enabled app of one script (stored as the custom apps' administration stores it).</summary>
        void AddApp(string name, string code)
        {
            var appId = Site.Scalar("INSERT INTO Apps.App (Name, IsEnabled) VALUES (@name, 1); SELECT CAST(SCOPE_IDENTITY() AS int)", ("@name", name));
            Site.Scalar("INSERT INTO Apps.Script (Code, Name, IsLibCode, AppId, IsCompilable, LastChanged) VALUES (@code, @name, 0, @appId, 1, GETDATE()); SELECT 0",
                ("@code", "using System;\nusing Microsoft.Data.SqlClient;\nusing Mimerex.Apps.API;\n" + code), ("@name", name + ".cs"), ("@appId", appId));
        }

        public void Dispose()
        {
            ProviderSetting.CustomAppsClientService = siteClient;
            CustomApps.Dispose();
            Site.Dispose();
        }
    }

    readonly SiteWithApps apps;

    public CustomCommandsTests(SiteWithApps apps) => this.apps = apps;

    /// <summary>CustomCommandControl's run: the command's action asked for JSON; gives its modal and header.</summary>
    (string Modal, string Header) Run(Entity entity, string commandId, int entityId)
    {
        var controller = apps.Site.Controller<CustomCommandsController>();
        apps.Site.HttpContext.Request.Headers.Accept = "application/json";
        var answer = JObject.FromObject(((JsonResult)controller.CustomCommand(entity, commandId, entityId)).Value!);
        return ((string)answer["modalContent"]!, (string)answer["toastHeader"]!);
    }

    [Fact]
    public async Task TicketCommand_ShownOnTheTicketsBar_RunsInTheAppAndShowsItsMessage()
    {
        int ticketId = TicketViewsTests.MakeTicket(apps.Site, "Printer jammed");

        var bar = await apps.Site.RenderAsync<TicketController>(c => c.GetDetailCommands(ticketId, "communication", false));
        Assert.Contains($"CustomCommandControl('/CustomCommands/CustomCommand?entity=Ticket&amp;commandId=101&amp;entityId={ticketId}', true", bar);
        Assert.Contains("Stamp ticket", bar);

        var (modal, _) = Run(Entity.Ticket, "101", ticketId);
        Assert.Contains("Stamped 'Printer jammed'", modal);
    }

    [Fact]
    public void ObjectCommand_RunsInTheAppAndShowsItsMessageAsInformation()
    {
        var (modal, header) = Run(Entity.Object, "note-object", 36);

        Assert.Equal("Information", header);
        Assert.Contains("Noted object 36", modal);
    }

    [Fact]
    public void CommandWhoseAppThrows_ShowsTheErrorsHeader()
    {
        int ticketId = TicketViewsTests.MakeTicket(apps.Site, "Scanner offline");

        var (modal, header) = Run(Entity.Ticket, "102", ticketId);

        Assert.Equal("Error", header);
        Assert.Contains(">Error</", modal);
    }
}
