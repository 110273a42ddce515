using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.Admin;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The C# the administration lists' commands reach, through the site's own controllers
/// behind the licence check: what a selection needs from a grid's rows and what a command posts.
/// </summary>
public class AdminAmCommandsTests
{
    [Fact]
    public async Task DetectProfiles_RowsCarryTheProfileAsTheirKey()
    {
        // the grid's callback lets the administrators' roles read the list
        using var site = FreshSiteRecordsTests.Registered();

        var page = await site.RenderAsync<DetectProfilesController>(c => c.Index());
        var rows = (string)(await GridPage.FirstSelectAsync(site, page))["rowsHtml"]!;

        // the selection (highlight, its detail, deleteDetectProfile) is kept by the rows' keys
        int id = Convert.ToInt32(site.Scalar("SELECT MIN(id) FROM dbo.DetectProfile"));
        Assert.Contains($"<tr data-key=\"{id}\"", rows);
    }

    [Fact]
    public void ApplicationsUpload_ImportsThePackageWithItsSettings()
    {
        using var site = new ViewRendering();
        const string package = """
            <?xml version="1.0" encoding="utf-8"?>
            <MimerexApplication ModelVersion="1">
              <Applications>
                <Application id="0">
                  <Name>Inventory helper</Name>
                  <Description>Scripts for the inventory</Description>
                  <Version>1</Version>
                  <AdvancedSettings />
                  <Scripts />
                </Application>
              </Applications>
            </MimerexApplication>
            """;
        var bytes = Encoding.UTF8.GetBytes(package);
        var file = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "app.xml");

        // the handler importApplication/uploadApplication posts the chosen file here
        var answer = Assert.IsType<JsonResult>(site.Controller<ApplicationsController>().Upload(file));

        Assert.Contains("success = True", answer.Value!.ToString());
        Assert.Equal("Inventory helper", site.Scalar("SELECT Name FROM Apps.App"));
    }
}
