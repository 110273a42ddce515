using System.Text;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models.AM.Object.Detail;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Service.AM.Object.TabDetails.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM.Object;
using Xunit;
using ApiObjectService = Mimerex.API.AM.Service.Interfaces.IObjectService;
using ApiDocumentService = Mimerex.API.AM.Service.Interfaces.IAMDocumentService;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The asset management screens, rendered behind the licence check through ViewRendering, on a fresh
/// database holding two objects made through the product's own object service, seen by an asset
/// administrator.
/// </summary>
public class AmViewsTests
{
    sealed class AmSite : IDisposable
    {
        public ViewRendering Site { get; } = new ViewRendering();
        public int RecycleBin { get; }
        public int First { get; }
        public int Second { get; }
        public int KindId { get; }

        public AmSite()
        {
            // What an installed database holds besides Database/'s own rows: the signed-in person in the asset
            // administrators' group, a text property kind of the computers that the group may change, with a value
            // on the first object. The recycle bin is the one Database/ makes.
            RecycleBin = Convert.ToInt32(Site.Scalar("SELECT intNodeId FROM dbo.tblNode WHERE lintClassId = 2 AND IsHidden = 1"));
            int role = Convert.ToInt32(Site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 8"));
            Site.Scalar("INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) VALUES (@person, @role); SELECT 0", ("@person", Site.PersonId), ("@role", role));
            // as the group editor does after a membership change (the rights are cached per person id)
            Mimerex.API.Common.PersonRights.ClearUserRightsCache(Site.PersonId);
            KindId = Convert.ToInt32(Site.Scalar("INSERT dbo.tblKind (txtName, KindDataTypeId, ColumnName) OUTPUT INSERTED.intKindId VALUES (N'Inventory number', 1, N'InventoryNumber')"));
            Site.Scalar(@"INSERT dbo.ClassKind (KindId, ClassId) VALUES (@kind, 1);
                INSERT dbo.KindRight (KindId, ClassId, RoleId, CanRead, CanModify) VALUES (@kind, NULL, @role, 1, 1); SELECT 0", ("@kind", KindId), ("@role", role));
            var objects = Site.Get<ApiObjectService>();
            First = objects.Create(1, "PC-Alpha-4711", null, Site.PersonId);
            Second = objects.Create(1, "PC-Beta-4712", null, Site.PersonId);
            Site.Scalar(@"INSERT dbo.tblProperty (lintNodeId, lintKindId, txtValue) VALUES (@node, @kind, N'INV-0815');
                EXEC dbo.spUpdateNodeCust_Subtree @node; SELECT 0", ("@node", First), ("@kind", KindId));
        }

        public string PropertyRow => $"{{\"NodeId\":{First},\"KindId\":{KindId},\"KindDataTypeId\":1,\"Name\":\"Inventory number\",\"ColumnName\":\"InventoryNumber\",\"CanModify\":true}}";

        public void Dispose() => Site.Dispose();
    }

    [Fact]
    public async Task ObjectsPage_ShowsTheObjects()
    {
        using var am = new AmSite();

        var html = await am.Site.RenderAsync<ObjectsController>(c => c.SearchTree("PC-", true, false, null, false, ObjectTreePurpose.Default, false));

        Assert.Contains("PC-Alpha-4711", html);
        Assert.Contains("PC-Beta-4712", html);
        Assert.Contains($"Object/Index/{am.First}", html);
    }

    [Fact]
    public async Task ObjectDetail_ShowsItsHeaderAndTabs()
    {
        using var am = new AmSite();

        var header = await am.Site.RenderAsync<ObjectController>(c => c.GetDetailHeader(am.First, "property", "object", Mimerex.WebApp.Models.Detail.DetailTabMode.None, false));
        var properties = await am.Site.RenderAsync<ObjectController>(c => c.GetDetailContent(am.First, "property", "object", Mimerex.WebApp.Models.Detail.DetailTabMode.None));

        Assert.Contains("PC-Alpha-4711", header);
        Assert.Contains($"data-object-id=\"{am.First}\"", properties);
    }

    [Fact]
    public async Task RelationsMap_DrawsTheLinkedObject()
    {
        using var am = new AmSite();
        // a link type, the first object linked to the second, and the person's choice to see that type,
        // as the link type editor, the link form and the diagram's type filter save them
        var relations = new Mimerex.WebApp.Service.AM.ObjectRelationService();
        var linkType = new Mimerex.API.Common.Model.Database.NodeRelationType { BeginName = "Connected to" };
        relations.CreateOrUpdateType(linkType, null);
        Mimerex.API.AM.ObjectRelation.Create(am.First, am.Second, linkType.id, am.Site.PersonId);
        relations.SetUserRelationTypes(am.Site.PersonId, linkType.id.ToString());

        // The object's header offers the relations tab only with the configuration management module (no key
        // passes it): the tab's content comes from the object tabs' own factory, rendered as GetDetailContent renders it.
        var tab = await am.Site.Get<IObjectTabDetailFactory>().CreateTabDetailAsync(
            new ObjectDetailContentModel { Id = am.First, ActiveTab = "relations", TabMode = DetailTabMode.RelationsMap }, CancellationToken.None);
        var html = await am.Site.RenderAsync<ObjectController>(c => c.PartialView(tab.Path, tab));

        Assert.Matches("<div id=\"cy\"[^>]*PC-Beta-4712", html);
        Assert.Matches($"<input[^>]*value=\"{linkType.id}\"[^>]*checked", html);
    }

    [Fact]
    public async Task ObjectEditForm_ShowsThePropertyValue()
    {
        using var am = new AmSite();

        var html = await am.Site.RenderAsync<ObjectController>(c => c.EditPropertyValue(am.PropertyRow));

        Assert.Contains("INV-0815", html);
        Assert.Contains("action=\"/Object/EditPropertyValue\"", html);
    }

    [Fact]
    public async Task PostingTheObjectEditForm_StoresTheChangedProperty()
    {
        using var am = new AmSite();
        // the form's fields, as the edit form renders them for the first object's property, with the new value typed in
        var form = new EditPropertyValueViewModel
        {
            NodeId = am.First, KindId = am.KindId, KindDataTypeId = 1, Name = "Inventory number", ColumnName = "InventoryNumber",
            IsEdit = true, StringValue = "INV-4242"
        };

        var result = am.Site.Controller<ObjectController>().EditPropertyValue(form);

        Assert.Equal(1, Assert.IsType<JsonResult>(result).Value);
        Assert.Equal("INV-4242", am.Site.Scalar("SELECT InventoryNumber FROM dbo.NodeCust WHERE NodeId = @node", ("@node", am.First)));
        Assert.Contains("INV-4242", await am.Site.RenderAsync<ObjectController>(c => c.EditPropertyValue(am.PropertyRow)));
    }

    [Fact]
    public async Task RemovingOneOfTwoObjects_LeavesOne()
    {
        using var am = new AmSite();

        var result = await am.Site.Controller<ObjectsController>().RemoveAsync(new[] { am.First });

        Assert.Equal("{ Error = False }", Assert.IsType<JsonResult>(result).Value!.ToString());
        Assert.Equal(1, Convert.ToInt32(am.Site.Scalar("SELECT COUNT(*) FROM dbo.tblNode WHERE lintClassId = 1 AND IsTemplate = 0 AND ISNULL(lintParentId, 0) <> @bin", ("@bin", am.RecycleBin))));
    }

    [Fact]
    public async Task DocumentsList_ShowsTheDocumentInTheGridsRows()
    {
        using var am = new AmSite();
        int folder = Convert.ToInt32(am.Site.Scalar("INSERT dbo.DocumentFolder (Name, Objects) OUTPUT INSERTED.id VALUES (N'Handovers', 1)"));
        int document = am.Site.Get<ApiDocumentService>().CreateOrUpdate(new Mimerex.API.AM.Model.AMDocumentsModel
        {
            Ids = "", Type = 1, Name = "Handover PC-Alpha", IdNumber = "DOC-0042", DocumentFolder = folder,
            Objects = new[] { am.First }, Licenses = Array.Empty<int>(), AttachmentsList = Array.Empty<Mimerex.API.Common.Model.IAttachment>()
        });

        var html = await am.Site.RenderAsync<AMDocumentsController>(c => c.Index());
        var rows = (string)(await GridPage.FirstSelectAsync(am.Site, html))["rowsHtml"]!;

        Assert.Contains($"data-key=\"{document}\"", rows);
        Assert.Contains("Handover PC-Alpha", rows);
        Assert.Contains("DOC-0042", rows);
    }

    [Fact]
    public async Task CsvImportForm_ShowsTheFileAndItsColumns()
    {
        using var am = new AmSite();
        var directoryId = Guid.NewGuid();
        var csv = Encoding.UTF8.GetBytes("nodeid;name;serial\r\n" + am.First + ";PC-Alpha-4711;SN-991\r\n");
        am.Site.Get<ITemporaryDocumentsStore>().Add(directoryId, new tDocument(0, "objects.csv", "text/csv", csv), new MemoryStream(csv));

        var html = await am.Site.RenderAsync<ImportCsvController>(c => c.SetUp(directoryId, null, null));

        Assert.Contains("objects.csv", html);
        Assert.Contains("<option value=\"serial\"", html);
    }
}
