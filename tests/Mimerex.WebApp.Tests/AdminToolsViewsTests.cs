/*
 * Renders two admin tool pages on a fresh database after preparing their data directly. One test
 * gives an object type a name template in SQL and renders the type's edit form. The other saves a
 * script through the form editor service and renders the form editor's script and its new-request
 * form. Each test checks that the prepared values come back in the HTML.
 */
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.Admin.FormEditor;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The administration's tool pages (object templates, the form editor), rendered behind the
/// licence check through ViewRendering on a fresh database.
/// </summary>
public class AdminToolsViewsTests
{
    [Fact]
    public async Task ObjectTypeForm_ShowsTheTypesValues()
    {
        using var site = new ViewRendering();
        // Takes the lowest class id that has a text in tblDict, the name the form must show.
        var typeId = Convert.ToInt32(site.Scalar("SELECT TOP 1 C.intClassId FROM dbo.tblClass C JOIN dbo.tblDict D ON D.lintClassId = C.intClassId ORDER BY C.intClassId"));
        var typeName = (string)site.Scalar("SELECT txtText FROM dbo.tblDict WHERE lintClassId = @id", ("@id", typeId));
        site.Scalar("UPDATE dbo.tblClass SET ObjectNameTemplate = @template WHERE intClassId = @id", ("@template", "LAB-{Serial}"), ("@id", typeId));

        // The type is passed as JSON; in the interpolated string {{ and }} yield braces, so id 5
        // gives {"TypeId":5}.
        var type = await site.RenderAsync<ObjectTemplatesController>(c => c.EditType($"{{\"TypeId\":{typeId}}}", false, false));

        Assert.Contains($"value=\"{System.Net.WebUtility.HtmlEncode(typeName)}\"", type);
        Assert.Contains("value=\"LAB-{Serial}\"", type);
        Assert.Contains($"name=\"TypeId\" type=\"hidden\" value=\"{typeId}\"", type);
    }

    [Fact]
    public async Task FormEditor_ShowsTheServicesScriptAndItsNewRequestForm()
    {
        using var site = new ViewRendering();
        var sectionId = Convert.ToInt32(site.Scalar("SELECT TOP 1 iHdSectionId FROM dbo.tHdSection ORDER BY iHdSectionId"));
        await site.Get<Mimerex.WebApp.Service.SD.FormEditor.Interfaces.IFormEditorService>()
            .SaveJavascriptAsync(0, "console.log('lab form');", sectionId, null, CancellationToken.None);

        var script = await site.RenderAsync<FormEditorController>(c => c.JavascriptAsync(sectionId, null, CancellationToken.None));
        var form = await site.RenderAsync<FormEditorController>(c => c.EditFieldsForNewTicketFormInitAsync(-1, sectionId, null, CancellationToken.None));

        // The view encodes the script's apostrophes as &#x27;.
        Assert.Contains("console.log(&#x27;lab form&#x27;);", script);
        Assert.Contains("new-form-editor", form);
        Assert.Contains($"name=\"SectionId\" type=\"hidden\" value=\"{sectionId}\"", form);
    }
}
