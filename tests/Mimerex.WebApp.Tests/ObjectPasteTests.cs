using Mimerex.WebApp.Controllers.AM;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The objects tree's paste (Object/Paste, as its script posts it) on a registered site with sample data.
/// </summary>
public class ObjectPasteTests
{
    [Fact]
    public void Paste_StoresTheCopyWithItsSourcesPropertyValues()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'"));
        int contoso = Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.NodeCust WHERE OrganizationName = N'Contoso (Sample)'"));

        site.Controller<ObjectController>().Paste(pc1, contoso);

        Assert.Equal("EliteDesk 800 G6", site.Scalar(
            "SELECT c.Model FROM dbo.tblNode n JOIN dbo.NodeCust c ON c.NodeId = n.intNodeId WHERE n.lintParentId = @contoso AND n.lintClassId = 5", ("@contoso", contoso)));
    }
}
