using Mimerex.WebApp.Controllers.Admin;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The site's common screens, rendered behind the licence check through ViewRendering.
/// </summary>
public class CommonViewsTests
{
    [Fact]
    public async Task LicencePage_RendersInTheLayout()
    {
        using var site = new ViewRendering();

        var html = await site.RenderAsync<LicenseController>(c => c.Index());

        Assert.Contains("<title>License</title>", html);
        Assert.Contains("href=\"/\"", html);
    }
}
