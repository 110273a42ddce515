/*
 * The tests use the registration's sample data to open asset screens through their controllers and
 * check the sample values in the HTML or JSON. Id runs a query returning one number, and Pc1 uses
 * it to find the sample computer by its host name. Grid screens are rendered, and
 * GridPage.FirstSelectAsync then fetches their first rows. Two tests first add records (licence
 * coverage, a document folder and a document) through the same services the site uses.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Xunit;
using ApiDocumentService = Mimerex.API.AM.Service.Interfaces.IAMDocumentService;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The registration's sample assets on a fresh site (FreshSiteRecordsTests.Registered): their properties,
/// links, licences and a licence's documents, through the screens that show them.
/// </summary>
public class SampleAssetsTests
{
    static int Id(ViewRendering site, string sql) => Convert.ToInt32(site.Scalar(sql));

    static int Pc1(ViewRendering site) => Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'");

    [Fact]
    public async Task SampleComputersSupplier_OpensForEditingWithItsValue()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Pc1(site);
        int kind = Id(site, "SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 38");
        // The property row is given as JSON with the node, its kind, the data type, the column and
        // the edit flag.
        string row = $"{{\"NodeId\":{pc1},\"KindId\":{kind},\"KindDataTypeId\":1,\"Name\":\"Supplier\",\"ColumnName\":\"Supplier\",\"CanModify\":true}}";

        var html = await site.RenderAsync<ObjectController>(c => c.EditPropertyValue(row));

        Assert.Contains("Vesna IT Distribution (Sample)", html);
        // The editor must show the stored supplier and post back to the same action.
        Assert.Contains("action=\"/Object/EditPropertyValue\"", html);
    }

    [Fact]
    public async Task LinkDiagram_DrawsTheSampleServersLinks()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int server1 = Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'Server1 (Sample)'");

        // The link types are passed as one comma-separated string.
        var html = await site.RenderAsync<LinkDiagramController>(c => c.IndexAsync(server1, ObjectLinkDiagramModel.MapViewType.General, "1,2,4,7", null, null, null, CancellationToken.None));

        // "[^>]*" cannot pass a ">", so the names and link label must be inside the diagram
        // element's opening tag.
        Assert.Matches("<div id=\"cy\"[^>]*N1 \\(Sample\\)", html);
        Assert.Matches("<div id=\"cy\"[^>]*Archive storage \\(Sample\\)", html);
        Assert.Matches("<div id=\"cy\"[^>]*Connected to", html);
    }

    [Fact]
    public void LinkDiagramHealthRefresh_GivesTheSampleServersData()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int server1 = Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'Server1 (Sample)'");

        // One id in, so exactly one vertex is expected, with the id as a string.
        var result = (Microsoft.AspNetCore.Mvc.JsonResult)site.Controller<LinkDiagramController>().RefreshHealth([server1]);
        var vertices = ((IEnumerable<LinkDiagramDataVertex>)result.Value!).ToList();

        Assert.Equal(server1.ToString(), Assert.Single(vertices).id);
    }

    [Fact]
    public async Task LicencePicker_ListsTheProductsLicencesForASampleComputer()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int product = Id(site, "SELECT intProductId FROM dbo.tblProduct WHERE FullName LIKE N'Windows 11 Pro%'");
        int pc1 = Pc1(site);
        // which licences cover which installed products, as the service's database maintenance refreshes it
        site.Get<Mimerex.API.Common.Repository.Interfaces.IDbMaintenanceRepository>().AmRefreshLicProductCoverage();

        var html = await site.RenderAsync<ObjectController>(c => c.AssignLicenseSelector(product, pc1.ToString(), false, false));
        // The page only holds the grid's shell; its rows come from the grid's first fetch.
        var rows = (string)(await GridPage.FirstSelectAsync(site, html))["rowsHtml"]!;

        Assert.Contains("Windows 11 Pro", rows);
    }

    [Fact]
    public async Task LicenceAttachments_ListTheLicencesDocumentWithItsKind()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int licence = Id(site, "SELECT intLicHistId FROM dbo.tblLicHist WHERE txtLicName LIKE N'Windows 11 Pro%'");
        // a folder for licences' documents and an invoice of the licence in it, as their forms save them
        var folder = new DocumentFolder { Name = "Invoices", SwLicenses = true };
        // The folder's id is read after this save, so the document below is filed in the saved
        // folder.
        site.Get<Mimerex.WebApp.Service.AM.Interfaces.IDocumentFolderService>().UpdateOrCreateDocumentFolder(folder);
        // An empty Ids and no attachments make this a new document linked to the one licence.
        site.Get<ApiDocumentService>().CreateOrUpdate(new Mimerex.API.AM.Model.AMDocumentsModel
        {
            Ids = "", Type = 1, Name = "Invoice 2026-17", IdNumber = "DOC-4711", DocumentFolder = folder.id,
            Licenses = [licence], AttachmentsList = Array.Empty<Mimerex.API.Common.Model.IAttachment>()
        });
        var model = new SoftwareLicenseModel { Id = licence, LicenseName = "Windows 11 Pro" };

        // The attachments partial is rendered directly, with a model carrying only the licence's
        // id and name.
        var html = await site.RenderAsync<SoftwareLicenseController>(c => c.PartialView("~/Views/AM/SoftwareLicense/Detail/_Attachments.cshtml", new SoftwareLicenseAttachmentsTabModel(model, true)));
        var rows = (string)(await GridPage.FirstSelectAsync(site, html))["rowsHtml"]!;

        // The row shows the number and name joined by a space, and the document of Type 1 under
        // the kind Invoice.
        Assert.Contains("DOC-4711 Invoice 2026-17", rows);
        Assert.Contains(">Invoice<", rows);
    }
}
