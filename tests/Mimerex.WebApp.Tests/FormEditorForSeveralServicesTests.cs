using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.Admin.FormEditor;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Newtonsoft.Json;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The new-request form editor for several services as the services list opens it (the services' ids posted to
/// FormEditor/EditFieldsForNewTicketFormInit in a popup, Popup=True), behind the licence check (ViewRendering) on
/// a fresh registered site: Technical support (2) and Coffee break (3). Its save is what the editor's script
/// (wwwroot/js/formeditor.js) posts to SaveStateForm, a flag from each of the page's boxes it reads, then the
/// page's #form.
/// </summary>
public class FormEditorForSeveralServicesTests
{
    [Fact]
    public async Task DescriptionNameTickedAndTyped_IsStoredForEachService_AndTheSaveClosesThePopup()
    {
        using var site = FreshSiteRecordsTests.Registered();
        var html = await site.RenderAsync<FormEditorController>(c => c.EditFieldsForNewTicketFormInitAsync(0, 0, "2,3", CancellationToken.None), "Popup=True");
        string script = File.ReadAllText(Path.Combine(site.Get<IWebHostEnvironment>().WebRootPath, "js", "formeditor.js"));
        string[] ticked = ["MultiEditTicketDescriptionCustomNameEnabled", "data.UseDescriptionFieldName"];
        Assert.All(ticked, box => Assert.Contains($"name=\"{box}\" type=\"checkbox\"", html));

        // the script's flags read from the page's boxes ([name$=X] or [name="X"]), the description's two ticked
        var form = Regex.Matches(script, @"(\w+): \$editor\.find\('\[name\$?=""?([\w.]+)""?\]:checkbox'\)\.is\(':checked'\)")
            .ToDictionary(m => m.Groups[1].Value, m => (object)ticked.Any(box => box.EndsWith(m.Groups[2].Value)));
        form["Mode"] = "Service";
        form["SectionIds"] = new[] { 2, 3 };
        form["FormItems"] = Array.Empty<object>();
        form["ObjectClasses"] = Array.Empty<int>();
        form["CustomDescriptionFieldName"] = "Details";
        var controller = site.Controller<FormEditorController>();
        await controller.SaveStateFormAsync(JsonConvert.SerializeObject(form), CancellationToken.None);
        var landed = (RedirectToActionResult)await controller.EditFieldsForNewTicketFormAsync(new SectionFormEditorPostModel
        {
            Popup = bool.Parse(Regex.Match(html, "name=\"Popup\" type=\"hidden\" value=\"(\\w+)\"").Groups[1].Value),
            SectionId = int.Parse(Regex.Match(html, "name=\"SectionId\" type=\"hidden\" value=\"(\\d+)\"").Groups[1].Value),
        });

        Assert.Equal("2: Details 1, 3: Details 1", site.Scalar("SELECT STRING_AGG(CONCAT(iHdSectionId, ': ', DescriptionFieldName, ' ', UseDescriptionFieldName), ', ') WITHIN GROUP (ORDER BY iHdSectionId) FROM dbo.tHdSection WHERE iHdSectionId IN (2, 3)"));
        Assert.Equal("PopupEmpty", landed.ControllerName);
    }

    [Fact]
    public async Task SameTextBlockOfBothServices_Saved_StaysOnEachServicesForm()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // the same text block on both forms; the editor for both shows (and saves) the first service's
        string Block(int service) => Convert.ToString(site.Scalar("INSERT dbo.NewTicketFormTextBlock (SectionId, [Order], ColSpan, [Column], TextHtml) OUTPUT INSERTED.id VALUES (@service, 0, 2, 0, N'<p>Read the manual first</p>')", ("@service", service)))!;
        string first = Block(2);
        Block(3);

        await site.Controller<FormEditorController>().SaveStateFormAsync("{\"Mode\":\"Service\",\"SectionIds\":[2,3],\"ObjectClasses\":[],\"FormItems\":[{\"$type\":\"Mimerex.WebApp.Models.Sections.FormEditor.TextBlockModel, Mimerex.WebApp\",\"Id\":" + first
            + ",\"Order\":0,\"Column\":0,\"ColSpan\":2,\"TextHtml\":\"<p>Read the manual first</p>\"}]}", CancellationToken.None);

        Assert.Equal("2: <p>Read the manual first</p>, 3: <p>Read the manual first</p>", site.Scalar("SELECT STRING_AGG(CONCAT(SectionId, ': ', TextHtml), ', ') WITHIN GROUP (ORDER BY SectionId) FROM dbo.NewTicketFormTextBlock WHERE SectionId IN (2, 3)"));
    }
}
