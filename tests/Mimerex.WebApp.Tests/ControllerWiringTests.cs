using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.Tests.Shared;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Controllers.SD;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The web app's service provider as its own Program builds it (DependencyInjectionHelpers.SetUpDI
/// called from the web app, AddMimerexApi inside, checked as Development checks it), on a fresh
/// database: the controllers of the
/// ticket, object, person, user and settings pages are created from it with every service they ask for.
/// </summary>
public class ControllerWiringTests
{
    [Fact]
    public void ProgramsProvider_CreatesTheControllersOfTicketsObjectsPersonsUsersAndSettings()
    {
        // The site starts afresh in this process (not on an earlier site's disposed library provider).
        Mimerex.API.Setting.LibraryLifecycle.ServiceProvider = null;
        Environment.SetEnvironmentVariable("ConnectionStrings__Db", TestSqlServer.NewDatabase("Wiring"));
        // The site runs from its project folder (it serves Custom/ from the working folder).
        var projectDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../017_MimerexWebApp"));
        Directory.SetCurrentDirectory(projectDir);
        using var site = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseContentRoot(projectDir));
        using var scope = site.Services.CreateScope();
        // As inside a request: services the controllers make themselves find the request's scope.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };

        foreach (var controller in new[] { typeof(TicketController), typeof(TicketsController), typeof(ObjectController), typeof(PersonController), typeof(UsersController), typeof(UserController), typeof(SettingsController) })
        {
            Assert.IsType(controller, scope.ServiceProvider.GetRequiredService(controller));
        }
    }
}
