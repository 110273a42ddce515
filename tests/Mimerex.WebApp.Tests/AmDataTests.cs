/*
 * Tests object and template commands against the registration's sample data on a fresh site. Each
 * test reads ids with raw SQL and adds any extra rows it needs. It then calls a controller or
 * service and checks either the rendered HTML, the returned file or the rows left in the database.
 */
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models.AM.Objects;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// What the objects' and templates' commands reach on a fresh database (Database/099_data.sql under the
/// registration's sample data): the move form, which names the special Groups object, the templates'
/// export, an object's attachments removed and an organization's own name.
/// </summary>
public class AmDataTests
{
    /// <summary>
    /// Same conversion as a parameterless scalar query. It also turns the decimal from
    /// SCOPE_IDENTITY() into an int.
    /// </summary>
    static int Id(ViewRendering site, string sql) => Convert.ToInt32(site.Scalar(sql));

    [Fact]
    public async Task MoveForm_OnAFreshDatabase_AsksTheDestination()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'");
        // The Groups object is the one hidden node of class 20003. The move form is expected to
        // name it.
        int groups = Id(site, "SELECT intNodeId FROM dbo.tblNode WHERE lintClassId = 20003 AND IsHidden = 1");

        var html = await site.RenderAsync<ObjectsController>(c => c.MovePost(new[] { pc1 }, null, false, false, null));

        // the destination typed in, empty while none is chosen
        Assert.Matches("<input(?=[^>]*name=\"DestId\")(?=[^>]*type=\"text\")(?=[^>]*value=\"\")", html);
        // The Groups id must open the comma-separated value list; other ids may follow the comma.
        Assert.Matches($"name=\"DestIdsForUserComputerInfoText\"[^>]*value=\"{groups},", html);
    }

    [Fact]
    public void TemplatesExport_AnswersTheTemplatesFile()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // The template of class 5 is the one exported; its XML is expected to name the class
        // Computer.
        int computer = Id(site, "SELECT intNodeId FROM dbo.tblNode WHERE lintClassId = 5 AND IsTemplate = 1");

        var result = site.Controller<ObjectTemplatesController>().Export(new DownloadObjectsModel { ObjectIds = new[] { computer }, IncludeSubtree = true });

        Assert.Equal("application/xml", result.ContentType);
        string xml = new StreamReader(result.FileStream).ReadToEnd();
        Assert.Contains("<ClassName>Computer</ClassName>", xml);
    }

    [Fact]
    public void RemovingTwoFilesOfOneDocument_FromAnObject_OnlyUnlinksTheDocument()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'");
        int document = Id(site, "INSERT dbo.tblDocument (Name) VALUES (N'Warranty'); SELECT SCOPE_IDENTITY()");
        // The trailing SELECT 0 gives Scalar a result to return from a batch that only inserts.
        site.Scalar("INSERT dbo.NodeDocument (lintNodeId, AMDocumentId) VALUES (@pc1, @document); SELECT 0", ("@pc1", pc1), ("@document", document));
        // Both files belong to the same document and the same object, so removing them touches a
        // single NodeDocument link.
        int first = Id(site, $"INSERT dbo.tDocument (AMDocumentId, NodeId, sDocument) VALUES ({document}, {pc1}, N'warranty.pdf'); SELECT SCOPE_IDENTITY()");
        int second = Id(site, $"INSERT dbo.tDocument (AMDocumentId, NodeId, sDocument) VALUES ({document}, {pc1}, N'invoice.pdf'); SELECT SCOPE_IDENTITY()");

        site.Controller<ObjectController>().RemoveAttachment(pc1, new[] { first, second });

        // Both file rows stay in tDocument; only the object's link to the document is removed.
        Assert.Equal(2, Id(site, $"SELECT COUNT(*) FROM dbo.tDocument WHERE AMDocumentId = {document}"));
        // No live link remains, so the document no longer shows on PC1.
        Assert.Equal(0, Id(site, $"SELECT COUNT(*) FROM dbo.NodeDocument WHERE AMDocumentId = {document} AND RemovedDate IS NULL"));
    }

    [Fact]
    public void OrganizationName_InheritedFromAnotherOrganization_IsNotTheOrganizationsOwn()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int contoso = Id(site, "SELECT nc.NodeId FROM dbo.NodeCust nc JOIN dbo.tblNode n ON n.intNodeId = nc.NodeId WHERE n.lintClassId = 51 AND nc.OrganizationName = N'Contoso (Sample)'");
        int bluegrid = Id(site, "SELECT nc.NodeId FROM dbo.NodeCust nc JOIN dbo.tblNode n ON n.intNodeId = nc.NodeId WHERE n.lintClassId = 51 AND nc.OrganizationName = N'Bluegrid Systems (Sample)'");
        // the organization type carries a description too; Bluegrid's organization name now comes from
        // Contoso, as an inherited value is kept
        site.Scalar(@"INSERT dbo.ClassKind (ClassId, KindId) SELECT 51, intKindId FROM dbo.tblKind WHERE intKindCode = 42;
            INSERT dbo.NodeColumnInheritance (NodeId, KindId, InheritedFromNodeId) SELECT @bluegrid, intKindId, @contoso FROM dbo.tblKind WHERE intKindCode = 48;
            UPDATE dbo.NodeCust SET OrganizationName = N'Contoso (Sample)' WHERE NodeId = @bluegrid; SELECT 0", ("@bluegrid", bluegrid), ("@contoso", contoso));

        // Contoso's name is its own and comes back. Bluegrid's is inherited, so the service
        // answers null for it even though NodeCust holds the same text.
        Assert.Equal("Contoso (Sample)", new Service.AM.ObjectService().GetAmOrganizationName(contoso));
        Assert.Null(new Service.AM.ObjectService().GetAmOrganizationName(bluegrid));
    }
}
