using System.Text;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM;
using Mimerex.WebApp.ViewModels.SD.Portal;
using Xunit;
using ApiDocumentService = Mimerex.API.AM.Service.Interfaces.IAMDocumentService;
using ApiObjectService = Mimerex.API.AM.Service.Interfaces.IObjectService;
using ApiPropertyService = Mimerex.API.AM.Service.Interfaces.IObjectPropertyService;
using KindCode = Mimerex.API.Common.Model.Database.tblKind.KindCode;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A person's own asset, its confirmation (the answer to the service's asset assignment and asset
/// check mails) and an asset document's attachments, rendered behind the licence check through
/// ViewRendering, seen by a member of the administrators' and asset administrators' groups whose user
/// object holds a notebook.
/// </summary>
public class MyAssetViewsTests
{
    sealed class AssetSite : IDisposable
    {
        public ViewRendering Site { get; } = new ViewRendering();
        public int UserNode { get; }

        public AssetSite()
        {
            // The signed-in person in the two groups, with the e-mail address their user object is matched by.
            Site.Scalar(@"UPDATE dbo.tPerson SET sPersonEmail = N'tess@example.test' WHERE iPersonId = @person;
                INSERT dbo.tRolePerson (liRolePersonPersonId, liRolePersonRoleId) SELECT @person, iRoleId FROM dbo.tRole WHERE RoleBehaviorId IN (3, 8); SELECT 0",
                ("@person", Site.PersonId));
            Mimerex.API.Common.PersonRights.ClearUserRightsCache(Site.PersonId);
            UserNode = Site.Get<ApiObjectService>().Create(7, "Tess Tester", null, Site.PersonId);
            Site.Get<ApiPropertyService>().UpdateValue(UserNode, KindCode.Email, "tess@example.test");
        }

        /// <summary>
        /// A notebook given to the person as the objects' move gives it, with reception confirmation
        /// required (the asset assignment settings form); the assignment status and the inventory number
        /// are properties of the notebook's class.
        /// </summary>
        public int AssignNotebook()
        {
            var settings = new AssetAssignmentSettingsViewModel();
            settings.UserConfirm.UserConfirm = true;
            settings.UserConfirm.NotificationSubject = "Please confirm your new assets";
            settings.AutoSend.NotificationSubject = "";
            Assert.IsType<RedirectToActionResult>(Site.Controller<Mimerex.WebApp.Controllers.Admin.SettingsAMController>().AssetAssignment(settings));
            Site.Scalar("INSERT dbo.ClassKind (KindId, ClassId) SELECT intKindId, 1 FROM dbo.tblKind WHERE intKindCode IN (191, @inventoryCode); SELECT 0",
                ("@inventoryCode", (int)KindCode.IdAssetInventoryCode));
            int notebook = Site.Get<ApiObjectService>().Create(1, "NB-Tess-02", null, Site.PersonId);
            Site.Get<ApiPropertyService>().UpdateValue(notebook, KindCode.IdAssetInventoryCode, "INV-0042");
            var move = Site.Controller<ObjectsController>().Move(new Mimerex.WebApp.ViewModels.AM.MoveObjectViewModel { Objects = notebook.ToString(), DestId = UserNode });
            Assert.IsType<JsonResult>(move);
            Assert.Equal("Pending", Site.Scalar("SELECT StatusAssetAssignment FROM dbo.NodeCust WHERE NodeId = @node", ("@node", notebook)));
            return notebook;
        }

        public void Dispose() => Site.Dispose();
    }

    [Fact]
    public async Task OwnAssetsPropertiesTab_ShowsTheSavedValue()
    {
        using var am = new AssetSite();
        int notebook = am.Site.Get<ApiObjectService>().Create(1, "NB-Tess-01", am.UserNode, am.Site.PersonId);
        am.Site.Get<ApiPropertyService>().UpdateValue(notebook, KindCode.SerialNo, "SN-7734-TESS");

        var html = await am.Site.RenderAsync<MyAssetController>(c => c.GetDetailContentAsync(notebook, "properties", CancellationToken.None));

        Assert.Contains("SN-7734-TESS", html);
        Assert.Contains("Serial number", html);
    }

