using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models.AM.Object;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The client script a page rendered behind the licence check (ViewRendering) loads, as a browser takes
/// it from the site's wwwroot: the layout's bundles and the page's own, as bundleconfig.json lists their
/// files, and the Fluent UI web components module that site.js imports.
/// </summary>
public class ClientScriptTests
{
    [Fact]
    public async Task RelationsMapPage_LoadsTheDiagramScriptAndFluentUiFromWwwroot()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int server1 = Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'Server1 (Sample)'"));
        string webRoot = site.Get<IWebHostEnvironment>().WebRootPath;

        var html = await site.RenderAsync<LinkDiagramController>(c => c.IndexAsync(server1, ObjectLinkDiagramModel.MapViewType.General, "1,2,4,7", null, null, null, CancellationToken.None));

        var scripts = Regex.Matches(html, "<script src=\"([^\"?]+\\.js)").Select(m => m.Groups[1].Value).ToList();
        Assert.All(scripts, src => Assert.True(File.Exists(Path.Combine(webRoot, src.TrimStart('/'))), src + " is not in wwwroot"));
        Assert.Matches("<script src=\"/lib/cytoscape.min.js\"></script>\\s*<script src=\"/js/linkdiagram.js\"></script>\\s*<script>\\$\\('#cy'\\)\\.linkDiagram\\(", html);
        Assert.Contains("/js/site.js", scripts);
        string fluent = Regex.Match(File.ReadAllText(Path.Combine(webRoot, "js", "site.js")), @"import\(AppBase \+ '([^']+)'\)").Groups[1].Value;
        Assert.True(File.Exists(Path.Combine(webRoot, fluent)), "site.js imports " + fluent);
    }
}
