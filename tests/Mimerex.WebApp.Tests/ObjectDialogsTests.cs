using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.AM.Object;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A sample computer's dialogs on a fresh site (FreshSiteRecordsTests.Registered), as its bar and the objects
/// list open them: the property, the move, the type and the print, each chosen by name and saved through its
/// action as the form posts it.
/// </summary>
public class ObjectDialogsTests
{
    static int Id(ViewRendering site, string sql) => Convert.ToInt32(site.Scalar(sql));

    static int Pc1(ViewRendering site) => Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'");

    [Fact]
    public async Task EditPropertyValues_ChoosesThePropertyByName_AndSavesADateChosenInItsField()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Pc1(site);
        int purchaseDate = Id(site, "SELECT intKindId FROM dbo.tblKind WHERE ColumnName = N'PurchaseDate'");

        var html = await site.RenderAsync<ObjectController>(c => c.EditProperty(new[] { pc1 }, null, true));
        // the property picker on the objects' properties, no member of the model as a box of its own
        Assert.Contains($"data-suggest-url=\"/PropertyDefinition/SuggestPropertyKind?isEdit=True&amp;nodeIds={pc1}", html);
        Assert.DoesNotContain("name=\"ColumnName\"", html);

        // the chosen property's date field, as it posts a date picked in it
        var form = new EditPropertyValueViewModel
        {
            ObjectIds = pc1.ToString(), IsEdit = true, KindId = purchaseDate, KindDataTypeId = 2,
            DateTimeValue = new CustomDateTimeModel { UseRfcDateTime = true, RfcLocalDate = "2024-02-29" }
        };
        Assert.Equal(1, Assert.IsType<JsonResult>(site.Controller<ObjectController>().EditPropertyPost(form)).Value);

        Assert.Equal(new DateTime(2024, 2, 29), Convert.ToDateTime(site.Scalar("SELECT PurchaseDate FROM dbo.NodeCust WHERE NodeId = @id", ("@id", pc1))).Date);
    }

    [Fact]
    public async Task Move_ChoosesTheDestinationByName_AndMovesTheObjectUnderIt()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Pc1(site);
        int storageRoom = Id(site, "SELECT intNodeId FROM dbo.tblNode WHERE txtName = N'Storage room (Sample)'");

        var html = await site.RenderAsync<ObjectsController>(c => c.MovePost(new[] { pc1 }, null, false, false, null));
        Assert.Contains("data-suggest-url=\"/Search/SuggestDevice?serviceDeskField=False&amp;templates=False&amp;useTreeRootObject=True\"", html);
        Assert.DoesNotContain("type=\"checkbox\"", html);

        site.Controller<ObjectsController>().Move(new MoveObjectViewModel { Objects = pc1.ToString(), DestId = storageRoom });

        Assert.Equal(storageRoom, Id(site, $"SELECT lintParentId FROM dbo.tblNode WHERE intNodeId = {pc1}"));
    }

    [Fact]
    public async Task ChangeObjectType_ChoosesTheTypeByName_AndChangesIt()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Pc1(site);
        int server = Id(site, "SELECT lintClassId FROM dbo.tblDict WHERE txtText = N'Server'");

        var html = await site.RenderAsync<ObjectsController>(c => c.ChangeTypePost(new[] { pc1 }));
        // the object's type preselected in the type picker, the ids carried
        Assert.Matches("<input(?=[^>]*data-suggest-url=\"/Object/SuggestClass\\?HideAllClasses=True\")(?=[^>]*name=\"TypeId\")(?=[^>]*value=\"5\")", html);
        Assert.Matches($"<input(?=[^>]*name=\"IdsJson\")(?=[^>]*type=\"hidden\")(?=[^>]*value=\"\\[{pc1}\\]\")", html);

        // as the form posts it; a warning the action asks about (lastWarning) confirmed, as the form resends it
        var objects = site.Controller<ObjectsController>();
        var form = new ChangeObjectTypeModel { IdsJson = $"[{pc1}]", TypeId = server };
        var answer = Newtonsoft.Json.Linq.JObject.FromObject(Assert.IsType<JsonResult>(objects.ChangeType(form)).Value);
        if ((bool)answer["lastWarning"])
        {
            form.SkipCheck = true;
            answer = Newtonsoft.Json.Linq.JObject.FromObject(Assert.IsType<JsonResult>(objects.ChangeType(form)).Value);
        }
        Assert.False((bool)answer["wasWarned"], (string)answer["warning"]);

        Assert.Equal(server, Id(site, $"SELECT lintClassId FROM dbo.tblNode WHERE intNodeId = {pc1}"));
    }

    [Fact]
    public async Task Print_OpensWithItsTemplates_AsThePreviewReadsTheChosenOne()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Pc1(site);
        int template = Id(site, "INSERT dbo.PrintReportTemplate (PrintReportTemplateTypeId, Name, LastModified) OUTPUT INSERTED.id VALUES (1, N'Object list', GETUTCDATE())");

        var html = await site.RenderAsync<PrintController>(c => c.Index(pc1.ToString(), false));

        Assert.Matches($"<select[^>]*name=\"PrintTemplateId\"[^>]*>\\s*<option[^>]*value=\"{template}\">Object list</option>", html);
        // the template as Print/PrintPreview reads the chosen one (SelectedTemplate), the model's own members not offered
        Assert.Contains($"{{\"Id\":{template},\"Name\":\"Object list\",", html);
        Assert.DoesNotContain("name=\"FirstObjectName\"", html);
    }
}
