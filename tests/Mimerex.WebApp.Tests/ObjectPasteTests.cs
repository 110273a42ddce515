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

        int copy = Convert.ToInt32(site.Scalar("SELECT intNodeId FROM dbo.tblNode WHERE lintParentId = @contoso AND lintClassId = 5", ("@contoso", contoso)));
        Assert.Equal("EliteDesk 800 G6", site.Scalar("SELECT Model FROM dbo.NodeCust WHERE NodeId = @copy", ("@copy", copy)));
        // as the object's properties list reads them (spNodeProperty)
        Assert.Equal("EliteDesk 800 G6", site.Scalar(
            "SELECT p.TextValue FROM dbo.vNodeProperty p JOIN dbo.tblKind k ON k.intKindId = p.KindId WHERE p.NodeId = @copy AND k.ColumnName = N'Model'", ("@copy", copy)));
    }
}
