/*
 * Three tests drive admin and service desk actions directly and then read the database or the
 * rendered HTML. The first creates a process by name, finds its id and renders its workflow. The
 * second saves a property right twice, adding and then editing it, and fills in the right's id
 * between the calls. The third adds with raw SQL the columns, classes and nodes a purchase order
 * needs. It renders the order page, takes the category field's suggest address, and calls the
 * action it names by reflection, with the query values bound to the parameters by name.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.ViewModels.Admin;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A new process's workflow (its states copied from the template states of Database/099_data.sql), a
/// property's security right added and edited (PropertyDefinition/EditSecurityRight), and the purchase
/// order's vendor and category pickers (the compiled PurchaseOrder page, the Device template and the
/// PurchaseOrder/Suggest* actions), behind the licence check (ViewRendering).
/// </summary>
public class ProcessRightsAndPurchaseOrderTests
{
    [Fact]
    public async Task NewProcess_WorkflowListsTheStatesItWasGiven()
    {
        using var site = new ViewRendering();
        // With no id, only a name, the model is saved as a new process, and the next line finds it
        // by that name.
        await site.Controller<ProcessController>().EditAsync(new EditProcessModel { TicketType = "Try1" }, CancellationToken.None);
        int id = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketType WHERE TicketType = N'Try1'"));

        var html = await site.RenderAsync<ProcessController>(c => c.Workflow(id, true));

        // "(?s)" lets ".*" cross lines, and the sequence checks the order New, Assigned, Resolved,
        // Closed.
        Assert.Matches("(?s)item-name\">New<.*item-name\">Assigned<.*item-name\">Resolved<.*item-name\">Closed<", html);
    }

    [Fact]
    public void PropertysSecurityRight_AddedThenEdited_IsStored()
    {
        using var site = new ViewRendering();
        int admins = Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3"));
        // No KindRightId is set yet, so the first save adds the right.
        var right = new EditPropertyDefinitionSecurityViewModel { KindId = 1, ClassId = 0, RoleId = admins, CanRead = true };

        site.Controller<PropertyDefinitionController>().EditSecurityRight(right);
        // The added row's id is set on the model so that the second call edits that row, now with
        // CanModify, instead of adding another.
        right.KindRightId = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.KindRight WHERE KindId = 1 AND RoleId = @role", ("@role", admins)));
        right.CanModify = true;
        site.Controller<PropertyDefinitionController>().EditSecurityRight(right);

        // The bit column comes back as a bool, so it is compared with true.
        Assert.Equal(true, site.Scalar("SELECT CanModify FROM dbo.KindRight WHERE id = @id", ("@id", right.KindRightId)));
    }

    [Fact]
    public async Task PurchaseOrder_VendorAndCategoryFields_SuggestThroughTheirActions()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int ticketId = Convert.ToInt32(site.Scalar("SELECT iHdTicketId FROM dbo.tHdTicket WHERE sHdTicket = N'Sample ticket name1'"));
        // the custom fields and object classes a purchase order needs (CheckSettings), a site, and a vendor
        // with a category; the order is the ticket's, stored with the vendor
        site.Scalar(@"
ALTER TABLE dbo.TicketStateCust ADD PurchaseOrderEnable bit NULL;
ALTER TABLE dbo.tHdTicketCust ADD PurchaseOrderDataJson nvarchar(max) NULL, PurchaseOrderRequiredBy datetime NULL;
INSERT dbo.tColumn (sTable, sColumn, sTitle, sType) VALUES (N'TicketStateCust', N'PurchaseOrderEnable', N'Purchase order', N'bit'),
    (N'tHdTicketCust', N'PurchaseOrderDataJson', N'Purchase order', N'nvarchar'), (N'tHdTicketCust', N'PurchaseOrderRequiredBy', N'Required by', N'datetime');
INSERT dbo.TicketStateCust (TicketStateId, PurchaseOrderEnable) SELECT TicketStateId, 1 FROM dbo.tHdTicket WHERE iHdTicketId = @ticket;
INSERT dbo.tblClass (intClassId, bComputer) VALUES (38, 0), (901, 0), (902, 0);
INSERT dbo.tblDict (txtText, lintClassId) VALUES (N'Site', 38), (N'Purchase order - vendor', 901), (N'Purchase order - category', 902);
INSERT dbo.tblNode (txtName, lintClassId, IsActive) VALUES (N'Head office', 38, 1);
INSERT dbo.tblNode (txtName, lintClassId, IsActive) VALUES (N'Acme Supplies', 901, 1);
DECLARE @vendor int = SCOPE_IDENTITY();
INSERT dbo.tblNode (txtName, lintClassId, lintParentId, IsActive) VALUES (N'Laptops', 902, @vendor, 1);
INSERT dbo.tblNodeParent (lintNodeId, lintParentNodeId) VALUES (SCOPE_IDENTITY(), @vendor);
INSERT dbo.tHdTicketCust (liHdTicketId, PurchaseOrderDataJson) VALUES (@ticket, N'{""vendorId"":' + CAST(@vendor AS nvarchar) + N'}');
SELECT @vendor", ("@ticket", ticketId));

        // The ticket now has the enabled order state and vendor data written by the SQL above.
        var html = await site.RenderAsync<PurchaseOrderController>(c => c.Index(ticketId));

        Assert.Contains("data-suggest-url=\"/PurchaseOrder/SuggestVendor\"", html);
        // the category field's address, bound to the action's parameters by their names
        var address = Regex.Match(html, "name=\"CategoryId\"[^>]*data-suggest-url=\"([^\"]+)\"|data-suggest-url=\"([^\"]+)\"[^>]*name=\"CategoryId\"");
        // Only one alternative of the regex matches and the other group is empty, so joining them
        // gives the address. Decoding turns "&amp;" between query values into "&".
        var url = System.Net.WebUtility.HtmlDecode(address.Groups[1].Value + address.Groups[2].Value);
        Assert.StartsWith("/PurchaseOrder/SuggestCategory", url);
        // The dummy host only makes the relative address a Uri so its query can be parsed.
        var values = QueryHelpers.ParseQuery(new Uri("http://site" + url).Query);
        var action = typeof(PurchaseOrderController).GetMethod(nameof(PurchaseOrderController.SuggestCategory));
        // The SuggestQueryModel parameter gets the typed query "Lap". Each other parameter gets
        // the query value of its own name parsed as int, or null when the address lacks it. A
        // non-numeric value makes int.Parse throw.
        var arguments = action.GetParameters().Select(p => p.ParameterType == typeof(SuggestQueryModel) ? new SuggestQueryModel { Type = "suggestion", Query = "Lap" }
            : values.TryGetValue(p.Name, out var v) ? (object)int.Parse(v) : null).ToArray();
        var listed = (JsonResult)action.Invoke(site.Controller<PurchaseOrderController>(), arguments);
        // Serializing the result lets the test find the category node by its name whatever type
        // the action returns.
        Assert.Contains("\"Name\":\"Laptops\"", JsonConvert.SerializeObject(listed.Value));
    }
}
