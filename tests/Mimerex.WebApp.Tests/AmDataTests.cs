using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models.AM.Objects;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// What the objects' and templates' commands reach on a fresh database (Database/099_data.sql under the
/// registration's sample data): the move form, which names the special Groups object, and the templates'
/// export.
/// </summary>
public class AmDataTests
{
    static int Id(ViewRendering site, string sql) => Convert.ToInt32(site.Scalar(sql));

    [Fact]
    public async Task MoveForm_OnAFreshDatabase_AsksTheDestination()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'");
        int groups = Id(site, "SELECT intNodeId FROM dbo.tblNode WHERE lintClassId = 20003 AND IsHidden = 1");

        var html = await site.RenderAsync<ObjectsController>(c => c.MovePost(new[] { pc1 }, null, false, false, null));

        // the destination typed in, empty while none is chosen
        Assert.Matches("<input(?=[^>]*name=\"DestId\")(?=[^>]*type=\"text\")(?=[^>]*value=\"\")", html);
        Assert.Matches($"name=\"DestIdsForUserComputerInfoText\"[^>]*value=\"{groups},", html);
    }

    [Fact]
    public void TemplatesExport_AnswersTheTemplatesFile()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int computer = Id(site, "SELECT intNodeId FROM dbo.tblNode WHERE lintClassId = 5 AND IsTemplate = 1");

        var result = site.Controller<ObjectTemplatesController>().Export(new DownloadObjectsModel { ObjectIds = new[] { computer }, IncludeSubtree = true });

        Assert.Equal("application/xml", result.ContentType);
        string xml = new StreamReader(result.FileStream).ReadToEnd();
        Assert.Contains("<ClassName>Computer</ClassName>", xml);
    }
}
