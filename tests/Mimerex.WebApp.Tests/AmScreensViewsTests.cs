using System.IO.Compression;
using System.Text;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.AM.Object;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Xunit;
using ApiDocumentService = Mimerex.API.AM.Service.Interfaces.IAMDocumentService;
using ApiObjectService = Mimerex.API.AM.Service.Interfaces.IObjectService;
using tDocument = Mimerex.WebApp.Models.Database.tDocument;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The asset management screens that show one thing's data (the relations map, scan loading, the
/// licences list and picker, a licence's and a document's tabs, the vendor address and print outcome
/// forms), rendered behind the licence check through ViewRendering, on a fresh database holding the
/// sample data the first registration makes, seen by a member of the administrators' and asset
/// administrators' groups.
/// </summary>
public class AmScreensViewsTests
{
    static ViewRendering NewSite()
    {
        var site = new ViewRendering();
        // as the first registration leaves its person: in the administrators' and asset administrators' groups
        site.Scalar(@"INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) SELECT @person, iRoleId FROM dbo.tRole WHERE RoleBehaviorId IN (3, 8) OR bRoleEveryone = 1;
            EXEC dbo.spUpdateHdSectionRightsCache; SELECT 0", ("@person", site.PersonId));
        Mimerex.API.Common.PersonRights.ClearUserRightsCache(site.PersonId);
        SampleData.InsertSampleData(site.PersonId);
        return site;
    }

    static int Id(ViewRendering site, string sql) => Convert.ToInt32(site.Scalar(sql));

    static int SampleLicence(ViewRendering site) => Id(site, "SELECT intLicHistId FROM dbo.tblLicHist WHERE txtLicName LIKE N'Windows 11 Pro%'");

    [Fact]
    public async Task RelationsMapPage_DrawsTheLinkedObject()
    {
        using var site = NewSite();
        var objects = site.Get<ApiObjectService>();
        int first = objects.Create(1, "PC-Alpha-4711", null, site.PersonId);
        int second = objects.Create(1, "PC-Beta-4712", null, site.PersonId);
        // a link type and the first object linked to the second, as the link type editor and the link form save them
        var relations = new Mimerex.WebApp.Service.AM.ObjectRelationService();
        var linkType = new NodeRelationType { BeginName = "Connected to" };
        relations.CreateOrUpdateType(linkType, null);
        Mimerex.API.AM.ObjectRelation.Create(first, second, linkType.id, site.PersonId);

        var html = await site.RenderAsync<LinkDiagramController>(c => c.IndexAsync(first, ObjectLinkDiagramModel.MapViewType.General, linkType.id.ToString(), null, null, null, CancellationToken.None));

        Assert.Contains("PC-Alpha-4711", html);
        Assert.Matches("<div id=\"cy\"[^>]*PC-Beta-4712", html);
        Assert.DoesNotContain("ChoosenRelationTypes", html);
    }

    [Fact]
    public async Task LoadingScans_ListsTheScanAndShowsWhatWasLoaded()
    {
        using var site = NewSite();
        int folder = Id(site, "SELECT TOP 1 n.lintParentId FROM dbo.tblNode n JOIN dbo.tblClass c ON c.intClassId = n.lintClassId WHERE c.bComputer = 1 AND n.IsActive = 1 ORDER BY n.intNodeId");
        // an agent's hardware scan file as 012's ScanService writes it: gzipped camel-case JSON
        var json = """
            { "formatVersion": 1,
              "scanInfo": { "date": "2026-12-01T08:00:00Z", "type": "Hw", "isFullSwScan": false, "swInclude": "", "swExclude": "" },
              "computerInfo": { "mimerexAgentDeviceId": "", "hostname": "WS-SCAN-0815", "biosSerialNumber": "", "macAddresses": [], "model": "", "chassisTypeId": 0, "domain": "", "scanId": 0 },
              "hardware": { "wmiClasses": [ { "__class": "Win32_ComputerSystem", "name": "WS-SCAN-0815" } ] } }
            """;
        var gzip = new MemoryStream();
        using (var zip = new GZipStream(gzip, CompressionLevel.SmallestSize, true)) zip.Write(Encoding.UTF8.GetBytes(json));
        var directoryId = Guid.NewGuid();
        site.Get<ITemporaryDocumentsStore>().Add(directoryId, new tDocument(0, "WS-SCAN-0815_hw.scan", "application/octet-stream", gzip.ToArray()), new MemoryStream(gzip.ToArray()));

        var preload = await site.RenderAsync<LoadScanController>(c => c.PreLoad(directoryId, folder));
        // Load stops at the licence's computer count (the key-less licence gives no asset module to read
        // it from): the model it shows, the form's fields as PreLoad posts them, rendered as it renders it.
        var posted = new LoadScanViewModel
        {
            ParentObjectId = folder, StoreDirectoryId = directoryId,
            ScanInfos = [new ScanInfo { FileName = "WS-SCAN-0815_hw.scan", Status = ScanInfo.LoadStatus.OK, ComputerName = "WS-SCAN-0815", Load = true }]
        };
        var loaded = await site.RenderAsync<LoadScanController>(c => c.View("~/Views/LoadScan/Load.cshtml", posted));

        Assert.Matches("<td>WS-SCAN-0815_hw.scan</td>\\s*<td>WS-SCAN-0815</td>", preload);
        Assert.Matches("<input checked=\"checked\"[^>]*name=\"ScanInfos\\[0\\].Load\"", preload);
        Assert.Matches("<td>WS-SCAN-0815_hw.scan</td>\\s*<td>WS-SCAN-0815</td>\\s*<td>Ok</td>", loaded);
        Assert.DoesNotContain("StoreDirectoryId</dt>", loaded);
    }

    [Fact]
    public async Task LicencesPage_ShowsTheComputersLicences()
    {
        using var site = NewSite();
        int computer = Id(site, "SELECT TOP 1 i.NodeId FROM dbo.tblLicHistItem i JOIN dbo.tblLicHist h ON h.intLicHistId = i.lintLicHistId WHERE h.txtLicName LIKE N'Windows 11 Pro%'");
        string name = (string)site.Scalar("SELECT txtName FROM dbo.tblNode WHERE intNodeId = @id", ("@id", computer));

        var html = await site.RenderAsync<SoftwareLicensesController>(c => c.Index(computer, null));

        // (the grid's rows are the licences the person may read, which needs the software asset management module)
        Assert.Contains($">{name}</a>", html);
        Assert.Contains($"&quot;objectId&quot;:&quot;{computer}&quot;", html);
        Assert.DoesNotContain("IsObjectComputer", html);
    }

    [Fact]
    public async Task LicenceTabs_ShowTheLicenceItsAssignmentsAndItsDocumentsGrid()
    {
        using var site = NewSite();
        int licence = SampleLicence(site);
        // GetDetailContent, and the licence model it loads (License.GetById), need the software asset
        // management module (no key passes it): the tabs' models built around the sample licence's name.
        var model = new Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseModel
        {
            Id = licence, LicenseName = (string)site.Scalar("SELECT txtLicName FROM dbo.tblLicHist WHERE intLicHistId = @id", ("@id", licence))
        };
        var general = await site.RenderAsync<SoftwareLicenseController>(c => c.PartialView("~/Views/AM/SoftwareLicense/Detail/_General.cshtml", new Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseGeneralTabModel(model, false)));
        var assignment = await site.RenderAsync<SoftwareLicenseController>(c => c.PartialView("~/Views/AM/SoftwareLicense/Detail/_Assignment.cshtml", new Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseAssignmentTabModel(model)));
        var attachments = await site.RenderAsync<SoftwareLicenseController>(c => c.PartialView("~/Views/AM/SoftwareLicense/Detail/_Attachments.cshtml", new Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseAttachmentsTabModel(model, true)));

        Assert.Matches("<dd>Windows 11 Pro[^<]*</dd>", general);
        Assert.DoesNotContain("ShowOrganizationField", general);
        Assert.Equal(Id(site, $"SELECT COUNT(*) FROM dbo.tblLicHistItem WHERE lintLicHistId = {licence}"), System.Text.RegularExpressions.Regex.Matches((string)(await GridPage.FirstSelectAsync(site, assignment))["rowsHtml"]!, "data-key=").Count);
        Assert.Contains($"&quot;EntityId&quot;:&quot;{licence}&quot;", attachments);
        Assert.DoesNotContain(">CanModify<", assignment + attachments);
    }

    [Fact]
    public async Task LicenceSelector_ShowsTheProductsLicencesGrid()
    {
        using var site = NewSite();
        int product = Id(site, "SELECT intProductId FROM dbo.tblProduct WHERE FullName LIKE N'Windows 11 Pro%'");
        string computers = string.Join(",", Id(site, "SELECT MIN(n.intNodeId) FROM dbo.tblNode n JOIN dbo.tblClass c ON c.intClassId = n.lintClassId WHERE c.bComputer = 1"),
            Id(site, "SELECT MAX(n.intNodeId) FROM dbo.tblNode n JOIN dbo.tblClass c ON c.intClassId = n.lintClassId WHERE c.bComputer = 1"));

        var html = await site.RenderAsync<ObjectController>(c => c.AssignLicenseSelector(product, computers, true, false));

        Assert.Contains($"data-product-id=\"{product}\"", html);
        Assert.Contains("class=\"alvaogrid\"", html);
        Assert.DoesNotContain("MultipleSelection", html);
    }

    [Fact]
    public async Task DocumentTabs_ShowTheDocumentItsObjectsAndLicences()
    {
        using var site = NewSite();
        int computer = site.Get<ApiObjectService>().Create(1, "PC-Alpha-4711", null, site.PersonId);
        // a folder for objects' and licences' documents and a document in it, as their forms save them
        var folder = new DocumentFolder { Name = "Handovers", Objects = true, SwLicenses = true };
        site.Get<Mimerex.WebApp.Service.AM.Interfaces.IDocumentFolderService>().UpdateOrCreateDocumentFolder(folder);
        int document = site.Get<ApiDocumentService>().CreateOrUpdate(new Mimerex.API.AM.Model.AMDocumentsModel
        {
            Ids = "", Type = 1, Name = "Invoice 2026-17", IdNumber = "DOC-4711", DocumentFolder = folder.id,
            Objects = [computer], Licenses = [SampleLicence(site)], AttachmentsList = Array.Empty<Mimerex.API.Common.Model.IAttachment>()
        });

        var header = await site.RenderAsync<AMDocumentController>(c => c.GetDetailHeader(document, "general"));
        var general = await site.RenderAsync<AMDocumentController>(c => c.GetDetailContent(document, "general"));
        var objects = (string)(await GridPage.FirstSelectAsync(site, await site.RenderAsync<AMDocumentController>(c => c.GetDetailContent(document, "objects"))))["rowsHtml"]!;
        // The licences tab is offered only with the software licences module (no key passes it): its
        // model as the action builds it, rendered as the action renders it.
        var tab = new AMDocumentLicensesTabModel(new AMDocumentDetailInfoModel(document, site.Get<Mimerex.WebApp.Service.AM.Interfaces.IAMDocumentService>()));
        var licences = await site.RenderAsync<AMDocumentController>(c => c.PartialView(tab.Path, tab));

        Assert.Contains("Invoice 2026-17", header);
        Assert.Contains($"data-text=\"/AMDocument?id={document}\"", header);
        Assert.Matches("<dd>DOC-4711</dd>", general);
        Assert.Matches("<dd>Handovers</dd>", general);
        Assert.DoesNotContain("DocumentFolderName", general);
        Assert.Contains("PC-Alpha-4711", objects);
        Assert.Contains($"&quot;amDocumentId&quot;:&quot;{document}&quot;", licences);
    }

    [Fact]
    public async Task AddressForm_ShowsTheVendorsAddressInItsFields()
    {
        using var site = NewSite();

        var html = await site.RenderAsync<CompanyController>(c => c.Address("{\"Address1\":\"1 Contoso Way\",\"City\":\"Redmond\",\"ZIP\":\"98052\"}"));

        Assert.Matches("<input[^>]*name=\"Address1\"[^>]*value=\"1 Contoso Way\"", html);
        Assert.Matches("<input[^>]*name=\"ZIP\"[^>]*value=\"98052\"", html);
        Assert.DoesNotContain("<dt>", html);
    }

    [Fact]
    public async Task AutomaticAssignmentForm_ShowsTheFilter()
    {
        using var site = NewSite();

        var html = await site.RenderAsync<SoftwareLicenseController>(c => c.AutomaticAssignment("WS-*"));

        Assert.Matches("<input[^>]*name=\"Filter\"[^>]*value=\"WS-\\*\"", html);
    }

    [Fact]
    public async Task PrintOutcome_ShowsItsHeadlineAndWarning()
    {
        using var site = NewSite();

        var html = await site.RenderAsync<PrintController>(c => c.PrintSuccessful(ObjectsPrintModel.TransferConfirmType.Electronic, false));

        Assert.Contains("Protocol created but not sent", html);
        Assert.Matches("<fluent-message-bar intent=\"warning\">User does not have email set", html);
        Assert.DoesNotContain("ShowWarning", html);
    }
}
