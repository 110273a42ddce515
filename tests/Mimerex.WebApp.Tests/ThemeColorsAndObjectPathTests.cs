/*
 * Checks two small endpoints on a fresh database. ThemeController's Colors action must return a
 * CSS style sheet that holds the themes' palettes. ObjectController's GetParentName must return a
 * computer's parent as JSON, with the parent's name and a link to its detail page, after the
 * signed-in person has been made an asset administrator.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.Common;
using Xunit;
using ApiObjectService = Mimerex.API.AM.Service.Interfaces.IObjectService;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The site's colour themes' style sheet and an object's path of parents, answered behind the licence
/// check on a fresh database.
/// </summary>
public class ThemeColorsAndObjectPathTests
{
    [Fact]
    public void ThemeColors_GiveEachThemesPalette()
    {
        using var site = new ViewRendering();

        var css = Assert.IsType<ContentResult>(site.Get<ThemeController>().Colors());

        // The content type must be text/css so a browser applies the sheet, and two palette
        // colours are checked as text.
        Assert.Equal("text/css", css.ContentType);
        Assert.Contains("--primary-color: #0F6CBD;", css.Content);
        Assert.Contains("#bc2f32", css.Content);
    }

    [Fact]
    public void ObjectPath_LinksEachParentToItsDetail()
    {
        using var site = new ViewRendering();
        // as the asset administrators' group holds the signed-in person (they see every object)
        site.Scalar("INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) SELECT @person, iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 8; SELECT 0", ("@person", site.PersonId));
        // Rights cached for the person are cleared so the group membership just inserted is read.
        Mimerex.API.Common.PersonRights.ClearUserRightsCache(site.PersonId);
        var objects = site.Get<ApiObjectService>();
        int room = objects.Create(1, "Lab room", null, site.PersonId);
        // The computer is created with the room as its parent, giving a path with one parent to
        // check.
        int computer = objects.Create(1, "PC-Lab-01", room, site.PersonId);
        var controller = site.Get<ObjectController>();
        controller.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, new RouteData(), new ControllerActionDescriptor()));

        // The JsonResult's value is serialized with Newtonsoft so its property names and values
        // can be matched as text.
        var path = Newtonsoft.Json.JsonConvert.SerializeObject(Assert.IsType<JsonResult>(controller.GetParentName(computer)).Value);

        Assert.Contains("\"name\":\"Lab room\"", path);
        Assert.Contains($"\"url\":\"/Object/Index/{room}\"", path);
    }
}