    [Fact]
    public async Task ConfirmationModal_PostedAcceptanceIsStored()
    {
        using var am = new AssetSite();
        int notebook = am.AssignNotebook();

        var modal = await am.Site.RenderAsync<AssetCheckController>(c => c.AssetConfirmationAsync(CancellationToken.None));
        Assert.Matches($"<tr class=\"asset-confirmation__asset\" data-id=\"{notebook}\" data-check=\"false\">\\s*<td>NB-Tess-02</td>", modal);
        Assert.Contains($"name=\"found-{notebook}\" value=\"true\"", modal);
        // the list as postAssetConfirmation (wwwroot/js/assetconfirmation.js) posts it, the notebook accepted
        var result = await am.Site.Controller<AssetCheckController>().AssetConfirmationPostAsync(
            $"[{{\"Id\":{notebook},\"Check\":\"false\",\"Found\":\"true\",\"Note\":null,\"Reason\":null}}]", CancellationToken.None);

        Assert.IsType<JsonResult>(result);
        Assert.Equal("Accepted", am.Site.Scalar("SELECT StatusAssetAssignment FROM dbo.NodeCust WHERE NodeId = @node", ("@node", notebook)));
        Assert.DoesNotContain("NB-Tess-02", await am.Site.RenderAsync<AssetCheckController>(c => c.AssetConfirmationAsync(CancellationToken.None)));
    }

    [Fact]
    public async Task PortalOfAPersonWithAnUnconfirmedAsset_OpensTheConfirmation()
    {
        using var am = new AssetSite();
        am.AssignNotebook();
        // The portal asks for the confirmation only with the inventory audits or autopilot module (no key
        // passes the check): the flag is the confirmation repository's own answer, as a licensed site has it.
        var portal = Assert.IsType<ViewResult>(await am.Site.Controller<PortalController>().Index(CancellationToken.None));
        var model = Assert.IsType<PortalViewModel>(portal.Model);
        model.ShowAssetConfirmationModal = await am.Site.Get<IAssetConfirmationRepository>().HasUserUnconfirmedAssetsAsync(am.UserNode, CancellationToken.None);

        var html = await am.Site.RenderAsync<PortalController>(c => c.View(portal.ViewName, model));

        Assert.Contains("openAssetConfirmation();", html);
        Assert.Contains("/js/assetconfirmation.js", html);
    }

    [Fact]
    public async Task DocumentsAttachmentsTab_ListsItsFile()
    {
        using var am = new AssetSite();
        int folder = Convert.ToInt32(am.Site.Scalar("INSERT dbo.DocumentFolder (Name, Objects) OUTPUT INSERTED.id VALUES (N'Handovers', 1)"));
        int document = am.Site.Get<ApiDocumentService>().CreateOrUpdate(new Mimerex.API.AM.Model.AMDocumentsModel
        {
            Ids = "", Type = 1, Name = "Handover NB-Tess", IdNumber = "DOC-0043", DocumentFolder = folder,
            Objects = Array.Empty<int>(), Licenses = Array.Empty<int>(), AttachmentsList = Array.Empty<Mimerex.API.Common.Model.IAttachment>()
        });
        // a file uploaded through the tab's upload link and saved to the document as the link's callback saves it
        var uploadId = Guid.NewGuid();
        var pdf = Encoding.UTF8.GetBytes("%PDF-1.4 handover");
        am.Site.Get<ITemporaryDocumentsStore>().Add(uploadId, new tDocument(0, "handover-nb-tess.pdf", "application/pdf", pdf), new MemoryStream(pdf));
        am.Site.Controller<AMDocumentController>().AddFileDetail(document, uploadId);

        var html = await am.Site.RenderAsync<AMDocumentController>(c => c.GetDetailContent(document, "attachments"));

        Assert.Matches("<a class=\"document-link\" href=\"/Document/Get/\\d+\"[^>]*>handover-nb-tess.pdf</a>", html);
        Assert.Contains("id=\"upload-documentAttachment\"", html);
    }
}
