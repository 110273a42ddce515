/*
 * Hosts the web app's precompiled Razor views on an in-memory test server. The content and web
 * roots point at the web app's project folder, found by walking up to the solution file, and a
 * test-only controller renders the not-found view with a fixed model. One test renders that view
 * through the layout and checks the bundle tags and model values. The other checks the path each
 * compiled view is registered under.
 */
using System.Net;
using System.Reflection;
using BundlerMinifier.TagHelpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Razor.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.WebApp;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Xunit;

namespace Mimerex.Views.Tests;

/// <summary>
/// The web app's compiled views, served by MVC from the web app's folder (its bundleconfig.json
/// and wwwroot), the way the site finds them by path.
/// </summary>
public class ViewsTests
{
    private static readonly Assembly WebApp = typeof(CustomErrorModel).Assembly;

    [Fact]
    public async Task ErrorPage_RendersInTheLayoutWithItsBundles()
    {
        await using var app = await StartAsync();
        var client = app.GetTestClient();

        var response = await client.GetAsync("/ErrorPage/Missing");
        var html = await response.Content.ReadAsStringAsync();

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // the layout, with the bundles bundleconfig.json expands to their input files
        Assert.Contains("<link rel=\"stylesheet\" href=\"/css/site.css\" />", html);
        Assert.Contains("<script src=\"/js/site.js\"></script>", html);
        // the error view and its model
        Assert.Contains("(404)", html);
        Assert.Contains("Operation ID: op-1", html);
    }

    [Fact]
    public void EachCompiledView_IsRegisteredUnderThePathItsClassNames()
    {
        var items = new RazorCompiledItemLoader().LoadItems(WebApp);

        Assert.NotEmpty(items);
        foreach (var item in items)
        {
            // When a view class carries Identifier metadata, the loader must have registered it
            // under that same path.
            var identifier = item.Type.GetCustomAttributes<RazorCompiledItemMetadataAttribute>()
                .SingleOrDefault(a => a.Key == "Identifier")?.Value;
            // a class without the metadata is registered under the path its callers use
            if (identifier != null)
                Assert.Equal(identifier, item.Identifier);
        }
        // No two views may share an identifier when case is ignored, so each path resolves to one
        // view.
        Assert.Equal(items.Count, items.Select(i => i.Identifier).Distinct(StringComparer.OrdinalIgnoreCase).Count());
        Assert.Contains(items, i => i.Identifier == "/Views/Shared/_Layout.cshtml");
        Assert.Contains(items, i => i.Identifier == "/Views/_ViewStart.cshtml");
    }

    private static async Task<WebApplication> StartAsync()
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ContentRootPath = WebAppFolder(),
            WebRootPath = Path.Combine(WebAppFolder(), "wwwroot"),
            EnvironmentName = "Production",
        });
        builder.WebHost.UseTestServer();
        builder.Services.AddBundles();
        builder.Services.AddControllersWithViews()
            .ConfigureApplicationPartManager(apm =>
            {
                // The default parts are cleared so that only this test assembly's controllers and
                // the web app's compiled views are discovered.
                apm.ApplicationParts.Clear();
                apm.ApplicationParts.Add(new AssemblyPart(typeof(ErrorPageController).Assembly));
                apm.ApplicationParts.Add(new CompiledRazorAssemblyPart(WebApp));
            });
        var app = builder.Build();
        // The route has no defaults, so /ErrorPage/Missing maps straight to
        // ErrorPageController.Missing.
        app.MapControllerRoute("default", "{controller}/{action}");
        await app.StartAsync();
        return app;
    }

    private static string WebAppFolder()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder to the directory holding the solution file. If none
        // holds it, dir ends null and the access below throws.
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Mimerex.sln")))
            dir = dir.Parent;
        return Path.Combine(dir!.FullName, "017_MimerexWebApp");
    }
}

public class ErrorPageController : Microsoft.AspNetCore.Mvc.Controller
{
    /// <summary>
    /// The view is named by an app-relative path, so it is found in the web app's Views/Error
    /// folder regardless of this controller's name. op-1 is the value the render test asserts.
    /// </summary>
    public IActionResult Missing() => View("~/Views/Error/NotFound.cshtml",
        new CustomErrorModel(new CustomHttpException(HttpStatusCode.NotFound), "Home", "Error", "op-1", "/missing"));
}
