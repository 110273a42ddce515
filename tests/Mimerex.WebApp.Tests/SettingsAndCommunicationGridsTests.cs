/*
 * Checks lists whose rows arrive only through their grid's select callback. Each test saves a
 * record through a controller action or the ticket helper, renders the list's page, and has
 * GridPage.FirstSelectAsync run the page's first select to get the rows' HTML, in which the
 * record's key or text must appear. All tests in the class share one registered site through the
 * Site fixture, so records saved by one test stay for the others, and each test looks only for its
 * own record.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.ReceivedMessageRules;
using Mimerex.WebApp.Models.Slas;
using Mimerex.WebApp.ViewModels.Admin;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// Lists whose rows come only through their grid's select callback (GridPage), on the first
/// registration's site (FreshSiteRecordsTests.Registered), behind the licence check: a record saved
/// through the list's own form (the controller's save action) or the product's ticket service is
/// among the rows the list's page gives.
/// </summary>
public class SettingsAndCommunicationGridsTests(SettingsAndCommunicationGridsTests.Site fixture) : IClassFixture<SettingsAndCommunicationGridsTests.Site>
{
    /// <summary>
    /// xUnit creates one Site for the whole class and disposes it after the last test, so the
    /// registered site is built once.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public ViewRendering Rendering { get; } = FreshSiteRecordsTests.Registered();
        public void Dispose() => Rendering.Dispose();
    }

    readonly ViewRendering site = fixture.Rendering;

    /// <summary>
    /// Runs the page's first grid select and takes the rows' HTML from the answer's "rowsHtml"
    /// value.
    /// </summary>
    async Task<string> RowsAsync(string page) => (string)(await GridPage.FirstSelectAsync(site, page))["rowsHtml"]!;

    [Fact]
    public async Task Communication_ListsATicketThePersonWrote()
    {
        // The ticket is made for the site's person, so the person's communication list must
        // include it.
        int ticketId = TicketViewsTests.MakeTicket(site, "Scanner is offline");

        var rows = await RowsAsync(await site.RenderAsync<TicketsController>(c => c.Communication(site.PersonId, null, null)));

        // A row's data-key carries the record's id, so this finds the exact ticket rather than a
        // matching text.
        Assert.Contains($"data-key=\"{ticketId}\"", rows);
        Assert.Contains("Scanner is offline", rows);
    }

    [Fact]
    public async Task TicketTemplates_ListsATemplateSavedThroughItsForm()
    {
        // Saving through the form's action answers with a redirect on success.
        Assert.IsType<RedirectToActionResult>(site.Controller<TicketTemplateController>().New(new TicketTemplateModel
        {
            Name = "New starter kit",
            SectionId = 2,
            TicketNameEnabled = true,
            TicketName = "Kit for a new colleague",
            TicketDescription = "",
        }));

        // The template list's page, given 0.
        var rows = await RowsAsync(await site.RenderAsync<TicketTemplatesController>(c => c.Index(0)));

        Assert.Contains("New starter kit", rows);
    }

    [Fact]
    public async Task DocumentFolders_ListsAFolderSavedThroughItsForm()
    {
        // The folder form's save answers with JSON rather than a redirect.
        Assert.IsType<JsonResult>(site.Controller<DocumentFolderController>().Edit(new EditDocumentFolderViewModel { Name = "Contracts", Objects = true }));

        var rows = await RowsAsync(await site.RenderAsync<DocumentFoldersController>(c => c.Index()));

        Assert.Contains("Contracts", rows);
    }

    [Fact]
    public async Task ReceivedMessageRules_ListsARuleSavedThroughItsForm()
    {
        Assert.IsType<RedirectToActionResult>(site.Controller<ReceivedMessageRuleController>().Edit(
            new ReceivedMessageRuleEditModel { RuleName = "Out of office replies", SubjectCondition = "Automatic reply", DeleteRequest = true }, false));
        // The saved rule's id is read back by its name to find its row.
        int ruleId = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.ReceivedMessageRule WHERE RuleName = N'Out of office replies'"));

        var rows = await RowsAsync(await site.RenderAsync<ReceivedMessageRulesController>(c => c.Index()));

        Assert.Contains($"data-key=\"{ruleId}\"", rows);
        Assert.Contains("Automatic reply", rows);
    }

    [Fact]
    public async Task SlaAlertRules_ListsARuleSavedThroughItsForm()
    {
        // The rule is added to the SLA with the lowest id.
        int slaId = Convert.ToInt32(site.Scalar("SELECT MIN(iSlaId) FROM dbo.tSla"));
        Assert.IsType<JsonResult>(site.Controller<SlaAlertRulesController>().EditRule(
            new EditSlaAlertRulesModel { liSlaId = slaId, NotificationType = 1, InactiveHours = "2:00", NotificationSendIndividually = true, TicketAlertSeverityId = 2 }, ""));
        // The rule's id is read back through the SLA it was saved for.
        int ruleId = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.tSlaAlertRule WHERE liSlaId = @sla", ("@sla", slaId)));

        var rows = await RowsAsync(await site.RenderAsync<SlaAlertRulesController>(c => c.Index(slaId)));

        Assert.Contains($"data-key=\"{ruleId}\"", rows);
    }

    [Fact]
    public async Task ServiceSlaRights_ListTheRightRegistrationGaveTheAdministrator()
    {
        // The service SLA rights page for service 2, where registration's right for the
        // administrator must already appear.
        var rows = await RowsAsync(await site.RenderAsync<SlasController>(c => c.SectionSlas(2)));

        Assert.Contains("Ada Admin", rows);
    }

    [Fact]
    public async Task LicenceSecurity_ListsARightSavedThroughItsForm()
    {
        Assert.IsType<JsonResult>(site.Controller<SoftwareLicenseRightController>().Edit(
            new SoftwareLicenseRightModel { IsPerson = true, MemberId = site.PersonId, Read = true }));
        // The right's id is read back through the person it was saved for.
        int rightId = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.LicRight WHERE PersonId = @person", ("@person", site.PersonId)));

        var rows = await RowsAsync(await site.RenderAsync<SoftwareLicenseSecurityController>(c => c.Index()));

        Assert.Contains($"data-key=\"{rightId}\"", rows);
        Assert.Contains("Ada Admin", rows);
    }
}
