using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models.Database;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The approval schemes' screens (ApprovalSchemeController, behind the licence check through
/// ViewRendering) on a fresh database: a scheme saved through its form's POST is read back by its
/// detail page and its edit form; a step saved through the step form is listed on the detail.
/// </summary>
public class ApprovalSchemeViewsTests
{
    [Fact]
    public async Task PostedSchemeForm_SavesTheScheme_ItsPageAndFormShowIt()
    {
        using var site = new ViewRendering();

        var create = await site.RenderAsync<ApprovalSchemeController>(c => c.Create());
        Assert.Contains("action=\"/ApprovalScheme/Edit\"", create);
        Assert.Contains("name=\"sApprovalSchema\"", create);

        var result = site.Controller<ApprovalSchemeController>().Edit(new tApprovalSchema { sApprovalSchema = "Purchase approval" }, false);

        var redirect = Assert.IsType<RedirectToActionResult>(result);
        int schemeId = Convert.ToInt32(site.Scalar("SELECT iApprovalSchemaId FROM dbo.tApprovalSchema WHERE sApprovalSchema = N'Purchase approval' AND dApprovalSchemaCreated IS NOT NULL"));
        Assert.Equal(schemeId, Convert.ToInt32(redirect.RouteValues!["id"]));

        var page = await site.RenderAsync<ApprovalSchemeController>(c => c.Index(schemeId));
        Assert.Contains("Purchase approval", page);
        Assert.Contains($"/ApprovalScheme/ApprovalItems/{schemeId}", page);

        var edit = await site.RenderAsync<ApprovalSchemeController>(c => c.Edit(schemeId));
        Assert.Contains("value=\"Purchase approval\"", edit);
        Assert.Contains($"name=\"iApprovalSchemaId\" type=\"hidden\" value=\"{schemeId}\"", edit);
    }

    [Fact]
    public async Task PostedStepForm_AddsTheStep_TheDetailListsIt()
    {
        using var site = new ViewRendering();
        // the step's requester flags are bits, as tApprovalSchemaItem reads and writes them
        // (Database/020_servicedesk.sql declares them nvarchar: the change is in the report)
        int schemeId = Convert.ToInt32(site.Scalar("INSERT dbo.tApprovalSchema (sApprovalSchema, dApprovalSchemaCreated) OUTPUT INSERTED.iApprovalSchemaId VALUES (N'Purchase approval', GETUTCDATE())"));

        var form = await site.RenderAsync<ApprovalSchemeController>(c => c.EditApprovalItem(0, schemeId));
        Assert.Contains("action=\"/ApprovalScheme/EditApprovalItem\"", form);
        Assert.Contains($"name=\"liApprovalSchemaItemApprovalSchemaId\" type=\"hidden\" value=\"{schemeId}\"", form);
        Assert.Contains("value=\"ImmediateSuperiorOfRequester\"", form);

        var result = site.Controller<ApprovalSchemeController>().EditApprovalItem(new tApprovalSchemaItem
        {
            liApprovalSchemaItemApprovalSchemaId = schemeId,
            ApprovalItemType = "ImmediateSuperiorOfRequester",
            nExpirationHours = 48,
        });

        Assert.Equal(204, Assert.IsType<StatusCodeResult>(result).StatusCode);
        Assert.Equal(1, Convert.ToInt32(site.Scalar(@"SELECT COUNT(*) FROM dbo.tApprovalSchemaItem WHERE liApprovalSchemaItemApprovalSchemaId = @scheme
            AND iApprovalSchemaItemOrder = 1 AND bApprovalSchemaItemAuthorityManagerOfUser = 1 AND nExpirationHours = 48", ("@scheme", schemeId))));

        var detail = await site.RenderAsync<ApprovalSchemeController>(c => c.Detail(schemeId));
        Assert.Contains("Purchase approval", detail);
        Assert.Contains("Immediate superior", detail, StringComparison.OrdinalIgnoreCase);
    }
}
