using Microsoft.Extensions.DependencyInjection;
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
        using var site = new ViewRendering();

        foreach (var controller in new[] { typeof(TicketController), typeof(TicketsController), typeof(ObjectController), typeof(PersonController), typeof(UsersController), typeof(UserController), typeof(SettingsController) })
        {
            Assert.IsType(controller, site.Services.GetRequiredService(controller));
        }
    }
}
