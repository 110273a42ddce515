/*
 * The first test renders the new-template form for service 2, then calls the controller's New with
 * a filled model. It checks that the template and its default request name are stored, and then
 * renders the template's edit and schedule forms by its new id. The second test creates a
 * template, edits it with an object list that ends in a comma, and checks which object is stored.
 * Template ids are read back from the database by name and service, because the controller answers
 * only with a redirect.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The ticket templates' forms (TicketTemplateController, behind the licence check through
/// ViewRendering) on a fresh database, whose seeded service 2 ("Technical support") the templates are
/// made in: a template posted through the new-template form is stored with its default request name,
/// and its edit and schedule forms show it.
/// </summary>
public class TicketTemplateViewsTests
{
    [Fact]
    public async Task PostedNewTemplateForm_StoresTheTemplate_ItsEditAndScheduleFormsShowIt()
    {
        using var site = new ViewRendering();

        // The argument is the service id, and the form must post back to the New action.
        var form = await site.RenderAsync<TicketTemplateController>(c => c.New(2));
        Assert.Contains("action=\"/TicketTemplate/New\"", form);
        Assert.Contains("name=\"Name\"", form);
        Assert.Contains("name=\"TicketName\"", form);

        // TicketNameEnabled turns on the request name. Its value is expected as a per-column
        // default value of the template, not as a field of the template row.
        var result = site.Controller<TicketTemplateController>().New(new TicketTemplateModel
        {
            Name = "New laptop",
            SectionId = 2,
            TicketNameEnabled = true,
            TicketName = "Laptop for a new colleague",
            TicketDescription = "",
        });

        Assert.IsType<RedirectToActionResult>(result);
        int templateId = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketTemplate WHERE Name = N'New laptop' AND HdSectionId = 2"));
        // The default is keyed by the tColumn row whose column is sHdTicket, the ticket's name
        // column.
        Assert.Equal("Laptop for a new colleague", site.Scalar(@"SELECT v.DefaultValue FROM dbo.TicketTemplateColumnValue v JOIN dbo.tColumn c ON c.iColumnId = v.ColumnId
            WHERE v.TicketTemplateId = @id AND c.sColumn = N'sHdTicket'", ("@id", templateId)));

        var edit = await site.RenderAsync<TicketTemplateController>(c => c.Edit(templateId));
        Assert.Contains("action=\"/TicketTemplate/Edit\"", edit);
        Assert.Contains("value=\"New laptop\"", edit);
        // The edit form must fill both the template's own name and the stored default request name
        // into its inputs.
        Assert.Contains("value=\"Laptop for a new colleague\"", edit);

        var schedule = await site.RenderAsync<TicketTemplateController>(c => c.Schedule(templateId));
        Assert.Contains("New laptop", schedule);
        Assert.Contains("action=\"/TicketTemplate/Schedule\"", schedule);
        // The schedule form carries the template id as a hidden field, so its post targets this
        // template.
        Assert.Contains($"name=\"id\" type=\"hidden\" value=\"{templateId}\"", schedule);
    }

    [Fact]
    public void EditedTemplate_WithATrailingCommaAfterItsObject_StoresTheObject()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // This picks the lowest-id active computer from the sample data that is not a template.
        // The ordering makes the choice the same on every run.
        int computer = Convert.ToInt32(site.Scalar(@"SELECT TOP 1 n.intNodeId FROM dbo.tblNode n JOIN dbo.tblClass c ON c.intClassId = n.lintClassId
            WHERE c.bComputer = 1 AND n.IsActive = 1 AND n.IsTemplate = 0 ORDER BY n.intNodeId"));
        // The template is created without objects first, because Edit needs an existing id.
        site.Controller<TicketTemplateController>().New(new TicketTemplateModel { Name = "Toner", SectionId = 2, TicketDescription = "" });
        int templateId = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.TicketTemplate WHERE Name = N'Toner' AND HdSectionId = 2"));

        // the chosen computer with a trailing comma after it
        var result = site.Controller<TicketTemplateController>().Edit(new TicketTemplateModel
        {
            id = templateId,
            Name = "Toner",
            SectionId = 2,
            TicketDescription = "",
            ObjectsEnabled = true,
            Objects = computer + ",",
        });

        Assert.IsType<RedirectToActionResult>(result);
        // Scalar reads only the first row, so this checks that the stored node is the computer. It
        // does not check how many rows the comma produced.
        Assert.Equal(computer, Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.TicketTemplateNode WHERE TicketTemplateId = @id", ("@id", templateId))));
    }
}
