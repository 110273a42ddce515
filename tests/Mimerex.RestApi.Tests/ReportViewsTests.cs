/*
 * Checks the Query-schema reporting views behind v1/query on the program's database. The first
 * test builds the web site's own program in this process on the same database and saves a ticket
 * custom column through its admin controller. It then runs the report-view update twice and reads
 * the column back through QueryController. The library providers the site overwrites are saved
 * first and put back afterwards. The second test calls every Get action of QueryController by
 * reflection and checks the rows made by an object, a property change and a ticket state change.
 * NewService and NewTicket lay the service, process, SLA and ticket rows both tests need.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.API.Setting;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.Query;
using Mimerex.RestApi.Models.SD;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Models.CustomItems;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The reporting views (schema Query) the sets of v1/query read and DB maintenance's "Update report views"
/// rewrites, on the program's fresh database: a ticket custom column made through the site's admin form
/// reaches the Request set after the update, and every set of QueryController answers.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class ReportViewsTests(ProgramProvider program)
{
    [Fact]
    public async Task UpdateReportViewsPutsACustomTicketColumnSavedInTheAdminFormIntoTheRequestSet()
    {
        // The administrator holds roles of behaviours 3, 8 and 28.
        int adminId = program.NewPerson("report administrator", 3, 8, 28);
        using var scope = program.Services.CreateScope();
        var (serviceId, _) = NewService(adminId);
        int ticketId = await NewTicket(scope, adminId, serviceId, "Laptop for the new colleague");

        // The web site's own Program on the same database (started from its project folder, whose Custom/ it
        // serves), its administrator signed in: the custom item's form posted (CustomItemController.Edit) and
        // DB maintenance's "Update report views" asked for.
        // (The site sets the library's providers as the REST API's Program does: the API's are put back after.)
        var (context, authentication, jobs, customApps) = (ProviderSetting.ApplicationContextProvider, ProviderSetting.WebServiceAuthenticationProvider,
            ProviderSetting.BackgroundJobClientProvider, ProviderSetting.CustomAppsClientService);
        // The site's program is built from its project folder, so the working folder is switched
        // there for the build and restored right after.
        var workingFolder = Directory.GetCurrentDirectory();
        // Five levels up from the test binaries, then into the site project.
        var siteFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../017_MimerexWebApp"));
        Directory.SetCurrentDirectory(siteFolder);
        using var site = new WebApplicationFactory<CustomItemController>()
            .WithWebHostBuilder(host => host.UseContentRoot(siteFolder).UseSetting("ConnectionStrings:Db", program.ConnectionString));
        // Reading Services forces the host to be built while the working folder still points at
        // the site.
        _ = site.Services;
        Directory.SetCurrentDirectory(workingFolder);
        using (var siteScope = site.Services.CreateScope())
        {
            // A bare request with the site scope's services, set into the site's accessor before
            // the principal is made, so services resolved afterwards see it.
            var request = new DefaultHttpContext { RequestServices = siteScope.ServiceProvider };
            request.Request.Scheme = "http";
            request.Request.Host = new HostString("127.0.0.1");
            siteScope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = request;
            // The admin signed in with Forms authentication for one day, as the site's controllers
            // expect.
            request.User = siteScope.ServiceProvider.GetRequiredService<Mimerex.WebApp.Service.Common.Interfaces.IAuthenticationService>()
                .CreatePrincipal(Mimerex.WebApp.Models.Database.tPerson.Get(adminId), DateTime.UtcNow.AddDays(1), Mimerex.WebApp.Service.Common.Interfaces.IAuthenticationService.AuthenticationType.Forms);
            // Each site controller is resolved from the site scope and given the shared request,
            // with empty route data and an empty action descriptor.
            T SiteController<T>() where T : Microsoft.AspNetCore.Mvc.Controller
            {
                var controller = siteScope.ServiceProvider.GetRequiredService<T>();
                controller.ControllerContext = new ControllerContext(new ActionContext(request, new RouteData(), new ControllerActionDescriptor()));
                return controller;
            }

            // Adds ContractNumber, nvarchar(40) titled "Contract number", to the ticket custom
            // table; a redirect means the form was accepted.
            var saved = SiteController<CustomItemController>().Edit(new CustomItemEditModel
            {
                sTable = "tHdTicketCust", sColumn = "ContractNumber", sTitle = "Contract number", DbTypeName = "nvarchar", Length = 40, IncludeInIntegrations = true,
            }, false);
            Assert.IsType<RedirectToActionResult>(saved);
            // The new column gets a value for the ticket laid earlier, so the view has something
            // to answer.
            program.Scalar("UPDATE dbo.tHdTicketCust SET ContractNumber = N'C-2026-017' WHERE liHdTicketId = @id; SELECT 1", ("@id", ticketId));

            // Run again, it replaces the columns it put in (no second "Contract number").
            Assert.IsType<JsonResult>(SiteController<DbMaintenanceController>().UpdateReportViews());
            Assert.IsType<JsonResult>(SiteController<DbMaintenanceController>().UpdateReportViews());
        }
        (ProviderSetting.ApplicationContextProvider, ProviderSetting.WebServiceAuthenticationProvider,
            ProviderSetting.BackgroundJobClientProvider, ProviderSetting.CustomAppsClientService) = (context, authentication, jobs, customApps);

        // A new API scope is taken only after the site's providers are put back, and
        // program.Services resets the API's statics too.
        using var apiScope = program.Services.CreateScope();
        var query = program.Controller<QueryController>(apiScope, adminId, "Request", "?$filter=id eq " + ticketId, "v1/query");
        var row = Assert.Single(await query.GetRequest(CancellationToken.None, program.Options<Request>(query)));
        // The view column "Contract number" appears in CustomItems with its space written as
        // _x0020_.
        Assert.Equal("C-2026-017", row.CustomItems["Contract_x0020_number"]);
        // The same value read straight from the view, by its spaced column name.
        Assert.Equal(ticketId, program.Scalar("SELECT id FROM Query.RequestEnu WHERE [Contract number] = N'C-2026-017'"));
        // The object views, which the update gave the preferred properties, still answer the Object set.
        var objects = program.Controller<QueryController>(apiScope, adminId, "Object", "", "v1/query");
        await objects.GetObject(CancellationToken.None, program.Options<Models.Query.Object>(objects));
    }

    [Fact]
    public async Task EverySetOfTheQueryAnswersAndAnObjectsLogAndARequestsStateChangeAnswerTheirRows()
    {
        // Roles of behaviours 3, 8 and 28; the template is of class 5.
        int adminId = program.NewPerson("report reader", 3, 8, 28);
        int templateId = program.NewTemplate("Report notebook template", 5);
        int serialNumberKindId = program.Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 12");
        using var scope = program.Services.CreateScope();
        var objects = program.Controller<ObjectsController>(scope, adminId, "Objects");
        var created = await objects.Post(new CreateObject { TemplateObjectId = templateId });
        int objectId = Assert.IsType<Microsoft.AspNetCore.OData.Results.CreatedODataResult<Models.AM.Object>>(created).Entity.Id!.Value;
        // A property change on the new object, which is expected to leave a row in the object log.
        await objects.PostProperties(objectId, new UpdateProperties { Value = [new UpdateProperty { KindId = serialNumberKindId, Value = "SN-REPORT-1" }] });

        var (serviceId, assignedStateId) = NewService(adminId);
        int ticketId = await NewTicket(scope, adminId, serviceId, "Printer on floor 3");
        // Moves the ticket from New to Assigned, which RequestChange and RequestOperation must
        // answer.
        Assert.True(Mimerex.API.SD.Ticket.ChangeState(ticketId, assignedStateId, adminId, new Mimerex.API.SD.Model.ChangeTicketStateSettingsModel()));

        var answers = new Dictionary<string, IReadOnlyList<QueryModelBase>>();
        // Every Get action declared on QueryController itself, so inherited Get methods are
        // skipped.
        foreach (var action in typeof(QueryController).GetMethods().Where(m => m.Name.StartsWith("Get") && m.DeclaringType == typeof(QueryController)))
        {
            // The set name is the action name without Get; for example, GetObjectLog gives
            // ObjectLog.
            var set = action.Name["Get".Length..];
            // The row type is the type argument inside the task's type argument, so a task of a
            // list of ObjectLog gives ObjectLog.
            var type = action.ReturnType.GetGenericArguments()[0].GetGenericArguments()[0];
            var query = program.Controller<QueryController>(scope, adminId, set, "", "v1/query");
            // Options is generic on the row type, so it is made for that type and invoked by
            // reflection.
            var options = typeof(ProgramProvider).GetMethod(nameof(ProgramProvider.Options))!.MakeGenericMethod(type).Invoke(program, [query]);
            // The actions take the cancellation token first and the query options second, as
            // GetObject does.
            var answer = (Task)action.Invoke(query, [CancellationToken.None, options])!;
            await answer;
            // The task's Result is read by reflection, because its exact type differs per action;
            // every row is then treated as a QueryModelBase.
            answers[set] = ((System.Collections.IEnumerable)answer.GetType().GetProperty("Result")!.GetValue(answer)!).Cast<QueryModelBase>().ToList();
        }

        // The number of Get actions found and answered.
        Assert.Equal(35, answers.Count);
        Assert.Contains(answers["ObjectLog"].Cast<ObjectLog>(), r => r.ObjectId == objectId && r.UserID == adminId);
        Assert.Contains(answers["Object"].Cast<Models.Query.Object>(), r => r.ObjectId == objectId);
        Assert.Contains(answers["ObjectLastDetection"].Cast<ObjectLastDetection>(), r => r.ObjectId == objectId);
        // The state change must appear with the ticket's number, the Assigned state and the
        // service.
        Assert.Contains(answers["RequestChange"].Cast<RequestChange>(), r => r.RequestNumber == ticketId && r.StatusID == assignedStateId && r.ServiceID == serviceId);
        Assert.Contains(answers["RequestOperation"].Cast<RequestOperation>(), r => r.RequestNumber == ticketId && r.Operation == "Assigned" && r.Service == "Report service");
        Assert.Contains(answers["RequestState"].Cast<RequestState>(), r => r.Id == assignedStateId && r.Name == "Assigned");
        Assert.Contains(answers["Request"].Cast<Request>(), r => r.Id == ticketId);
    }

    /// <summary>A service with its process (states New and Assigned, the second open to every move), SLA and the
    /// requester's access to it, as TicketsTests makes one.</summary>
    private (int ServiceId, int AssignedStateId) NewService(int requesterId)
    {
        // A guest person is made once if none exists; later calls reuse it.
        program.Scalar(@"IF NOT EXISTS (SELECT 1 FROM dbo.tPerson WHERE bPersonGuest = 1)
            INSERT dbo.tPerson (sPerson, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            VALUES (N'Guest', 0, 1, 1, 0, 0, 0, 0, 1033, 1, GETUTCDATE()); SELECT 1");
        int typeId = program.Scalar("INSERT dbo.TicketType (TicketType) VALUES (N'Report incident'); SELECT SCOPE_IDENTITY()");
        program.Scalar("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, [Order]) VALUES (@type, 1, N'New', 1); SELECT 1", ("@type", typeId));
        // Assigned is marked with TransitToAllStates, so the state change below is allowed.
        int assignedStateId = program.Scalar("INSERT dbo.TicketState (TicketTypeId, TicketStateBehaviorId, TicketState, [Order], TransitToAllStates) VALUES (@type, 2, N'Assigned', 2, 1); SELECT SCOPE_IDENTITY()", ("@type", typeId));
        // The service id is chosen as one past the largest existing id and inserted explicitly.
        int serviceId = program.Scalar("SELECT ISNULL(MAX(iHdSectionId), 0) + 1 FROM dbo.tHdSection");
        program.Scalar("INSERT dbo.tHdSection (iHdSectionId, sHdSection, TicketTypeId, sHdSectionMessageTagPrefix, sHdSectionMessageTagSuffix) VALUES (@id, N'Report service', @type, N'[#', N']'); SELECT 1", ("@id", serviceId), ("@type", typeId));
        // The service's custom-values row, laid by hand like the other custom rows.
        program.Scalar("INSERT dbo.tHdSectionCust (liHdSectionId) VALUES (@id); SELECT 1", ("@id", serviceId));
        int slaId = program.Scalar("INSERT dbo.tSla (sSla, nSlaDeadlineHours, nSlaReactionHours) VALUES (N'Report SLA', 24, 4); SELECT SCOPE_IDENTITY()");
        // The requester's default SLA for the service, so the ticket can be created for them.
        program.Scalar("INSERT dbo.tSlaRights (liSlaRightsSlaId, liHdSectionId, liSlaRightsPersonId, bSlaRightsDefault) VALUES (@sla, @service, @person, 1); SELECT 1",
            ("@sla", slaId), ("@service", serviceId), ("@person", requesterId));
        return (serviceId, assignedStateId);
    }

    /// <summary>A ticket through the Tickets set (its row of custom values laid first: the SQL Server stand-in runs
    /// no triggers).</summary>
    private async Task<int> NewTicket(IServiceScope scope, int requesterId, int serviceId, string name)
    {
        // The ticket's custom-values row is keyed by the sequence's next ticket id, which the
        // ticket about to be posted is expected to take.
        program.Scalar("INSERT dbo.tHdTicketCust (liHdTicketId) SELECT NextTicketId FROM dbo.TicketSequence; SELECT 1");
        await program.Controller<TicketsController>(scope, requesterId, "Tickets")
            .Post(new CreateTicket { ServiceId = serviceId, Name = name, DescriptionHtml = "<p>Report</p>", Requester = new UserBase { Id = requesterId } });
        // The newest ticket, taken as the one just posted.
        return program.Scalar("SELECT MAX(iHdTicketId) FROM dbo.tHdTicket");
    }
}
