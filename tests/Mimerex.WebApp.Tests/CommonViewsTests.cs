using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.Common;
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

    [Fact]
    public async Task PersonProfile_ShowsThePersonWithTheTabsAndTheGeneralTabsValues()
    {
        using var site = new ViewRendering();
        site.Scalar("UPDATE dbo.tPerson SET sPersonEmail = @mail, sPersonDepartment = @department WHERE iPersonId = @id",
            ("@mail", "tess@example.test"), ("@department", "Quality Lab"), ("@id", site.PersonId));

        var page = await site.RenderAsync<PersonController>(c => c.Detail(site.PersonId, null, null, null, false));
        var header = await site.RenderAsync<PersonController>(c => c.GetDetailHeader(site.PersonId, "general", null, null));
        var general = await site.RenderAsync<PersonController>(c => c.GetDetailContentAsync(site.PersonId, "general", null, null, false));

        Assert.Contains("Tess Tester", page);
        Assert.Contains($"/Person/GetDetailContent/{site.PersonId}?tab=general", page);
        Assert.Contains("tab-name=\"general\"", header);
        Assert.Contains("mailto:tess@example.test", general);
        Assert.Contains("Quality Lab", general);
    }

    [Fact]
    public async Task PersonSettings_LinksEachSettingsPage()
    {
        using var site = new ViewRendering();

        var html = await site.RenderAsync<PersonController>(c => c.Settings());

        Assert.Contains("href=\"/Person/Localization\"", html);
        Assert.Contains("href=\"/Person/Display\"", html);
        Assert.Contains("href=\"/Person/SettingsBackup\"", html);
    }
}
