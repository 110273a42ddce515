using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.Models.Database;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The document folder's form and a document's form, behind the licence check through ViewRendering on
/// a fresh database, signed in as a member of the administrators' and asset administrators' groups.
/// </summary>
public class AmDocumentFormsTests
{
    [Fact]
    public void DocumentFolder_SavedUnchanged_StaysOneFolder()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        site.Controller<DocumentFolderController>().Edit(new EditDocumentFolderViewModel { Name = "Contracts", Objects = true });
        int id = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.DocumentFolder WHERE Name = N'Contracts'"));

        // the folder's form as Edit/{id} shows it, posted unchanged
        var form = (EditDocumentFolderViewModel)((PartialViewResult)site.Controller<DocumentFolderController>().Edit(id)).Model;
        site.Controller<DocumentFolderController>().Edit(form);

        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.DocumentFolder WHERE Name = N'Contracts'")));
    }

    [Fact]
    public async Task NewDocumentForm_OffersTheFolders()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        site.Controller<DocumentFolderController>().Edit(new EditDocumentFolderViewModel { Name = "Contracts", Objects = true });
        int id = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.DocumentFolder WHERE Name = N'Contracts'"));

        var html = await site.RenderAsync<AMDocumentController>(c => c.Edit(null, null, null));

        Assert.Matches($"<select[^>]*name=\"DocumentFolder\"[^>]*>\\s*<option[^>]*value=\"{id}\">Contracts</option>", html);
    }

    [Fact]
    public void NewDocument_WithANameOverTheLimit_GetsTheFormBackAndIsNotSaved()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        site.Controller<DocumentFolderController>().Edit(new EditDocumentFolderViewModel { Name = "Contracts", Objects = true });
        int folder = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.DocumentFolder WHERE Name = N'Contracts'"));

        // the new document's form as Edit gives it, with an id number and a name of 256 characters
        var form = (DocumentEditViewModel)((ViewResult)site.Controller<AMDocumentController>().Edit(null, null, null)).Model;
        form.IdNumber = "DOC-1";
        form.Name = new string('n', 256);
        form.DocumentFolder = folder;

        Assert.IsType<ViewResult>(site.Controller<AMDocumentController>().Edit(form));
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tblDocument WHERE IdNumber = N'DOC-1'")));
    }
}
