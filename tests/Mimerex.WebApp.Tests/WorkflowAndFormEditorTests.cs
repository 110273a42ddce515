/*
 * Tests the process workflow editor and a service's form editor on fresh sites by calling the
 * controllers' actions directly. Process 1's workflow is rendered as a list; its states are added,
 * reordered and edited through ProcessController, and each result is read back from
 * dbo.TicketState or dbo.tLocalization. The form editor's field suggestion is checked for a custom
 * column. A service form is then saved as JSON and read back through the portal's form block and
 * the service's default template.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.Admin.FormEditor;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Models.SD.Portal;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A process's workflow editor (Process/Workflow and the actions its script calls) and a service's form
/// editor (FormEditor/SaveStateForm, as the script posts the form), behind the licence check (ViewRendering)
/// on a fresh site: the sample process Request (Database/099_data.sql) and service 2, Technical support.
/// </summary>
public class WorkflowAndFormEditorTests
{
    [Fact]
    public async Task SampleWorkflow_AsList_ShowsItsStatesInTheirPlaces()
    {
        using var site = new ViewRendering();

        var html = await site.RenderAsync<ProcessController>(c => c.Workflow(1, true));

        // (?s) lets .* cross lines; the pattern requires New, Assigned, Resolved and Closed in
        // that order, each inside its own group's container.
        Assert.Matches("(?s)workflow-editor-sortable\">\\s*<li[^>]*>.*?item-name\">New<.*workflow-editor-normal-states\">.*?item-name\">Assigned<"
            + ".*workflow-editor-after-resolved-states\">.*?item-name\">Resolved<.*workflow-editor-unsortable\">.*?item-name\">Closed<", html);
    }

    [Fact]
    public async Task NewState_TakesThePlaceAfterAssigned_AndMovedIsStoredBeforeIt()
    {
        using var site = new ViewRendering();
        var process = site.Controller<ProcessController>();
        int Order(int id) => Convert.ToInt32(site.Scalar("SELECT [Order] FROM dbo.TicketState WHERE id = @id", ("@id", id)));

        // With state id 0 the action's view model is a blank form; saving it creates the new
        // state.
        var form = (EditStateModel)((ViewResult)await process.EditStateAsync(1, 0, CancellationToken.None)).Model!;
        form.TicketState = "Waiting for parts";
        process.EditState(form);
        int waiting = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketState WHERE TicketState = N'Waiting for parts'"));
        // The Assigned state is found by process type 1 and behaviour id 2 instead of by its id.
        int assigned = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketState WHERE TicketTypeId = 1 AND TicketStateBehaviorId = 2"));
        // The new state gets order 3, the place right after Assigned.
        Assert.Equal(3, Order(waiting));

        // The normal states are posted in the new order, the new state first.
        process.MoveStates(new WorkflowStatesListModel { NormalStates = [new WorkflowState { Id = waiting }, new WorkflowState { Id = assigned }] });

        // The posted positions become orders 2 and 3, so the moved state now comes before
        // Assigned.
        Assert.Equal((2, 3), (Order(waiting), Order(assigned)));
    }

    [Fact]
    public async Task AssignedStatesForm_KeepsItsBehaviourAndTransitions()
    {
        using var site = new ViewRendering();
        int assigned = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketState WHERE TicketTypeId = 1 AND TicketStateBehaviorId = 2"));

        var html = await site.RenderAsync<ProcessController>(c => c.EditStateAsync(1, assigned, CancellationToken.None, 2));

        // The hidden fields carry these settings through the form, so posting it back keeps them
        // unchanged.
        Assert.Matches("name=\"FirstAssing\" type=\"hidden\" value=\"True\"", html);
        Assert.Matches("name=\"TransitToAllStates\" type=\"hidden\" value=\"False\"", html);
    }

    [Fact]
    public async Task StateSwitchedBackToTheDefaultRequesterNotification_DropsTheCustomTextsTranslations()
    {
        using var site = new ViewRendering();
        var process = site.Controller<ProcessController>();
        int assigned = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketState WHERE TicketTypeId = 1 AND TicketStateBehaviorId = 2"));
        site.Scalar("UPDATE dbo.TicketState SET SendNotificationForRequester = 1, CustomNotificationForRequesterTemplate = N'We are on it.' WHERE id = @id; SELECT 1", ("@id", assigned));
        // Adds a translation of the custom requester text for locale 1031.
        site.Scalar("INSERT dbo.tLocalization (iLocaleId, iRecordId, mLocalization, sAttribute, sTable) VALUES (1031, @id, N'Wir sind dran.', N'CustomNotificationForRequesterTemplate', N'TicketState'); SELECT 1", ("@id", assigned));

        var form = (EditStateModel)((ViewResult)await process.EditStateAsync(1, assigned, CancellationToken.None)).Model!;
        Assert.False(form.UseDefaultNotificationForRequesterTemplate);
        form.UseDefaultNotificationForRequesterTemplate = true;
        // Switching back to the default template saves the state and redirects.
        Assert.IsType<RedirectToActionResult>(process.EditState(form));

        // Every translation of the state's custom requester text is gone along with the custom
        // text.
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tLocalization WHERE sTable = N'TicketState' AND sAttribute = N'CustomNotificationForRequesterTemplate' AND iRecordId = @id", ("@id", assigned))));
    }

    [Fact]
    public async Task FieldsToAdd_OfferTheCustomFields()
    {
        using var site = new ViewRendering();
        site.Scalar("INSERT dbo.tColumn (sTable, sColumn, sTitle, Type, nOrder) VALUES (N'tHdTicketCust', N'PartNumber', N'Part number', N'nvarchar', 1); SELECT 1");

        // With an empty query, service mode and section 2, the suggestion lists the fields that
        // can be added.
        var fields = (JsonResult)await site.Controller<FormEditorController>().SuggestFields(new SuggestQueryModel { Type = "suggestion", Query = "" }, FormEditorMode.Service, 0, [2], [], CancellationToken.None);

        // The value is serialized so the test can search its text whatever type it is.
        Assert.Contains("Part number", Newtonsoft.Json.JsonConvert.SerializeObject(fields.Value));
    }

    [Fact]
    public async Task ServiceForm_SavedWithAFieldAddedAndMoved_IsTheServicesNewRequestForm()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int Column(string name) => Convert.ToInt32(site.Scalar("SELECT iColumnId FROM dbo.tColumn WHERE sTable = N'tHdTicket' AND sColumn = @name", ("@name", name)));
        int template = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketTemplate WHERE HdSectionId = 2 AND Name LIKE N'Printer%'"));
        // Builds one form item as JSON; "$type" names the model type for Newtonsoft's type-name
        // handling, and each column id, including "@Description" and "@Attachments", is read from
        // dbo.tColumn.
        string item(string column, int order) => $"{{\"$type\":\"Mimerex.WebApp.Models.Sections.FormEditor.ColumnModel, Mimerex.WebApp\",\"Id\":{Column(column)},\"Order\":{order},\"Column\":0,\"Required\":false}}";

        // Saves service 2's form in the order requested-for, name, Impact, Description,
        // Attachments, with the Printer template as its default.
        await site.Controller<FormEditorController>().SaveStateFormAsync("{\"Mode\":\"Service\",\"SectionIds\":[2],\"ObjectClasses\":[],\"DefaultTicketTemplateId\":" + template
            + ",\"FormItems\":[" + string.Join(",", item("RequestedForPersonId", 0), item("sHdTicket", 1), item("Impact", 2), item("@Description", 3), item("@Attachments", 4)) + "]}", CancellationToken.None);

        var block = (JsonResult)await site.Controller<PortalController>().GetCatalogBlockAsync(2, PortalBlockType.Form, null, 2, default);
        // The block's html property is read by reflection; Impact must come before Description in
        // it.
        Assert.Matches("(?s)>Impact<.*>Description<", (string)block.Value!.GetType().GetProperty("html")!.GetValue(block.Value)!);
        Assert.Equal(template, Convert.ToInt32(site.Scalar("SELECT DefaultTicketTemplateId FROM dbo.tHdSection WHERE iHdSectionId = 2")));
    }
}
