using System.Net;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.AM.Object;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A sample computer's detail tabs on a fresh site (FreshSiteRecordsTests.Registered), their grids' first
/// rows asked for as the client script asks (GridPage): the properties and the diary, and a property
/// value the first administrator saves with the rights a fresh site gives (Database/099: the kinds'
/// rights of the property managers, whose member is the administrators' group).
/// </summary>
public class ObjectPropertiesAndDiaryTests
{
    static int Pc1(ViewRendering site) => Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'"));

    static async Task<string> TabRowsAsync(ViewRendering site, int objectId, string tab)
    {
        var html = await site.RenderAsync<ObjectController>(c => c.GetDetailContent(objectId, tab, "object", DetailTabMode.None));
        return (string)(await GridPage.FirstSelectAsync(site, html))["rowsHtml"]!;
    }

    [Fact]
    public async Task PropertiesTab_ListsTheSampleComputersHostName()
    {
        using var site = FreshSiteRecordsTests.Registered();

        var rows = await TabRowsAsync(site, Pc1(site), "property");

        Assert.Contains(">Host name<", rows);
        Assert.Contains("PC1 (Sample)", rows);
    }

    [Fact]
    public async Task DiaryTab_ListsANoteWrittenForTheObject()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Pc1(site);
        // the note form, as it opens for the object, with a subject typed in
        var note = new ObjectNoteViewModel(pc1) { Subject = "Keyboard replaced", Text = "The old one lost two keys." };
        Assert.Equal("PopupEmpty", Assert.IsType<ViewResult>(site.Controller<ObjectController>().EditLogNote(note)).ViewName);

        var rows = await TabRowsAsync(site, pc1, "diary");

        Assert.Contains("Keyboard replaced", rows);
    }

    [Fact]
    public async Task FirstAdministrator_SavesASampleComputersSerialNumber_AndThePropertiesTabShowsIt()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Pc1(site);
        int kind = Convert.ToInt32(site.Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 12"));
        // the properties tab's edit form for the serial number, with the new value typed in
        var form = new EditPropertyValueViewModel
        {
            NodeId = pc1, KindId = kind, KindDataTypeId = 1, Name = "Serial number", ColumnName = "SerialNumber",
            IsEdit = true, StringValue = "SN-2026-0815"
        };

        var result = site.Controller<ObjectController>().EditPropertyValue(form);

        Assert.Equal(1, Assert.IsType<JsonResult>(result).Value);
        Assert.Contains("SN-2026-0815", await TabRowsAsync(site, pc1, "property"));
    }

    [Fact]
    public void DiaryNotesAttachment_OpensForTheAdministrator_AndIsRefusedToAPersonWhoCannotReadTheObject()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Pc1(site);
        var note = new ObjectNoteViewModel(pc1) { Subject = "Keyboard replaced", Text = "The receipt is attached." };
        site.Controller<ObjectController>().EditLogNote(note);
        int noteId = Convert.ToInt32(site.Scalar("SELECT intNoticeId FROM dbo.tblNotice WHERE lintNodeId = @node AND txtSubject = N'Keyboard replaced'", ("@node", pc1)));
        // the note's one attachment, as the note form stores it
        site.Scalar("INSERT dbo.tDocument (sDocument, oDocument, sDocumentContentType, AMNoticeId) VALUES (N'receipt.txt', 0x4F4B, N'text/plain', @note); SELECT 0", ("@note", noteId));
        int strangerId = Convert.ToInt32(site.Scalar(@"INSERT dbo.tPerson (sPerson, sPersonLogin, bPersonSystem, bHidden, bPersonGuest, bPersonAccountDisabled, bPersonShared, App, IsSample, iPersonLocaleId, PersonBehaviorId, dPersonCreated)
            OUTPUT INSERTED.iPersonId VALUES (N'Sam Stranger', N'stranger', 0, 0, 0, 0, 0, 0, 0, 1033, 1, GETUTCDATE())"));

        var file = Assert.IsType<FileContentResult>(site.Controller<ObjectController>().OpenDiaryAttachments(noticeId: noteId));
        site.HttpContext.User = site.Get<Service.Common.Interfaces.IAuthenticationService>().CreatePrincipal(Models.Database.tPerson.Get(strangerId),
            DateTime.UtcNow.AddDays(1), Service.Common.Interfaces.IAuthenticationService.AuthenticationType.Forms);
        var refused = Assert.Throws<Infrastructure.CustomHttpException>(() => site.Controller<ObjectController>().OpenDiaryAttachments(noticeId: noteId));

        Assert.Equal("OK", System.Text.Encoding.ASCII.GetString(file.FileContents));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }
}
